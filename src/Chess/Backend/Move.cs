/*
 * Describes one chess move by its from and to squares, the piece moving and flags for castling, en
 * passant and promotion, with equality by value. The other two constructors chain to the basic one
 * for defaults and then adjust fields. Two flags stay settable after construction, and of them
 * only EnPassantPossible counts in equality and hashing.
 */
namespace Chess.Backend
{
    using Pieces;

    public class Move
    {
        public Move(int fromSquare, int toSquare, Piece piece)
        {
            EnPassantPossible = false;
            FromSquare = fromSquare;
            ToSquare = toSquare;
            PieceToMove = piece;
            CastleState = Castle.None;
        }

        /// <summary>
        /// With castling set, the squares are rewritten and the side is picked from their order:
        /// from 0 to 4 becomes 3 to 2 with Castle.Queen, and from 7 to 4 becomes 5 to 6 with
        /// Castle.King.
        /// </summary>
        public Move(int fromSquare, int toSquare, Piece piece, bool castling, bool enPassant) : this(fromSquare, toSquare, piece)
        {
            EnPassant = enPassant;
            if (castling)
            {
                if (FromSquare < ToSquare)
                {
                    FromSquare += 3;
                    ToSquare -= 2;
                    CastleState = Castle.Queen;
                    return;
                }
                FromSquare -= 2;
                ToSquare += 2;
                CastleState = Castle.King;
            }
        }

        /// <summary>
        /// Moves built by the other constructors keep PromotionPieceValue at 0.
        /// </summary>
        public Move(int fromSquare, int toSquare, Piece piece, int promotionPieceValue) : this(fromSquare, toSquare, piece)
        {
            PromotionPieceValue = promotionPieceValue;
        }
        
        public Castle CastleState { get; }
        public int FromSquare { get; }
        public int ToSquare { get; }
        public Piece PieceToMove { get; }
        public int PromotionPieceValue { get; }
        /// <summary>
        /// Settable yet used by Equals and GetHashCode, so changing it on a move held in a set or
        /// as a dictionary key changes its hash.
        /// </summary>
        public bool EnPassantPossible { get; set; }
        public bool EnPassant { get; }
        /// <summary>
        /// Left out of equality, so moves differing only here are equal.
        /// </summary>
        public bool CausesCheck { get; set; }

        public enum Castle
        {
            None,
            Queen,
            King,
        }

        public bool IsCastling()
        {
            return CastleState != Castle.None;
        }

        protected bool Equals(Move other)
        {
            return CastleState == other.CastleState && FromSquare == other.FromSquare && ToSquare == other.ToSquare && Equals(PieceToMove, other.PieceToMove) && PromotionPieceValue == other.PromotionPieceValue && EnPassantPossible == other.EnPassantPossible && EnPassant == other.EnPassant;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type comparison, so an instance of a subclass never equals a plain Move with
            // the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Move) obj);
        }

        /// <summary>
        /// Mixes exactly the fields Equals compares, so equal moves hash alike; unchecked lets the
        /// multiplications by 397 wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int)CastleState;
                hashCode = (hashCode * 397) ^ FromSquare;
                hashCode = (hashCode * 397) ^ ToSquare;
                hashCode = (hashCode * 397) ^ (PieceToMove != null ? PieceToMove.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PromotionPieceValue;
                hashCode = (hashCode * 397) ^ EnPassantPossible.GetHashCode();
                hashCode = (hashCode * 397) ^ EnPassant.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"From {FromSquare} To {ToSquare} PromValue {PromotionPieceValue}";
        }
    }
}
