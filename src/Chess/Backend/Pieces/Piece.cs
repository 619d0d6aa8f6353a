/*
 * Base class for all pieces. It holds the colour, a signed value that is positive for white and
 * negative for black, and whether the piece is still unmoved. Subclasses build their move lists
 * from the shared GetMove checks and the sliding-move loop, working in either square indices 0-63
 * or column and row coordinates. CreatePiece turns a colourless value from 1 to 6 into the
 * matching subclass.
 */
using System.Collections.Generic;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend.Pieces
{
	public abstract class Piece
	{
		public abstract List<Move> GenerateMoves(Board board);
		
		public const int Pawn = 1;
		public const int Bishop = 2;
		public const int Knight = 3;
		public const int Rook = 4;
		public const int Queen = 5;
		public const int King = 6;

		public bool IsWhite { get; }
		public int Value { get; }
		public int ChessValue { get; }
		public bool IsOnStartPos { get; set; }

		protected Piece(int value, int chessValue, bool isWhite)
		{
			ChessValue = chessValue;
			IsWhite = isWhite;
			// Example: a black rook stores -4, so the sign alone gives the colour that GetColor
			// reads.
			Value = IsWhite ? value : value * -1;
			IsOnStartPos = true;
		}

		public void HasMoved()
		{
			IsOnStartPos = false;
		}

		/// <summary>
		/// Calculates the black/white independent Value of a piece
		/// </summary>
		/// <returns>Pawn: 1, Bishop: 2, Knight: 3, Rook: 4, Queen: 5, King: 6</returns>
		public int GetColorlessValue()
		{
			return IsWhite ? Value : Value * -1;
		}

		public static Piece CreatePiece(int value, bool color)
		{
			// Any value outside 1-6, including a negative black value, throws
			// KeyNotFoundException.
			Piece piece = value switch
			{
				Piece.Pawn => new Pawn(color),
				Piece.Bishop => new Bishop(color),
				Piece.Knight => new Knight(color),
				Piece.Rook => new Rook(color),
				Piece.Queen => new Queen(color),
				Piece.King => new King(color),
				_ => throw new KeyNotFoundException()
			};

			return piece;
		}

		protected static bool PiecesHaveSameColor(Piece piece1, Piece piece2)
		{
			return (piece1.IsWhite && piece2.IsWhite) || (!piece1.IsWhite && !piece2.IsWhite);
		}

		/// <summary>
		/// Checks if Move is valid and returns that move
		/// </summary>
		/// <returns>Returns null if move is not possible else returns move</returns>
		protected static Move GetMove(Piece piece, Coords ownPos, Coords posToCheck, Board board)
		{
			if (posToCheck.IsOutOfBounds())
			{
				return null;
			}

			Piece pieceAtPosition = board.GetPiece(posToCheck.X, posToCheck.Y);
			if (pieceAtPosition != null && PiecesHaveSameColor(piece, pieceAtPosition))
				return null;

			return new Move(ownPos.ToInt(), posToCheck.ToInt(), piece);
		}
		
		protected static Move GetMove(Piece piece, int index, int indexToCheck, Board board)
		{
			// Also refuses a move onto the piece's own square.
			if (Board.IndexOutOfBounds(indexToCheck) || index == indexToCheck)
			{
				return null;
			}

			Piece pieceAtPosition = board.GetPiece(indexToCheck);
			if (pieceAtPosition != null && PiecesHaveSameColor(piece, pieceAtPosition))
				return null;

			return new Move(index, indexToCheck, piece);
		}

		protected static List<Move> GenerateSlidingMoves((int x, int y)[] moveDirections, Board board, Piece piece)
		{
			List<Move> moves = new List<Move>();
			int index = board.GetPieceIndex(piece);
			Coords pos = new Coords(index);

			for (int i = 0; i < moveDirections.Length; i++)
			{
				Coords prevPos = pos;

				// Steps one square at a time and adds each square that GetMove allows. The loop
				// stops after leaving the board or reaching an occupied square, so the capture of
				// an enemy piece is included but nothing beyond it.
				do
				{
					prevPos = new Coords(prevPos.X + moveDirections[i].Item1, prevPos.Y + moveDirections[i].Item2);
					moves.AddIfNotNull(GetMove(piece, pos, prevPos, board));
				} while (!prevPos.IsOutOfBounds() && board.GetPiece(prevPos.X, prevPos.Y) == null); // If piece, Do-While Loop ends
			}

			return moves;
		}

		public static int GetPieceValue(int pieceValue, bool white)
		{
			return white ? pieceValue : pieceValue * -1;
		}

		public static bool GetColor(int value)
		{
			return value > 0;
		}

		public static string GetPieceName(int value)
		{
			string pieceName = value switch
			{
				Piece.Pawn => "Pawn",
				Piece.Bishop => "Bishop",
				Piece.Knight => "Knight",
				Piece.Rook => "Rook",
				Piece.Queen => "Queen",
				Piece.King => "King",
				_ => throw new KeyNotFoundException()
			};

			return pieceName;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
		
		protected readonly struct Coords
		{
			public Coords(int x, int y)
			{
				X = x;
				Y = y;
			}

			/// <summary>
			/// Example: index 19 gives X 3 (the column) and Y 2 (the row).
			/// </summary>
			public Coords(int index)
			{
				X = index % 8;
				Y = index / 8;
			}

			public bool IsOutOfBounds()
			{
				return X < 0 || X >= 8 || Y < 0 || Y >= 8;
			}
			
			public int ToInt()
			{
				// Off-board coordinates map to -1 instead of wrapping into another row.
				if (IsOutOfBounds())
					return -1;
				
				return (Y * 8) + X;
			}

			public int X { get; }
			public int Y { get; }

			public override string ToString()
			{
				return $"{X} {Y}";
			}
		}
	}
}
