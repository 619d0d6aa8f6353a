/*
 * Runs the pre-game screen where two players claim input devices and choose sides. Each frame,
 * Update polls for input: the first unclaimed gamepad south-button press or keyboard key claims
 * player 1, and the next claims player 2. Claiming player 2 enables the colour-swap button one
 * frame later. SwitchColor swaps which player is white and relabels both texts, and the slider
 * callbacks refresh their value labels. Once both players hold devices, PlayGame passes the device
 * arrays to Data.PlayerData by colour. It applies the clock and bonus sliders only while IsNewGame
 * is true, then fades the music and loads the Chess scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI
{
    public class ChooseSideMenu : MonoBehaviour
    {
        [SerializeField] private GameObject chooseSideMenu;
        [SerializeField] private GameObject mainMenu;
        [SerializeField] private GameObject playButton;
        [SerializeField] private GameObject player1DeviceText;
        [SerializeField] private GameObject player2DeviceText;
        [SerializeField] private GameObject player1ColorText;
        [SerializeField] private GameObject player2ColorText;
        [SerializeField] private GameObject chessClockSlider;
        [SerializeField] private GameObject bonusTimeSlider;
        [SerializeField] private GameObject chessClockSelection;
        [SerializeField] private GameObject bonusTimeSelection;
        [SerializeField] private GameObject chessClockValueText;
        [SerializeField] private GameObject bonusTimeValueText;

        private enum PlayerColor
        {
            White,
            Black
        }

        [SerializeField] private Button switchColorButton;
        /// <summary>
        /// Devices claimed by each player; a keyboard claim also adds the current mouse, so a
        /// keyboard player holds two entries.
        /// </summary>
        private List<InputDevice> player1Devices = new List<InputDevice>();
        private List<InputDevice> player2Devices = new List<InputDevice>();
        /// <summary>
        /// Set when a slot is claimed, so the next new device goes to player 2 and later ones are
        /// ignored.
        /// </summary>
        private bool player1IsSet;
        private bool player2IsSet;
        /// <summary>
        /// Starts at White, the first enum value, so player 1 is white until SwitchColor is called.
        /// </summary>
        private PlayerColor player1Color;

        public void SwitchColor()
        {
            // Both labels are rewritten together so they always show opposite colours.
            switch (player1Color)
            {
                case PlayerColor.White:
                    player1Color = PlayerColor.Black;
                    player1ColorText.GetComponent<TMPro.TMP_Text>().SetText("BLACK");
                    player2ColorText.GetComponent<TMPro.TMP_Text>().SetText("WHITE");
                    break;
                case PlayerColor.Black:
                    player1Color = PlayerColor.White;
                    player1ColorText.GetComponent<TMPro.TMP_Text>().SetText("WHITE");
                    player2ColorText.GetComponent<TMPro.TMP_Text>().SetText("BLACK");
                    break;
            }
        }

        public void UpdateChessClockText()
        {
            // Writes the raw slider value, e.g. a value of 5 shows as "5 min"; a non-whole value
            // would print its decimals.
            chessClockValueText.GetComponent<TMPro.TMP_Text>().
                SetText(string.Format("{0} min", chessClockSlider.GetComponent<Slider>().value));
        }

        public void UpdateBonusTimeText()
        {
            bonusTimeValueText.GetComponent<TMPro.TMP_Text>().
                SetText(string.Format("{0} s", bonusTimeSlider.GetComponent<Slider>().value));
        }

        public void PlayGame()
        {
            // Does nothing until both players have claimed at least one device.
            if (player1Devices.Count > 0 && player2Devices.Count > 0)
            {
                // Maps player order to colour, e.g. with player1Color Black, player 2's devices
                // become the white devices.
                if (player1Color == PlayerColor.White)
                {
                    Data.PlayerData.DevicesWhite = player1Devices.ToArray();
                    Data.PlayerData.DevicesBlack = player2Devices.ToArray();
                }
                else
                {
                    Data.PlayerData.DevicesWhite = player2Devices.ToArray();
                    Data.PlayerData.DevicesBlack = player1Devices.ToArray();
                }

                // When false, the timer and bonus already held by ChessData are left unchanged.
                if (IsNewGame)
                {
                    Chess.Backend.ChessData.Instance.SetTimer(chessClockSlider.GetComponent<Slider>().value);
                    Chess.Backend.ChessData.Instance.SetTurnBonus(bonusTimeSlider.GetComponent<Slider>().value);
                }

                // The fade runs as a coroutine on the AudioManager, so it is tied to that object's
                // lifetime rather than this menu's.
                Audio.AudioManager.Instance.StartCoroutine(Audio.AudioManager.Instance.MusicFadeOut(0.3f));
                StartCoroutine(Utils.SceneLoader.SceneLoader.LoadScene("Chess"));
            }
        }

        public void Back()
        {
            chooseSideMenu.SetActive(false);
            mainMenu.SetActive(true);
            // Returns focus to the play button for keyboard and gamepad navigation.
            EventSystem.current.SetSelectedGameObject(playButton);
        }

        private void Update()
        {
            var gamepads = Gamepad.all;

            foreach (var gamepad in gamepads)
            {
                // A pad already owned by either player is skipped, so one pad cannot fill both
                // slots.
                if (gamepad.buttonSouth.wasPressedThisFrame && !player1Devices.Contains(gamepad) && !player2Devices.Contains(gamepad))
                {
                    // Player 1 is filled first, then player 2; once both are set, further presses
                    // change nothing.
                    if (!player1IsSet)
                    {
                        player1DeviceText.GetComponent<TMPro.TMP_Text>().SetText("<color=#FFFFFF>GAMEPAD");
                        player1IsSet = true;
                        player1Devices.Add(gamepad);
                    }
                    else if (!player2IsSet)
                    {
                        player2DeviceText.GetComponent<TMPro.TMP_Text>().SetText("<color=#FFFFFF>GAMEPAD");
                        player2IsSet = true;
                        player2Devices.Add(gamepad);
                        StartCoroutine(ActivateSwitchColorButton());
                    }
                }
            }

            // Any key counts, and the whole keyboard is treated as one device.
            if (Keyboard.current.anyKey.wasPressedThisFrame)
            {
                InputDevice device = Keyboard.current;

                if (!player1Devices.Contains(device) && !player2Devices.Contains(device))
                {
                    if (!player1IsSet)
                    {
                        player1DeviceText.GetComponent<TMPro.TMP_Text>().SetText("<color=#FFFFFF>KEYBOARD");
                        player1IsSet = true;
                        player1Devices.Add(device);
                        // The mouse is claimed with the keyboard, so the keyboard player also owns
                        // pointer aiming.
                        player1Devices.Add(Mouse.current);
                    }
                    else if (!player2IsSet)
                    {
                        player2DeviceText.GetComponent<TMPro.TMP_Text>().SetText("<color=#FFFFFF>KEYBOARD");
                        player2IsSet = true;
                        player2Devices.Add(device);
                        player2Devices.Add(Mouse.current);
                        StartCoroutine(ActivateSwitchColorButton());
                    }
                }
            }

            // The highlight is re-evaluated every frame, so it follows the selection as it moves
            // between controls.
            if (EventSystem.current.currentSelectedGameObject == chessClockSlider)
            {
                chessClockSelection.SetActive(true);
            }
            else
            {
                chessClockSelection.SetActive(false);
            }

            if(EventSystem.current.currentSelectedGameObject == bonusTimeSlider)
            {
                bonusTimeSelection.SetActive(true);
            }
            else
            {
                bonusTimeSelection.SetActive(false);
            }
        }

        /// <summary>
        /// Waits one frame, so the button stays non-interactable during the frame whose press
        /// claimed player 2.
        /// </summary>
        private IEnumerator ActivateSwitchColorButton()
        {
            yield return null;

            switchColorButton.interactable = true;
        }

        /// <summary>
        /// Gets/sets if this is a new game
        /// </summary>
        public bool IsNewGame { get; set; } = true;
    }
}
