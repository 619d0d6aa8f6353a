/*
 * Generates knight moves by splitting each jump into a sideways shift of one or two columns and a
 * row shift of two or one rows.
 */
using System.Collections.Generic;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend.Pieces
{
	public class Knight : Piece
	{
		public Knight(bool isWhite) : base(Piece.Knight, 3, isWhite)
		{
		}
		
		public override List<Move> GenerateMoves(Board board)
		{
			List<Move> moves = new List<Move>();
			
			int index = board.GetPieceIndex(this);
			int rowOfIndex = index / 8;

			// 1 and -1 for Negative Numbers
			(int rowOffset, int offset)[] knightXCombinations =
			{
				(1, 16), (2, 8), (1, -16), (2, -8)
			};

			// Generates safe moves
			for (int i = 0; i < knightXCombinations.Length; i++)
			{
				for (int j = -1; j <= 1; j += 2) // Casting -1 to 1 to use in offsets
				{
					int indexToOffset = index + (knightXCombinations[i].rowOffset * j);
					// The sideways shift must stay in the piece's own row, which stops jumps
					// wrapping across the board edge; targets off the board are dropped by
					// GetMove.
					if (indexToOffset >= 0 && indexToOffset / 8 == rowOfIndex)
					{
						int indexToCheck = indexToOffset + (knightXCombinations[i].offset);
						moves.AddIfNotNull(GetMove(this, index, indexToCheck, board));
					}
				}
			}

			return moves;
		}
	}
}
