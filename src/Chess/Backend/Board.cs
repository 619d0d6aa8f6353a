using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Chess.Backend.Pieces;
using Utils.ExtensionMethods.Chess;

namespace Chess.Backend
{
    /// <summary>
    /// Squares are indexed 0 to 63, with index = rank * 8 + file.
    /// </summary>
    public class Board
    {
        //numberOfSquares: 64 starting at a1 going to h8
        public const int NumberOfSquares = 64;
        private Piece[] squares;

        public bool WhitesTurn { get; private set; }
        public int Turns { get; private set; }
        public int HalfTurns { get; private set; }

        public List<Piece> DeadPieces { get; private set; }

        public Move LastMove { get; private set; }
        
        private Board()
        {
            WhitesTurn = true;
            DeadPieces = new List<Piece>();
            squares = new Piece[NumberOfSquares];
        }

        public Board(Fen startFen) : this()
        {
            SetBoardToFen(startFen);
        }

        public int GetDeadPiecesValue(bool white)
        {
            int sum = 0;
            DeadPieces.ForEach(p =>
            {
                if (p != null && p.IsWhite == white)
                {
                    sum += p.ChessValue;
                }
            } );
            
            return sum;
        }
        
        private void ChangeTurn()
        {
            WhitesTurn = !WhitesTurn;
            HalfTurns++;
            // Integer division, so for example 3 half turns gives 1 turn.
            Turns = HalfTurns / 2;
        }

        #region getters

        public Piece GetPiece(int x, int y)
        {
            return squares[y * 8 + x];
        }
        public Piece GetPiece(int index)
        {
            if (index >= 0 && index < squares.Length)
            {
                return squares[index];
            }

            return null;
        }

