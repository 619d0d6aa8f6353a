/*
 * Generates pawn moves: single steps onto empty squares, diagonal captures onto occupied squares,
 * the two-square first move and en passant. White pawns move toward row 0 and black pawns toward
 * row 7. When the pawn stands one row from the end, any promotion moves replace the whole list.
 */
using System.Collections.Generic;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend.Pieces
{
	public class Pawn : Piece
	{
		public Pawn(bool isWhite) : base(Piece.Pawn, 1, isWhite)
		{
		}

		public override List<Move> GenerateMoves(Board board)
		{
			List<Move> moves = new List<Move>();

			int index = board.GetPieceIndex(this);
			Coords ownPos = new Coords(index);

			moves.AddIfNotNull(GetEnPassant(board));
			moves.AddIfNotNull(GetLongMove(board));

			List<Move> promotions = new List<Move>();
			for (int diagonal = -1; diagonal < 2; diagonal++)
			{
				Coords posToCheck = IsWhite
					? new Coords(ownPos.X + diagonal, ownPos.Y - 1)
					: new Coords(ownPos.X + diagonal, ownPos.Y + 1);

				// Only the two diagonals are captures, and they need a piece on the target square;
				// GetMove drops the move if that piece is the pawn's own colour.
				bool attack = diagonal == -1 || diagonal == 1;

				if (attack)
				{
					if (!posToCheck.IsOutOfBounds() && board.GetPiece(posToCheck.ToInt()) != null)
					{
						moves.AddIfNotNull(GetMove(this, ownPos, posToCheck, board));
						promotions.AddRange(GetPromotionMoves(index, posToCheck.ToInt(), board));
					}
				}
				else if (IsNotAttack(posToCheck, board))
				{
					moves.AddIfNotNull(GetMove(this, ownPos, posToCheck, board));
					promotions.AddRange(GetPromotionMoves(index, posToCheck.ToInt(), board));
				}
			}

			return promotions.Count == 0 ? moves : promotions;
		}

		private Move GetLongMove(Board board)
		{
			int index = board.GetPieceIndex(this);
			Coords ownPos = new Coords(index);
			if (IsOnStartPos)
			{
				int longMoveInPos = IsWhite ? -2 : 2;
				Coords posToCheck1 = new Coords(ownPos.X, ownPos.Y + longMoveInPos);
				Coords posToCheck2 = new Coords(ownPos.X, ownPos.Y + (longMoveInPos / 2));
				if (board.GetPiece(posToCheck2.ToInt()) == null && IsNotAttack(posToCheck1, board))
				{
					Move move = GetMove(this, ownPos, posToCheck1, board);
					if (move != null)
					{
						// Flags the double step so that the opponent's next move can capture en
						// passant.
						move.EnPassantPossible = true;

						return move;
					}
				}
			}

			return null;
		}

		private Move GetEnPassant(Board board)
		{
			int ownIndex = board.GetPieceIndex(this);

			if (board.LastMove != null && board.LastMove.EnPassantPossible)
			{
				int enPassantMovesToPos = board.LastMove.ToSquare;
				Coords lastMoveCoords = new Coords(enPassantMovesToPos);

				// The pawn must stand directly beside the square where the double-stepping pawn
				// landed; an off-board neighbour gives -1 and never matches.
				if (ownIndex == new Coords(lastMoveCoords.X + 1, lastMoveCoords.Y).ToInt() || 
				    ownIndex == new Coords(lastMoveCoords.X - 1, lastMoveCoords.Y).ToInt())
				{
					// Example: a white pawn on 28, beside a black pawn that landed on 29, moves to
					// 28 - 8 + 1 = 21, the square the black pawn passed over.
					int enPassantOffset = enPassantMovesToPos > ownIndex ? 1 : -1;
					int enPassantFromPos = IsWhite ? -8 : 8;

					return new Move(ownIndex, ownIndex + enPassantFromPos + enPassantOffset, this, false, true);
				}
			}

			return null;
		}

		private IEnumerable<Move> GetPromotionMoves(int fromPos, int toPos, Board board)
		{
			
			Piece toPieceAtPosition = board.GetPiece(new Coords(toPos).X, new Coords(toPos).Y);
			if (toPieceAtPosition != null && PiecesHaveSameColor(this, toPieceAtPosition))
				return new List<Move>();
			
			// Gives four moves, one for each value from Bishop to Queen, but only from the row
			// before the last. It gives none if the target holds a piece of the pawn's own colour.
			int offset = IsWhite ? 0 : 40;
			List<Move> moves = new List<Move>();

			// 8-15 is white side, 48-55 is black side
			if (fromPos >= 8 + offset && fromPos <= 15 + offset)
			{
				for (int i = Piece.Bishop; i <= Piece.Queen; i++)
				{
					moves.Add(new Move(fromPos, toPos, this, i));
				}
			}

			return moves;
		}

		private bool IsNotAttack(Coords posToCheck, Board board)
		{
			return !posToCheck.IsOutOfBounds() && board.GetPiece(posToCheck.ToInt()) == null;
		}
	}
}
