/*
 * Parses a space-separated position string into a 64-square piece array and game state, and writes
 * it back out. The first field lists rows separated by '/' and fills squares from 0 onward. The
 * next fields give the side to move, the castling letters, an en passant square number and two
 * turn counters. Four optional fields give the clocks, the main time and the turn bonus. After the
 * squares are built, captured pieces are inferred from missing counts, and pieces off their
 * starting squares are marked as moved before castling rights are applied.
 */
using System.Collections.Generic;
using System.Linq;
using Chess.Backend.Pieces;
using UnityEngine;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend
{
	public class Fen
	{
		public static readonly Dictionary<char, int> FenSymbolToNumber = new Dictionary<char, int>()
													{
														{'p', 1}, {'b', 2}, {'n', 3}, {'r', 4}, {'q', 5}, {'k', 6}
													};

		/// <summary>
		/// Maps each rook starting square to its castling letter: the white rooks sit on 56 and 63,
		/// and the black ones on 0 and 7.
		/// </summary>
		public static readonly Dictionary<int, char> CastleChar = new Dictionary<int, char>()
													   {
														   {63, 'K'}, {56, 'Q'}, {7, 'k'}, {0, 'q'}
													   };

		public static readonly Fen StartBoard = new Fen("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1 0 0 0 0");
		private readonly string fenString;

		public Piece[] Squares { get; }
		public bool WhitesTurn { get; set; }
		public int HalfTurns { get; }
		public int Turns { get; }
		public string Winner { get; }
		public Move LastMove { get; private set; }
		public float TimerWhite { get; set; }
		public float TimerBlack { get; set; }
		public float TimeMain { get; }
		public int TurnBonus { get; set; }
		
		public List<Piece> DeadPieces { get; }

		public Fen(string fen)
		{
			DeadPieces = new List<Piece>();
			
			fenString = fen;

			string[] fenContents = fen.Split(' ');

			Squares = GetSquaresFromFen(fenContents[0]);
			SetDeadPieces();
			SetHasMoved(Squares);

			WhitesTurn = fenContents[1].Equals("w");
			SetCastling(fenContents[2], Squares);
			SetEnPassant(fenContents[3]);
			Turns = int.Parse(fenContents[4]);
			HalfTurns = int.Parse(fenContents[5]);

			Winner = GetWinner(fenContents[0]);
			
			// The timer fields are read only when all ten fields are present; otherwise the
			// timers, main time and bonus stay 0.
			if (fenContents.Length > 9)
			{
				TimerWhite = float.Parse(fenContents[6]);
				TimerBlack = float.Parse(fenContents[7]);
				TimeMain = float.Parse(fenContents[8]);
				TurnBonus = int.Parse(fenContents[9]);
			}
		}
		
		/// <summary>
		/// Rebuilds the captured-piece list by comparing the count of each type and colour on the
		/// board with its full-set count; kings are not counted. Example: with 6 black pawns left,
		/// 2 black pawns are added. A count above the full set adds none.
		/// </summary>
		private void SetDeadPieces()
		{
			(int pieceIndex, int numberOfPieces)[] pieceIndexesAndNumberOfPieces = new[]
			{
				(Piece.Pawn, 8),
				(Piece.Bishop, 2),
				(Piece.Knight, 2),
				(Piece.Rook, 2),
				(Piece.Queen, 1)
			};
			
			foreach ((int pieceIndex, int numberOfPieces) in pieceIndexesAndNumberOfPieces)
			{
				for (int i = 0; i < 2; i++)
				{
					bool white = i == 1;
					int alivePieceCount = GetAlivePieceCount(pieceIndex, white);
					
					for (int j = 0; j < numberOfPieces - alivePieceCount; j++)
					{
						DeadPieces.Add(Piece.CreatePiece(pieceIndex, white));
					}
				}
			}
		}
		
		private int GetAlivePieceCount(int value, bool white)
		{
			return Squares.ToList().FindAll(p => p != null && p.IsWhite == white && p.GetColorlessValue() == value).Count;
		}

		private void SetEnPassant(string enPassant)
		{
			Move move;
			// If enPassant is possible, set Move to ToSquare
			if (!enPassant.Equals("-"))
			{
				// The field is a plain square number, stored as the move's target square so a
				// pawn's en passant check can find it.
				move = new Move(0, int.Parse(enPassant), null);
				move.EnPassantPossible = true;
			}
			else // Sets LastMove.ToSquare to -1
			{
				move = new Move(-1, -1, null);
			}

			LastMove = move;
		}

		private string GetWinner(string pieces)
		{
			if (!pieces.Contains("K"))
				return "b";
			if (!pieces.Contains("k"))
				return "w";

			return "";
		}

		private void SetCastling(string castling, Piece[] pieces)
		{
			// With every letter present no rook is marked moved; "-", like any missing letter, marks them.
			if (castling == "KQkq") return;

			string castleableRooks = "KQkq";

			for (int i = 0; i < castleableRooks.Length; i++)
			{
				char castleSymbol = castleableRooks[i];

				if (!castling.Contains(castleSymbol))
				{
					// Example: a missing 'Q' looks up square 56, and a white rook found there is
					// marked as moved, so no queenside castle is offered.
					int rookSquareIndex = CastleChar.FirstOrDefault(x => x.Value == castleSymbol).Key;

					Piece rook = pieces[rookSquareIndex];

					if (rook?.Value == Piece.GetPieceValue(Piece.Rook, char.IsUpper(castleSymbol)))
						rook.HasMoved();
				}
			}
		}

		private Piece[] GetSquaresFromFen(string fen)
		{
			Piece[] squaresToReturn = new Piece[64];

			string[] FenRows =
				fen.Split('/'); // '/' seperates the rows in the fen string -> rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR

			int squareIndex = 0;

			foreach (string row in FenRows)
			{
				for (int i = 0; i < row.Length; i++)
				{
					char currentPiece = row[i];
					if (char.IsDigit(currentPiece))
					{
						// A digit skips that many empty squares; for example, '8' skips a whole
						// row.
						squareIndex += int.Parse(currentPiece.ToString());
					}
					else
					{
						bool color = char.IsUpper(currentPiece);
						currentPiece = char.ToLower(currentPiece);
						
						int pieceValue = FenSymbolToNumber[currentPiece];

						try
						{
							Piece newPiece = Piece.CreatePiece(pieceValue, color);
							squaresToReturn[squareIndex] = newPiece;
						}
						catch (KeyNotFoundException knfe)
						{
							Debug.LogError(knfe);
						}

						squareIndex++;
					}
				}
			}

			return squaresToReturn;
		}

		/// <summary>
		/// Marks a piece as moved when its square in the standard start layout is empty or holds a
		/// different piece value.
		/// </summary>
		private void SetHasMoved(Piece[] piecesToSet)
		{
			// Square Arrays
			Piece[] startSquares = GetSquaresFromFen("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR");
			for (int j = 0; j < piecesToSet.Length; j++)
			{
				Piece pieceToSet = piecesToSet[j];
				Piece startPiece = startSquares[j];
				if (pieceToSet != null && startPiece == null)
				{
					pieceToSet.HasMoved();
				}
				else if (pieceToSet != null && pieceToSet.Value != startPiece.Value)
				{
					pieceToSet.HasMoved();
				}
			}
		}

		public override string ToString()
		{
			string[] fenContents = fenString.Split(' ');
			string turn = WhitesTurn ? "w" : "b";
			string fenToReturn = "";

			// Castling, en passant and the two turn counts are copied from the string given at
			// construction, not recomputed.
			for (int i = 2; i <= 5; i++) // Loops for Castling, EnPassant and Turn fen content
			{
				fenToReturn += fenContents[i];
				if (i < 5)
					fenToReturn += " ";
			}

			// The main time is written as 0 here rather than TimeMain.
			string dynamicFen = TimerWhite +" "+ TimerBlack + " 0 " + TurnBonus;

			return fenContents[0] +" " + turn +" "+ fenToReturn +" "+ dynamicFen;
		}
	}
}