        public int GetPieceIndex(Piece piece)
        {
            for (int i = 0; i < squares.Length; i++)
            {
                Piece piece1 = squares[i];
                if (piece1 != null && piece1.Equals(piece))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets a alle pieces of a specific type and color.
        /// </summary>
        /// <param name="value">Specified Type</param>
        /// <param name="white">Specified color</param>
        /// <returns>List of pieces conforming to the parameters</returns>
        public List<Piece> GetPiece(int value, bool white)
        {
            // value is colourless (1 to 6) and is converted to this colour's signed value.
            return squares.Where(piece => piece != null && piece.Value == Piece.GetPieceValue(value, white)).ToList();
        }

        /// <summary>
        /// Pseudo-legal moves for one colour. The king uses King.GenerateKingMoves, and the result
        /// is not filtered for check.
        /// </summary>
        public IEnumerable<Move> GetMoves(bool white)
        {
            List<Move> enemyMoves = new List<Move>();

            foreach (Piece enemyPiece in squares)
            {
                if (enemyPiece == null)
                {
                    continue;
                }

                // This matches only the king of the colour asked for, since its signed value
                // already includes the colour.
                if (enemyPiece.Value == Piece.GetPieceValue(6, white))
                {
                    enemyMoves.AddRange(King.GenerateKingMoves(this, enemyPiece));
                }
                else if (enemyPiece.IsWhite == white)
                {
                    enemyMoves.AddRange(enemyPiece.GenerateMoves(this));
                }
            }

            return enemyMoves;
        }
        #endregion

        #region legal and creation of moves

        /// <summary>
        /// Generates only legal moves for the piece
        /// </summary>
        /// <param name="piece"></param>
        /// <returns></returns>
        public List<Move> GenerateMoves(Piece piece)
        {
            List<Move> possibleMoves = piece.GenerateMoves(this);
            
            //after, for each move checks if it would create a check in the next move
            CheckForCheck(possibleMoves);

            return possibleMoves;
        }
        
        /// <summary>
        /// Sets the Move.causedCheck of each move if the move would put a friendly King in check
        /// </summary>
        /// <param name="movesToCheck">List of moves to check for a check</param>
        private void CheckForCheck(List<Move> movesToCheck)
        {
            foreach (Move move in movesToCheck)
            {
                //generates a new Board with the same FEN as this one
                Board copy = new Board(new Fen(new FenBuilder(this).FenString));

                //since makeMove by default has a pawn set to first move
                //it is needed to store that information in a variable
                bool isFirstMove = move.PieceToMove.IsOnStartPos;
                copy.MakeMove(move);
                // MakeMove marks the piece as moved, so its start-position flag is restored to
                // keep pawn double steps and castling rights correct.
                move.PieceToMove.IsOnStartPos = isFirstMove;

                //tests if the makeShift move would put the player in check
                if (copy.IsKingInCheck(WhitesTurn) != -1)
                {
                    move.CausesCheck = true;
                }
            }
        }
        
        /// <summary>
        /// Tests if king of color (indexWhite) is in check
        /// </summary>
        /// <returns>-1 for no check, else index of the king.</returns>
        public int IsKingInCheck(bool white)
        {
            // All enemy pseudo-legal moves are generated, so each call costs a full move
            // generation.
            List<Move> enemyMoves = GetMoves(!white).ToList();

            List<Piece> king = GetPiece(6, white);
            if (king.Count == 0)
            {
                // With no king of that colour, the result is "not in check" rather than an error.
                return -1;
            }
            Piece playerKing = king[0];

            int kingIndex = GetPieceIndex(playerKing);
            
            //returns if the enemy attacks the kings array position
            if (enemyMoves.Any(move => move.ToSquare == kingIndex))
            {
                return kingIndex;
            }

            //board is not in check
            return -1;
        }
        #endregion
        #region move functions

        /// <summary>
        /// Makes an already validated move
        /// </summary>
        /// <param name="move">validated move</param>
        public void MakeMove(Move move)
        {
            move.PieceToMove.HasMoved();
            
            if (move.EnPassant)
            {
                DoEnPassant(move);
            }
            else if (move.IsCastling())
            {
                DoCastleMove(move);
            }
            else if (move.PromotionPieceValue != 0)
            {
                DoPromMove(move);
            }
            else
            {
                Piece pieceMoved = squares[move.FromSquare];
                Piece pieceRemoved = squares[move.ToSquare];

                squares[move.FromSquare] = null;
                squares[move.ToSquare] = pieceMoved;
                // Only plain captures are recorded here. En passant adds its own, and promotion
                // captures are not recorded.
                DeadPieces.AddIfNotNull(pieceRemoved);
                // Kept sorted by colourless value so that the pawns come first when drawn.
                DeadPieces.Sort((p1, p2) => p1.GetColorlessValue().CompareTo(p2.GetColorlessValue()));
            }
            
            LastMove = move;
            ChangeTurn();
        }

        private void DoEnPassant(Move move)
        {
            // The captured pawn sits one rank behind the destination, from the mover's side: +8
            // for white, -8 for black.
            int enemyOfNewSquarePos = move.PieceToMove.IsWhite ? move.ToSquare + 8 : move.ToSquare - 8;
            
            Piece pieceMoved = squares[move.FromSquare];

            //move piece from old to new pos
            squares[move.FromSquare] = null;
            squares[move.ToSquare] = pieceMoved;

            //sets the dead pawn from square to null and adds it to dead pieces list
            Piece deadEnemy = squares[enemyOfNewSquarePos];
            squares[enemyOfNewSquarePos] = null;
            DeadPieces.Add(deadEnemy);
        }

        private void DoCastleMove(Move move)
        {
            //gives the pos of the target square
            int squareModifier = move.CastleState == Move.Castle.Queen ? 2 : -2;
            //gives the pos of the rook
            int rookModifier = move.CastleState == Move.Castle.Queen ? -3 : 2;

            Piece rookPiece = squares[move.FromSquare + rookModifier];
            Piece kingPiece = squares[move.ToSquare + squareModifier];
            
            kingPiece.HasMoved();

            squares[move.ToSquare + squareModifier] = null;
            squares[move.ToSquare] = kingPiece;
                
            squares[move.FromSquare + rookModifier] = null;
            squares[move.FromSquare] = rookPiece;
        }

        private void DoPromMove(Move move)
        {
            var fromPawn = squares[move.FromSquare];
            
            //make the piece become a new piece
            squares[move.FromSquare] = null;
            squares[move.ToSquare] = Piece.CreatePiece(move.PromotionPieceValue, fromPawn.IsWhite);
            squares[move.ToSquare].HasMoved();
        }
        #endregion

        public void SetBoardToFen(Fen fen)
        {
            // Arrays and the list are taken by reference from the Fen, not copied.
            squares = fen.Squares;
            DeadPieces = fen.DeadPieces;
            WhitesTurn = fen.WhitesTurn;
            LastMove = fen.LastMove;
            Turns = fen.Turns;
            HalfTurns = fen.HalfTurns;
        }

        public static bool IndexOutOfBounds(int index)
        {
            return index < 0 || index >= NumberOfSquares;
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 1; i < squares.Length + 1; i++)
            {
                s += squares[i-1]?.ToString() + " \t |";
                if (i % 8 == 0)
                {
                    s += "\n";
                }
            }

            return s;
        }
    }
}
