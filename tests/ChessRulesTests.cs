/*
 * Checks the rules engine without any scene. Positions are read from FEN strings into a Board,
 * moves come from GenerateMoves for the piece on a square, and MakeMove plays a chosen Move.
 * Squares run from 0 for a8 to 63 for h1, so the row is square / 8 counted from black's side, and
 * black pieces carry negative values. Results are read back through GetPiece, GetDeadPiecesValue,
 * IsKingInCheck and FenBuilder. FenBuilder's output also carries four trailing numbers: the two
 * player timers, the main time and the turn bonus.
 */
using System.Collections.Generic;
using System.Linq;
using Chess.Backend;
using Chess.Backend.Pieces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class ChessRulesTests
    {
        /// <summary>
        /// Lists every destination of the piece on the square, sorted so a test can compare it with
        /// a fixed list whatever order the moves were generated in.
        /// </summary>
        private static List<int> Targets(Board board, int square)
        {
            return board.GenerateMoves(board.GetPiece(square)).Select(m => m.ToSquare).OrderBy(s => s).ToList();
        }

        /// <summary>
        /// Picks the generated move of the piece on from that lands on to. First throws when no
        /// such move exists, so a missing move fails the test at this call.
        /// </summary>
        private static Move MoveTo(Board board, int from, int to)
        {
            return board.GenerateMoves(board.GetPiece(from)).First(m => m.ToSquare == to);
        }

        [Fact]
        public void StartPositionPlaysAndCapturesAndIsWrittenBack()
        {
            Board board = new Board(new Fen("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1"));

            // The pawn on e2 (52) may go one or two rows up: 52 − 8 = 44 and 52 − 16 = 36.
            Assert.Equal(new List<int> { 36, 44 }, Targets(board, 52));
            // The knight on b1 (57) reaches a3 (40) and c3 (42); its other jumps land off the
            // board or on its own pawns.
            Assert.Equal(new List<int> { 40, 42 }, Targets(board, 57));

            board.MakeMove(MoveTo(board, 52, 36)); // e4
            board.MakeMove(MoveTo(board, 11, 27)); // d5
            board.MakeMove(MoveTo(board, 36, 27)); // exd5

            Assert.False(board.WhitesTurn);
            // The argument false reads black's losses: the pawn taken on d5 is worth 1, and white
            // has lost nothing.
            Assert.Equal(1, board.GetDeadPiecesValue(false));
            Assert.Equal(0, board.GetDeadPiecesValue(true));
            // Without clock arguments, FenBuilder writes 0 in each of the four trailing fields.
            Assert.Equal("rnbqkbnr/ppp1pppp/8/3P4/8/8/PPPP1PPP/RNBQKBNR b KQkq - 2 4 0 0 0 0", new FenBuilder(board).FenString);
        }

        [Fact]
        public void PositionWrittenByFenBuilderReadsBackTheSame()
        {
            Board board = new Board(new Fen("r3k2r/pp3ppp/8/3pP3/8/8/PPP2PPP/R3K2R w Kq 27 4 9 300.5 120 10 5"));
            board.MakeMove(MoveTo(board, 60, 62)); // white castles king side, and the en passant chance passes

            // The extra arguments become the last four fields in the order white timer, black
            // timer, main time, turn bonus, as the read-back below confirms.
            string written = new FenBuilder(board, 300.5f, 120f, 10f, 5).FenString;
            Fen read = new Fen(written);

            // Reading the written string and writing it again must give the same text, so every
            // field survives a round trip.
            Assert.Equal(written, new FenBuilder(new Board(read), read.TimerWhite, read.TimerBlack, read.TimeMain, read.TurnBonus).FenString);
            // Castling puts the king on g1 and the rook on f1, drops both of white's castling
            // letters, clears the en passant square and raises both counters.
            Assert.Equal("r3k2r/pp3ppp/8/3pP3/8/8/PPP2PPP/R4RK1 b q - 5 10 300.5 120 10 5", written);
            Assert.Equal(300.5f, read.TimerWhite);
            Assert.Equal(5, read.TurnBonus);
        }

        [Fact]
        public void CastlingOnBothSidesMovesKingAndRook()
        {
            string position = "r3k2r/pppppppp/8/8/8/8/PPPPPPPP/R3K2R w KQkq - 0 1";

            Board kingSide = new Board(new Fen(position));
            kingSide.MakeMove(MoveTo(kingSide, 60, 62));
            // Square 62 is g1 and 61 is f1; the rook moves from h1 (63) over the king.
            Assert.Equal(Piece.King, kingSide.GetPiece(62).Value);
            Assert.Equal(Piece.Rook, kingSide.GetPiece(61).Value);
            Assert.Null(kingSide.GetPiece(63));
            Assert.Null(kingSide.GetPiece(60));

            // Same position with black to move: the king goes from e8 (4) to c8 (2) and the a8
            // rook to d8 (3), with negative values for black.
            Board queenSide = new Board(new Fen(position.Replace(" w ", " b ")));
            queenSide.MakeMove(MoveTo(queenSide, 4, 2));
            Assert.Equal(-Piece.King, queenSide.GetPiece(2).Value);
            Assert.Equal(-Piece.Rook, queenSide.GetPiece(3).Value);
            Assert.Null(queenSide.GetPiece(0));
        }

        [Theory]
        [InlineData("r3k2r/8/8/8/8/8/8/R3KB1R w KQkq - 0 1")]   // a bishop stands between king and rook
        [InlineData("r3k2r/8/8/8/8/8/8/R3K2R w Qkq - 0 1")]     // the rook has moved: no castling letter
        [InlineData("r3k2r/8/8/8/8/8/5r2/R3K2R w KQkq - 0 1")]  // f1 is attacked
        [InlineData("r3k2r/8/8/8/8/8/8/R3K2R w - - 0 1")]       // no side may castle
        public void KingSideCastlingIsRefused(string position)
        {
            Board board = new Board(new Fen(position));

            // Each case only checks that g1 (62) is absent from the king's targets.
            Assert.DoesNotContain(62, Targets(board, 60));
        }

        [Fact]
        public void EnPassantCapturesThePawnBehind()
        {
            Board board = new Board(new Fen("4k3/3p4/8/4P3/8/8/8/4K3 b - - 0 1"));
            board.MakeMove(MoveTo(board, 11, 27)); // d7-d5 passes the pawn on e5

            int deadBlackValue = board.GetDeadPiecesValue(false);
            // The white pawn on e5 (28) captures diagonally onto the empty d6 (19), the square the
            // black pawn passed over.
            Move enPassant = MoveTo(board, 28, 19);
            Assert.True(enPassant.EnPassant);
            board.MakeMove(enPassant);

            Assert.Null(board.GetPiece(27));
            Assert.Equal(Piece.Pawn, board.GetPiece(19).Value);
            // The pawn removed from d5 counts as a black loss of 1, even though no piece stood on
            // the target square.
            Assert.Equal(deadBlackValue + 1, board.GetDeadPiecesValue(false));
        }

        [Fact]
        public void PromotionOffersFourPiecesAndPlacesTheChosenOne()
        {
            Board board = new Board(new Fen("1n2k3/P7/8/8/8/8/8/4K3 w - - 0 1"));

            List<Move> moves = board.GenerateMoves(board.GetPiece(8));
            Assert.Equal(8, moves.Count); // straight ahead and the capture on b8, four pieces each
            // Ordered by value, the four promotion pieces for a8 (0) are bishop, knight, rook and
            // queen, so the bishop has the lowest value and the queen the highest.
            Assert.Equal(new[] { Piece.Bishop, Piece.Knight, Piece.Rook, Piece.Queen },
                moves.Where(m => m.ToSquare == 0).Select(m => m.PromotionPieceValue).OrderBy(v => v));

            // The capture on b8 (1) also promotes; here the knight is chosen.
            board.MakeMove(moves.First(m => m.ToSquare == 1 && m.PromotionPieceValue == Piece.Knight));
            Assert.Equal(Piece.Knight, board.GetPiece(1).Value);
            Assert.Null(board.GetPiece(8));
        }

        [Fact]
        public void MoveThatLeavesTheKingAttackedIsMarked()
        {
            Board board = new Board(new Fen("4k3/4r3/8/8/8/8/4B3/4K3 w - - 0 1"));

            // The rook on e7 pins the bishop on e2 to the king on e1. The bishop's moves are still
            // generated, but each is flagged CausesCheck.
            List<Move> bishopMoves = board.GenerateMoves(board.GetPiece(52));
            Assert.All(bishopMoves, m => Assert.True(m.CausesCheck));
            // IsKingInCheck returns −1 while the king is not attacked, and the king's square once
            // it is.
            Assert.Equal(-1, board.IsKingInCheck(true));

            // MakeMove still plays a flagged move, after which white's king on e1 (60) is
            // attacked.
            board.MakeMove(bishopMoves[0]);
            Assert.Equal(60, board.IsKingInCheck(true));
            Assert.Equal(-1, board.IsKingInCheck(false));
        }

        [Fact]
        public void KingInTheCornerDoesNotWrapToTheOtherEdge()
        {
            // Black is to move, yet moves for the white king are generated too, so GenerateMoves
            // serves either side.
            Board board = new Board(new Fen("k7/8/8/8/8/8/8/7K b - - 0 1"));

            // From a8 (0), the king offsets −1 and +7 (to h8) would cross an edge, leaving b8, a7
            // and b7. From h1 (63), 64 and 56 (a1) are excluded the same way.
            Assert.Equal(new List<int> { 1, 8, 9 }, Targets(board, 0));
            Assert.Equal(new List<int> { 54, 55, 62 }, Targets(board, 63));
        }
    }
}
