/*
 * Generates queen moves as the union of the bishop's diagonal sliding moves and the rook's
 * straight sliding moves from the queen's square.
 */
using System.Collections.Generic;

namespace Chess.Backend.Pieces
{
	public class Queen : Piece
	{
		public Queen(bool isWhite) : base(Piece.Queen, 9, isWhite)
		{
		}
		
		public override List<Move> GenerateMoves(Board board)
		{
			List<Move> moves = new List<Move>();
			
			moves.AddRange(Chess.Backend.Pieces.Bishop.GenerateBishopMoves(board, this));
			moves.AddRange(Chess.Backend.Pieces.Rook.GenerateRookMoves(board, this));
			
			return moves;
		}
	}
}
