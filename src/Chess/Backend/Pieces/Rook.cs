/*
 * Generates rook sliding moves and the rook's castling move. Castling is offered only when the
 * rook and king are unmoved and the squares between them are empty. It also needs no enemy move to
 * target the king's square or the square next to it on the castling side.
 */
using System.Collections.Generic;
using System.Linq;

namespace Chess.Backend.Pieces
{
	public class Rook : Piece
	{
		/// <summary>
		/// White's back row is squares 56-63 and black's is 0-7, so the start corners are 56 and 63
		/// or 0 and 7.
		/// </summary>
		private readonly int whiteIndexOffset;
		private readonly (int, int) rookStartPos;
		
		public Rook(bool isWhite) : base(Piece.Rook, 5, isWhite)
		{
			// White Pieces are offset to Index 56
			whiteIndexOffset = IsWhite ? 56 : 0;

			rookStartPos = (whiteIndexOffset, 7 + whiteIndexOffset);
		}

		/// <summary>
		/// Generates a List of Moves per Line, Stops movement when encountering another piece
		/// </summary>
		public static List<Move> GenerateRookMoves(Board board, Piece piece)
		{
			(int, int)[] moveDirections =
			{
				(0, 1), (0, -1), (-1, 0), (1, 0)
			};

			return GenerateSlidingMoves(moveDirections, board, piece);
		}

		// Checks if there are no pieces between the King and the Rook
		private bool IsPathBetweenRookAndKingClear(Board board)
		{
			// The queenside path includes the rook's own square, 0 or 56, which is why the rook
			// itself counts as clear.
			return GetPathBetweenRookAndKing(board).Select(pathIndex => board.GetPiece(pathIndex)).
				All(piece => piece == null || piece.Equals(this));
		}

		private bool IsKingOnPathNotInCheck(Board board)
		{
			int kingCurrentPos = 4 + whiteIndexOffset;
			List<Move> enemyMoves = board.GetMoves(!IsWhite).ToList();

			foreach (Move enemyMove in enemyMoves)
			{
				int moveToPos = enemyMove.ToSquare;
				if (moveToPos == kingCurrentPos)
					return false;
				
				if (board.GetPieceIndex(this) == rookStartPos.Item1)
				{
					if (moveToPos == 3 + whiteIndexOffset)
						return false;
				}
				else
				{
					if (moveToPos == 5 + whiteIndexOffset)
						return false;
				}
			}

			return true;
		}

		// If Rook is route 1 -> {0, 1, 2, 3}, If Rook is route 8 -> {5, 6, 7}
		private IEnumerable<int> GetPathBetweenRookAndKing(Board board)
		{
			int index = board.GetPieceIndex(this);

			int[] queenRookPath = {0 + whiteIndexOffset, 1 + whiteIndexOffset, 2 + whiteIndexOffset, 3 + whiteIndexOffset};
			int[] kingRookPath = {5 + whiteIndexOffset, 6 + whiteIndexOffset, 7 + whiteIndexOffset};

			return index == rookStartPos.Item1 ? queenRookPath : kingRookPath;
		}

		private bool IsKingOnStartPos(Board board)
		{
			// Assumes a king of this colour is on the board; an empty list would throw.
			return board.GetPiece(Piece.King, IsWhite)[0].IsOnStartPos;
		}

		public Move GenerateCastleMove(Board board)
		{
			int kingStartPos = 4 + whiteIndexOffset;

			// The checks short-circuit from left to right, so enemy move generation runs only for
			// an unmoved rook and king.
			if (IsOnStartPos && IsKingOnStartPos(board) && IsKingOnPathNotInCheck(board) && IsPathBetweenRookAndKingClear(board))
			{
				return new Move(board.GetPieceIndex(this), kingStartPos, this, true, false);
			}

			return null;
		}

		public override List<Move> GenerateMoves(Board board)
		{
			return GenerateRookMoves(board, this);
		}
	}
}
