using System.Collections.Generic;

namespace Chess.Backend.Pieces
{
	public class Bishop : Piece
	{
		public Bishop(bool isWhite) : base(Piece.Bishop, 3, isWhite)
		{
		}

		/// <summary>
		/// Generates a List of Moves per Diagonal, Stops movement when encountering another piece
		/// </summary>
		
		// If used by other function, pass "this" as Piece
		public static List<Move> GenerateBishopMoves(Board board, Piece piece)
		{

			(int, int)[] moveDirections =
			{
				(1, 1), (1, -1), (-1, 1), (-1, -1)
			};

			return GenerateSlidingMoves(moveDirections, board, piece);
		}

		public override List<Move> GenerateMoves(Board board)
		{
			return GenerateBishopMoves(board, this);
		}
	}
}
