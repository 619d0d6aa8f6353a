using System.Collections.Generic;
using System.Linq;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend.Pieces
{
	/// <summary>
	/// The chess value is 0, so a king is excluded from material counts.
	/// </summary>
	public class King : Piece
	{
		public King(bool isWhite) : base(Piece.King, 0, isWhite)
		{
		}

		public static List<Move> GenerateKingMoves(Board board, Piece piece)
		{
			List<Move> moves = new List<Move>();
			
			int index = board.GetPieceIndex(piece);
			int indexRow = index / 8;

			for (int i = -1; i < 2; i++)
			{
				int indexForLoop = index + (i * 8);
				// The side steps are allowed only when the neighbour index stays in the same row,
				// which stops wrapping between the h-file and the a-file. The a-file is tested by its
				// file, since (0 - 1) / 8 is 0 in C#.
				if ((index + 1) / 8 == indexRow)
				{
					moves.AddIfNotNull(GetMove(piece, index, indexForLoop + 1, board));
				}

				if (index % 8 != 0)
				{
					moves.AddIfNotNull(GetMove(piece, index, indexForLoop - 1, board));
				}
				
				moves.AddIfNotNull(GetMove(piece, index, indexForLoop, board));
			}

			return moves;
		}

		public override List<Move> GenerateMoves(Board board)
		{
			List<Move> freeSquares = GenerateKingMoves(board, this);

			// Castle Check
			List<Piece> rooks = board.GetPiece(4, IsWhite);
			List<Move> castleMoves = new List<Move>();
			
			foreach (Rook rook in rooks.Cast<Rook>())
			{
				castleMoves.AddIfNotNull(rook.GenerateCastleMove(board));
			}

			// Castle moves go from the rook to the king's start square, so they end on the king's
			// own square.
			freeSquares.AddRange(castleMoves); //Implicitly adds Castle move on own Square
			return freeSquares;
		}
	}
}
