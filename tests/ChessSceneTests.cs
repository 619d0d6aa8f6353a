/*
 * Plays whole games through the host's command lines, with white clicking the mouse and black
 * steering a cursor with pad1. The tests read back scene objects, the Board behind the ChessBoard
 * object, PlayerPrefs and the host's show report. Each test starts from the main menu, either with
 * a new game of given clock settings or by continuing from an autosave FEN. The last four fields
 * of that FEN set both timers, the main time and the turn bonus. Captures hand over to a fight
 * scene, and timers, pause and the autosave carry state across scenes and across a restart of the
 * host.
 */
using System.Linq;
using Chess.Backend;
using Chess.Backend.Pieces;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    public class ChessSceneTests : HostTest
    {
        /// <summary>
        /// Takes the nth object named movePreview as the preview for square n, so it relies on
        /// those objects being listed in square order.
        /// </summary>
        private static Color MoveColour(int square) => Engine.AllObjects().Where(go => go.name == "movePreview").ElementAt(square).GetComponent<SpriteRenderer>().color;

        [Fact]
        public void MoveUpdatesTurnTimersGhostAutosaveSoundAndRumble()
        {
            StartNewGame(minutes: 1, bonus: 2);
            Click(true, 52);
            // The pawn on e2 shows two targets, e3 and e4.
            Assert.Equal(2, MovePreviews.Count(s => s != null));
            Click(true, 36);

            string shown = Run("wait 1", "show");
            Assert.Equal("1", Square(36));
            Assert.Null(Square(52));
            Assert.True(Active("BlackTurnPanel"));
            Assert.False(Active("WhiteTurnPanel"));
            // White started with 60 seconds, ran about 0.1 s before moving and then gained the
            // 2-second bonus, so it shows 01:01. Black's clock has run for the one waited second.
            Assert.Equal("01:01", Text("WhiteTimerText"));
            Assert.Equal("00:59", Text("BlackTimerText"));
            Assert.Contains("sounds: ChessMusic, Select, Placement", shown);
            // In the row of white's pawns the e-file entry is written ~wP, the pawn left behind as
            // a ghost on e2.
            Assert.Contains("  -3  wP  wP  wP  wP ~wP  wP  wP  wP", shown);
            // The autosave holds the position after the move, with black to play.
            Assert.StartsWith("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b", PlayerPrefs.GetString("autosave"));

            Move(false, 12, 28);
            Assert.Equal("-1", Square(28));
            // After black's move pad1 rumbles, and the rumble has stopped 0.3 s later.
            Assert.Contains("rumbling: Gamepad1", Run("show"));
            Assert.DoesNotContain("rumbling", Run("wait 0.3", "show"));
        }

        [Fact]
        public void ClicksOfTheWrongSideOrOffTheBoardChangeNothingAndSecondClickDeselects()
        {
            StartNewGame();
            // Black clicking on white's turn selects nothing.
            Click(false, 12);
            // x = 6 lies past the last file at 3.5, so this click falls off the board.
            Run("send mouse MouseMove 6 0", "send mouse Click");
            Assert.All(MovePreviews, s => Assert.Null(s));

            Click(true, 57);
            Assert.Equal(2, MovePreviews.Count(s => s != null));
            Click(true, 57);
            Assert.All(MovePreviews, s => Assert.Null(s));

            Click(true, 57);
            // The deselect key clears the selection, so the click on c3 moves nothing and it stays
            // white's turn.
            Run("send keyboard DeSelect");
            Click(true, 42);
            Assert.Null(Square(42));
            Assert.True(ChessBoard.Board.WhitesTurn);
        }

        [Fact]
        public void ShownMovesAreColouredByCaptureAndCheckAndTheCheckedKingIsMarked()
        {
            // The black rook on h1 checks the white king on e1 along the first rank.
            StartFrom("4k3/8/8/8/8/2p5/3B1n2/4K2r w - - 0 1 300 300 0 0");
            // The row labelled -4 is the first rank, where the checked king is marked.
            Assert.Contains("ck", Run("show").Split('\n').Single(l => l.StartsWith("  -4")));

            Click(true, 51);
            // The bishop on d2 taking the pawn on c3 leaves the rook's check in place, so that
            // preview is red.
            Assert.True(MoveColour(42).r > 0.9f && MoveColour(42).g == 0f, "a move that leaves the king in check is red");
            Click(true, 60);
            // King e1 to e2 is a plain move, compared by the green channel of orange; taking the
            // knight on f2 is a capture, compared by the blue channel of purple.
            Assert.Equal(new Color(1f, .65f, 0f, .7f).g, MoveColour(52).g);
            Assert.Equal(new Color(.5f, 0f, .7f, .7f).b, MoveColour(53).b);
        }

        [Fact]
        public void PromotionShowsFourChoicesAndPlacesTheChosenPiece()
        {
            StartFrom("4k3/P7/8/8/8/8/8/4K3 w - - 0 1 300 300 0 0");
            Move(true, 8, 0);
            var choices = Engine.AllObjects().Where(go => go.name == "promMovePreview" && go.activeInHierarchy).Select(go => go.GetComponent<SpriteRenderer>());
            // The choices are stacked downward from the promotion square, highest first: bishop,
            // knight, rook, queen.
            Assert.Equal(new[] { "wB", "wN", "wR", "wQ" }, choices.OrderByDescending(r => r.transform.position.y).Select(r => r.sprite.name));

            // a6 (16) holds the third choice down, the rook, which then stands on a8 and passes
            // the turn.
            Click(true, 16);
            Assert.Equal(Piece.Rook.ToString(), Square(0));
            Assert.False(ChessBoard.Board.WhitesTurn);
        }

        [Fact]
        public void CapturedPiecesAreShownBesideTheBoardAndClearedForANewPosition()
        {
            // The black queen is missing from this position, so it is shown as the one captured
            // piece.
            StartFrom("rnb1kbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1 300 300 0 0");
            var deadPieces = Engine.AllObjects().Where(go => go.name == "deadPiece").Select(go => go.GetComponent<SpriteRenderer>());
            Assert.Equal(new[] { "bQ" }, deadPieces.Where(r => r.sprite != null).Select(r => r.sprite.name));

            // Loading the start position and redrawing empties every captured-piece slot.
            ChessBoard.FenString = Fen.StartBoard;
            ChessBoard.UpdatePieces();
            Assert.All(deadPieces, r => Assert.Null(r.sprite));
        }

        [Fact]
        public void CaptureStartsTheFightWithAttackerAndDefenderStored()
        {
            StartFrom("4k3/8/8/3p4/4P3/8/8/4K3 w - - 0 1 300 300 0 0");
            Move(true, 36, 27);
            // The scene does not switch at once; after 1.1 s a fight scene is active.
            Assert.Equal("Chess", Scene);
            Run("wait 1.1");

            Assert.StartsWith("Fighting_", Scene);
            Assert.True(ChessData.Instance.WhiteAttacks);
            Assert.Equal("Pawn", ChessData.Instance.AttackerPiece);
            Assert.Equal("Pawn", ChessData.Instance.DefenderPiece);
            Assert.Equal(27, ChessData.Instance.MoveToSquareIndex);
        }

        [Fact]
        public void CastlingByClickingTheKingsTargetAndEnPassantAsACapture()
        {
            StartFrom("4k3/3p4/8/4P3/8/8/8/R3K2R w KQ - 0 1 300 300 0 0");
            // Clicking c1, the king's own castling target, moves both king and rook: value 6 is
            // the king on c1 and 4 the rook on d1.
            Move(true, 60, 58);
            Assert.Equal("6", Square(58));
            Assert.Equal("4", Square(59));
            Assert.Contains("~wK", Run("show"));

            Move(false, 11, 27);
            // After d7-d5, the en passant capture on d6 also starts a fight, with the pawn as
            // defender and d6 (19) as the target square.
            Move(true, 28, 19);
            Run("wait 1.1");
            Assert.StartsWith("Fighting_", Scene);
            Assert.Equal("Pawn", ChessData.Instance.DefenderPiece);
            Assert.Equal(19, ChessData.Instance.MoveToSquareIndex);
        }

        [Fact]
        public void TimeRunningOutShowsTheWinnerAndSubmitLeaves()
        {
            StartNewGame(minutes: 1, bonus: 0);
            // With one minute and no bonus, white's clock runs out while waiting for its first
            // move.
            Run("wait 61");
            Assert.Equal("Black Won", Text("WinnerText"));
            // The finished game's autosave is emptied, and board clicks are ignored.
            Assert.Equal("", PlayerPrefs.GetString("autosave"));
            Click(true, 52);
            Assert.All(MovePreviews, s => Assert.Null(s));

            // A pad1 press then leaves to the main menu.
            Run("press pad1", "wait 0.1");
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void PauseIgnoresClicksAndLeavingSavesTheGameToContinueInTheNextRun()
        {
            StartNewGame();
            // Paused right after the start wait, white's clock has lost only about 0.1 s.
            Run("send keyboard PauseButton", "wait 1");
            Assert.Equal("14:59", Text("WhiteTimerText"));
            Click(true, 52);
            Assert.All(MovePreviews, s => Assert.Null(s));
            Run("ui ResumeButton");
            Move(true, 52, 36);
            // Black is on turn, so white's clock stays still through a pause and a resume.
            Run("send keyboard PauseButton", "ui ResumeButton", "wait 1");
            // Leaving through the pause menu autosaves the game.
            Run("send keyboard PauseButton", "ui BackToMainMenuButton", "wait 0.1");
            Assert.Equal("MainMenu", Scene);

            // The new host reads the same PlayerPrefs file, so Continue finds the saved game.
            Restart();
            // pad1 claims the first player and the keyboard the second. Switching colours gives
            // white to the keyboard, as the device check below shows.
            Run("ui ContinueButton", "press pad1", "press keyboard", "ui SwitchColorButton", "ui StartButton", "wait 0.1");
            Assert.Equal("1", Square(36));
            Assert.False(ChessBoard.Board.WhitesTurn);
            // 15:00, less about 0.1 s before the move, plus the 10-second bonus, shows as 15:09.
            Assert.Equal("15:09", Text("WhiteTimerText"));
            Assert.Equal(new InputDevice[] { Keyboard.current, Mouse.current }, Data.PlayerData.DevicesWhite);
        }
    }
}
