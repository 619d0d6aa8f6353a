/*
 * Exercises Clock components and the ChessData singleton directly, stepping the engine frame by
 * frame instead of going through the host. A Clock runs either as a countdown timer with a turn
 * bonus or as a count-up clock, and both write mm:ss into a text component. ChessData turns
 * settings and fight results into stored FEN fields and win counts, and ResetData restores its
 * defaults.
 */
using Chess.Backend;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ClockAndDataTests
    {
        /// <summary>
        /// Runs 60 frames per simulated second, so 2 seconds is 120 frames; this counts on each
        /// frame advancing time by 1/60 s.
        /// </summary>
        private static void RunSeconds(float seconds)
        {
            for (int i = 0; i < Mathf.FloorToInt(seconds * 60); i++) Engine.RunFrame();
        }

        [Fact]
        public void TimerCountsDownGainsBonusAndStopsAtZero_MainClockCountsUp()
        {
            Engine.Reset();
            TextMeshProUGUI timerText = new GameObject("TimerText").AddComponent<TextMeshProUGUI>();
            TextMeshProUGUI mainText = new GameObject("MainText").AddComponent<TextMeshProUGUI>();
            Clock timer = new GameObject("Timer").AddComponent<Clock>();
            Clock main = new GameObject("Main").AddComponent<Clock>();
            timer.StartTimer(timerText, 65.5f, 3);
            main.StartClock(mainText, 58.5f);
            timer.ResumeClock();
            main.ResumeClock();

            RunSeconds(2);
            // 65.5 − 2 = 63.5 shows as 01:03 and 58.5 + 2 = 60.5 as 01:00, so fractions of a
            // second are cut, not rounded.
            Assert.Equal("01:03", timerText.text);
            Assert.Equal("01:00", mainText.text);

            timer.PauseClock();
            timer.AddTurnBonus();
            RunSeconds(1);
            // A paused timer still takes the 3-second bonus and holds 66.5 through the paused
            // second.
            Assert.Equal("01:06", timerText.text);

            timer.ResumeClock();
            RunSeconds(70);
            // After 70 more seconds the timer stops at exactly zero rather than going negative.
            Assert.True(timer.TimerFinished);
            Assert.Equal(0f, timer.TimeRemaining);
            Assert.Equal("00:00", timerText.text);
        }

        [Fact]
        public void SettingsGoIntoBothPositionsAndResetRestoresThem()
        {
            ChessData.ResetData();
            ChessData.Instance.SetTimer(5);
            ChessData.Instance.SetTurnBonus(2.7f);

            Fen next = new Fen(ChessData.Instance.FenNextMove);
            // SetTimer takes minutes: 5 gives 300 seconds for both sides.
            Assert.Equal(300f, next.TimerWhite);
            Assert.Equal(300f, next.TimerBlack);
            // A bonus of 2.7 is stored as 2.
            Assert.Equal(2, next.TurnBonus);
            Assert.Equal(ChessData.Instance.FenNextMove, ChessData.Instance.FenCurrentMove);

            ChessData.ResetData();
            Assert.Equal(900f, new Fen(ChessData.Instance.FenNextMove).TimerWhite);
        }

        [Fact]
        public void FightWinnerCountsAndDecidesWhetherTheAttackerWon()
        {
            ChessData.ResetData();
            ChessData.Instance.WhiteAttacks = true;
            ChessData.Instance.SetWinner(false);
            // false names black as the winner; white attacked, so the attacker lost.
            Assert.False(ChessData.Instance.WonFight);

            ChessData.Instance.WhiteAttacks = false;
            ChessData.Instance.SetWinner(false);
            Assert.True(ChessData.Instance.WonFight);
            // Both calls counted a black win.
            Assert.Equal(2, ChessData.Instance.BlackWinCount);
            Assert.Equal(0, ChessData.Instance.WhiteWinCount);

            ChessData.ResetData();
            Assert.Equal(0, ChessData.Instance.BlackWinCount);
        }
    }
}
