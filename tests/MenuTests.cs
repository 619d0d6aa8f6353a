/*
 * Walks through the main menu with the host's ui, press and show commands. It covers panels opened
 * from the menu, the credit pages, Continue without an autosave, and players claiming input
 * devices before a game starts. Start stores the claimed devices in Data.PlayerData and the clock
 * settings in ChessData's next FEN, which the chess scene then shows.
 */
using System.Reflection;
using Chess.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : HostTest
    {
        [Fact]
        public void PanelsOpenAndBackSelectsTheButtonThatOpenedThem()
        {
            Assert.Equal("MainMenu", Scene);
            FontManager fontManager = GameObject.Find("FontManager").GetComponent<FontManager>();
            // Reads the private fonts field by reflection to check that the first font's texture
            // uses point filtering.
            Font[] fonts = (Font[])typeof(FontManager).GetField("fonts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fontManager);
            Assert.Equal(FilterMode.Point, fonts[0].material.mainTexture.filterMode);

            Run("ui CreditsButton");
            Assert.False(Active("MainMenu"));
            // Each of the eight credit buttons opens one page, and show lists all of them.
            string pages = Run("ui CreditZapsplat", "ui CreditMozart", "ui CreditSpring", "ui CreditPerdue", "ui CreditEpic",
                "ui CreditStarkey", "ui CreditTempeest", "ui CreditGoodWare", "show");
            Assert.Contains("pages: https://www.zapsplat.com, https://freemusicarchive.org/music/Advent_Chamber_Orchestra", pages);
            Assert.Equal(8, pages.Split("pages: ")[1].Split('\n')[0].Split(", ").Length);
            Run("ui BackButton");
            Assert.True(Active("MainMenu"));
            // Back returns the selection to the button that opened the panel.
            Assert.Equal("CreditsButton", EventSystem.current.currentSelectedGameObject.name);

            Run("ui ControlsButton");
            Assert.True(Active("ControlsMenu"));
            Run("ui BackButton");
            Assert.False(Active("ControlsMenu"));
            Assert.Equal("ControlsButton", EventSystem.current.currentSelectedGameObject.name);

            Run("ui PlayButton");
            Assert.True(Active("ChooseSideMenu"));
            Run("ui BackButton");
            Assert.Equal("PlayButton", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void ContinueWithoutSaveDoesNothing()
        {
            // The fresh prefs file has no autosave, so Continue leaves the main menu in place.
            Run("ui ContinueButton");
            Assert.True(Active("MainMenu"));
            Assert.False(Active("ChooseSideMenu"));
        }

        [Fact]
        public void PlayersClaimDevicesOnceAndStartStoresThemWithTheSettings()
        {
            // Start is refused until both players have claimed a device; pressing pad1 twice
            // claims only the first slot.
            Run("ui PlayButton", "ui StartButton", "press pad1", "press pad1", "ui StartButton");
            Assert.Equal("MainMenu", Scene);
            Assert.Equal("<color=#FFFFFF>GAMEPAD", Text("Player1DeviceText"));
            Assert.Equal("PRESS A BUTTON", Text("Player2DeviceText"));
            // Colours cannot be switched while a player is unclaimed.
            Assert.Contains("not interactable", Run("ui SwitchColorButton"));

            // The keyboard claims the second slot, so the later pad2 press is ignored; the switch
            // makes player one black.
            Run("press keyboard", "press pad2", "ui SwitchColorButton", "ui ChessClockSlider 5", "ui BonusTimeSlider 3");
            Assert.Equal("<color=#FFFFFF>KEYBOARD", Text("Player2DeviceText"));
            Assert.Equal("BLACK", Text("Player1ColorText"));
            Assert.Equal("5 min", Text("ChessClockValueText"));
            Assert.Equal("3 s", Text("BonusTimeValueText"));

            Run("ui StartButton", "wait 0.1");
            Assert.Equal("Chess", Scene);
            // The keyboard player gets white, with the mouse added, and the gamepad player gets
            // black.
            Assert.Equal(new InputDevice[] { Keyboard.current, Mouse.current }, Data.PlayerData.DevicesWhite);
            Assert.Equal(new InputDevice[] { Gamepad.all[0] }, Data.PlayerData.DevicesBlack);
            Fen fen = new Fen(ChessData.Instance.FenNextMove);
            Assert.Equal(300f, fen.TimerWhite);
            Assert.Equal(3, fen.TurnBonus);
            // Five minutes less the 0.1 s start wait shows as 04:59.
            Assert.Equal("04:59", Text("WhiteTimerText"));
        }
    }
}
