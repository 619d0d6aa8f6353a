using System;
using System.IO;
using System.Linq;
using Chess.Backend;
using Chess.Frontend;
using Example;
using TMPro;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Drives the game as the example's host does, with its own PlayerPrefs file. White plays with
    /// the keyboard and mouse, black with pad1.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "chess-fight-test-" + Guid.NewGuid() + ".txt");
        protected Host Host = null;
        private Vector2 padCursor;
        private GameObject blackPlayer;

        protected HostTest()
        {
            PlayerPrefs.FilePath = PrefsFile;
            Data.PlayerData.DevicesWhite = new UnityEngine.InputSystem.InputDevice[0];
            Data.PlayerData.DevicesBlack = new UnityEngine.InputSystem.InputDevice[0];
            ChessData.ResetData();
            Restart();
        }

        /// <summary>A new run of the program: the first scene again, PlayerPrefs read from the file.</summary>
        protected void Restart()
        {
            PlayerPrefs.FilePath = PrefsFile;
            Host = new Host(Output);
            Host.Start();
        }

        public void Dispose() => File.Delete(PrefsFile);

        protected string Run(params string[] lines)
        {
            Output.GetStringBuilder().Clear();
            foreach (string line in lines) Host.Run(line);
            return Output.ToString();
        }

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        protected static string Text(string name) => GameObject.Find(name)?.GetComponent<TMP_Text>().text;

        protected static bool Active(string name) => GameObject.Find(name) != null;

        protected static ChessBoard ChessBoard => GameObject.Find("ChessBoard(Clone)").GetComponent<ChessBoard>();

        /// <summary>New game from the main menu, with the clock in minutes and the bonus in seconds.</summary>
        protected void StartNewGame(int minutes = 15, int bonus = 10)
        {
            Run("ui PlayButton", "press keyboard", "press pad1", $"ui ChessClockSlider {minutes}", $"ui BonusTimeSlider {bonus}", "ui StartButton", "wait 0.1");
        }

        /// <summary>Continues from a position saved as the autosave.</summary>
        protected void StartFrom(string fen)
        {
            PlayerPrefs.SetString("autosave", fen);
            Run("ui ContinueButton", "press keyboard", "press pad1", "ui StartButton", "wait 0.1");
        }

        /// <summary>White clicks with the mouse, black moves its cursor with the d-pad and clicks.</summary>
        protected string Click(bool white, int square)
        {
            int file = square % 8, row = square / 8;
            if (white) return Run($"send mouse MouseMove {file - 3.5f} {3.5f - row}", "send mouse Click");

            if (GameObject.Find("BlackPlayer") != blackPlayer)
            {
                blackPlayer = GameObject.Find("BlackPlayer");
                padCursor = Vector2.zero;
            }
            Vector2 target = new Vector2(file - 4, 4 - row);
            string output = "";
            for (; padCursor.x != target.x; padCursor.x += Math.Sign(target.x - padCursor.x)) output += Run($"send pad1 GamepadMove {Math.Sign(target.x - padCursor.x)} 0");
            for (; padCursor.y != target.y; padCursor.y += Math.Sign(target.y - padCursor.y)) output += Run($"send pad1 GamepadMove 0 {Math.Sign(target.y - padCursor.y)}");
            return output + Run("send pad1 Click");
        }

        protected void Move(bool white, int from, int to)
        {
            Click(white, from);
            Click(white, to);
        }

        protected static string Square(int square) => ChessBoard.Board.GetPiece(square)?.ToString();

        protected static Sprite[] MovePreviews => Engine.AllObjects().Where(go => go.name == "movePreview").Select(go => go.GetComponent<SpriteRenderer>().sprite).ToArray();
    }
}
