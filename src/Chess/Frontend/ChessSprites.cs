/*
 * Maps a signed piece value to a sprite. The sign picks the white or black set, and the magnitude
 * from 1 to 6 picks the piece type.
 */
using System;
using UnityEngine;

namespace Chess.Frontend
{
    [CreateAssetMenu(menuName = "ScriptableObjects/ChessSprites")]
    public class ChessSprites : ScriptableObject
    {
        [SerializeField] private Pieces white, black;

        public Sprite GetSprite(int piece)
        {
            bool white = Backend.Pieces.Piece.GetColor(piece);

            Pieces sprites = white ? this.white : this.black;

            // The value is negated for black, so -4 becomes 4, which is the rook.
            piece = white ? piece : piece * -1;
            // Any magnitude outside 1 to 6 gives null.
            return piece switch
            {
                1 => sprites.pawn,
                2 => sprites.bishop,
                3 => sprites.knight,
                4 => sprites.rook,
                5 => sprites.queen,
                6 => sprites.king,
                _ => null
            };
        }

        [Serializable]
        public class Pieces
        {
            public Sprite pawn, bishop, knight, rook, queen, king;
        }
    }
}
