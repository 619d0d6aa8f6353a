/*
 * Writes the current state of a Board out as a position string, in the field order that Fen reads.
 * The fields are the pieces, the side to move, the castling letters, the en passant square, the
 * two turn counts and four timer values. Each Generate helper reads the board directly and returns
 * one field.
 */
using System.Linq;
using System.Text;
using Chess.Backend.Pieces;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend
{
	public class FenBuilder
	{
		public string FenString { get; }
		private Board board;

		/// <summary>
		/// A position with no timers: they, the main time and the bonus are written as 0.
		/// </summary>
		public FenBuilder(Board board) : this(board, 0, 0, 0, 0)
		{
		}

		public FenBuilder(Board board, float timerWhite, float timerBlack, float timeMain, int turnBonus)
		{
			this.board = board;
			StringBuilder fenStringBuilder = new StringBuilder();
			fenStringBuilder.Append(GeneratePiecesFen());
			fenStringBuilder.Append(" ");
			fenStringBuilder.Append(board.WhitesTurn ? "w" : "b");
			fenStringBuilder.Append(" ");
			fenStringBuilder.Append(GenerateCastlingFen());
			fenStringBuilder.Append(" ");
			fenStringBuilder.Append(GenerateEnPassant());
			fenStringBuilder.Append(" ");
			fenStringBuilder.Append($"{board.Turns} {board.HalfTurns}");
			fenStringBuilder.Append(" ");
			fenStringBuilder.Append($"{timerWhite} {timerBlack} {timeMain} {turnBonus}");

			FenString = fenStringBuilder.ToString();
		}

		private string GenerateEnPassant()
		{
			// The square is written as a plain index, which Fen.SetEnPassant parses back with
			// int.Parse.
			if (board.LastMove != null && board.LastMove.EnPassantPossible)
				return board.LastMove.ToSquare.ToString();

			return "-";
		}

		private string GenerateCastlingFen()
		{
			string castlingPossible = "";
			int[] indices = Fen.CastleChar.Keys.ToArray();
			for (int i = 0; i < Fen.CastleChar.Count; i++)
			{
				Piece piece = board.GetPiece(indices[i]);
				// A letter is written only when a rook still flagged as on its start position
				// stands on that corner; if there are none, '-' is written.
				if ((piece != null && piece.GetColorlessValue() == Piece.Rook) && piece.IsOnStartPos)
				{
					castlingPossible += Fen.CastleChar[indices[i]];
				}
			}

			castlingPossible = castlingPossible.Length == 0 ? "-" : castlingPossible;
			return castlingPossible;
		}

		private string GeneratePiecesFen()
		{
			int emptyFields = 0;
			string fenToReturn = "";
			for (int i = 0; i < 64; i++)
			{
				Piece piece = board.GetPiece(i);

				if (piece == null)
				{
					emptyFields++;
					// Empty squares are counted and written as one digit before the next piece or
					// at the end of a row. Example: a row with a rook followed by seven empty
					// squares gives 'r7'.
					if ((i + 1) % 8 != 0)
						continue;
				}

				if (emptyFields != 0)
				{
					fenToReturn += emptyFields.ToString();
					emptyFields = 0;
				}

				if (piece != null)
				{
					char pieceChar = Fen.FenSymbolToNumber.FirstOrDefault(x => x.Value == piece.GetColorlessValue()).Key;
					if (piece.IsWhite)
						pieceChar = char.ToUpper(pieceChar);
					fenToReturn += pieceChar;
				}

				if (i + 1 != 64 && (i + 1) % 8 == 0)
					fenToReturn += "/";
			}

			return fenToReturn;
		}
	}
}
