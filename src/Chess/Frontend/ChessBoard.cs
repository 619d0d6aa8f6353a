using System.Collections.Generic;
using System.Linq;
using Chess.Backend;
using Chess.Backend.Pieces;
using UnityEngine;

namespace Chess.Frontend
{
    /// <summary>
    /// Renders a Board as a grid of child SpriteRenderers, one per square per layer, plus cursors,
    /// check markers, captured pieces and promotion choices. Index i maps to file i % 8 and rank i
    /// / 8.
    /// </summary>
    public class ChessBoard : MonoBehaviour
    {
        // Should be the pivot point of a piece, for example a center, if the pivot point of a pice is the 
        // bottom left corner, the sprite would be off centered. On the left
        private const int SpritePosOffset = 1;

        [SerializeField] private ChessSprites pieceSprites;

        public Board Board { get; private set; }

        private Fen _fenString;
        /// <summary>
        /// Write-only. Assigning reloads the board state but does not redraw, so UpdatePieces must
        /// be called afterwards.
        /// </summary>
        public Fen FenString
        {
            set
            {
                _fenString = value;
                SetBoardFen(_fenString);
            }
        }

        [SerializeField] private Vector2Int chessBoardOffset;

        [SerializeField] private Sprite movePreview;
        
        [SerializeField] private Sprite cursorWhiteSprite;
        [SerializeField] private Sprite cursorBlackSprite;

        [SerializeField] private Sprite checkPreviewSprite;
        
        [SerializeField] private Sprite promBackgroundSprite;
        [SerializeField] private Sprite promBorderSprite;

        private SpriteRenderer[] pieceSpriteRenderer;
        private SpriteRenderer[] movePreviewSpriteRenderers;

        private SpriteRenderer cursorWhite;
        private SpriteRenderer cursorBlack;

        private SpriteRenderer whiteKingCheck;
        private SpriteRenderer blackKingCheck;


        private SpriteRenderer[] whiteDeadPieces;
        private SpriteRenderer[] blackDeadPieces;

        private (SpriteRenderer[], SpriteRenderer[]) promMoves;
        private SpriteRenderer promBorder;
        
        /// <summary>
        /// Board must exist before UpdatePieces runs, and the promotion arrays before
        /// InitSpriteRenderer fills them.
        /// </summary>
        private void Awake()
        {
            Board = new Board(Fen.StartBoard);
            // Four promotion choices, one per piece value 2 to 5.
            promMoves = (new SpriteRenderer[4], new SpriteRenderer[4]);
            InitSpriteRenderer();
            UpdatePieces();
        }

        #region SpritRenderer create

        private void InitSpriteRenderer()
        {
            //pieces
            pieceSpriteRenderer = CreateSpriteRenderer(64, "piece", Vector3.one, "ChessPieces");
            
            //move indicator
            movePreviewSpriteRenderers = CreateSpriteRenderer(64, "movePreview", new Vector3(.5f, .5f, .5f), "MovePreview");
            
            //creates the cursor and its renderer
            cursorWhite = new GameObject("CursorWhite").AddComponent<SpriteRenderer>();
            cursorWhite.sortingLayerName = "ChessCursor";
            cursorWhite.transform.parent = gameObject.transform;
            
            cursorBlack = new GameObject("CursorBlack").AddComponent<SpriteRenderer>();
            cursorBlack.sortingLayerName = "ChessCursor";
            cursorBlack.transform.parent = gameObject.transform;

            //creates the renderer to display dead pieces
            whiteDeadPieces = CreateDeadPiecesSpriteRenderer(true);
            blackDeadPieces = CreateDeadPiecesSpriteRenderer(false);

            //previews if either king is in check or not
            InitCheckPreviews();
            
            //sets the promotion borders and renderers
            InitPromMoves();
        }

        private void InitCheckPreviews()
        {
            whiteKingCheck = new GameObject("whiteKingCheck").AddComponent<SpriteRenderer>();
            whiteKingCheck.color = Color.red;
            whiteKingCheck.sortingLayerName = "KingCheckPreview";
            whiteKingCheck.transform.parent = gameObject.transform;
            
            
            blackKingCheck = new GameObject("blackKingCheck").AddComponent<SpriteRenderer>();
            blackKingCheck.color = Color.red;
            blackKingCheck.sortingLayerName = "KingCheckPreview";
            blackKingCheck.transform.parent = gameObject.transform;
        }

        /// <summary>
        /// Basically initializes the variables being used for a pawn promotion
        /// </summary>
        private void InitPromMoves()
        {
            // promBorder is reassigned on every pass, so only the last of the four created borders
            // is kept and shown. The others stay inactive.
            for (int i = 0; i < promMoves.Item1.Length; i++)
            {
                promBorder = new GameObject("promBorder").AddComponent<SpriteRenderer>();
                promBorder.transform.parent = gameObject.transform;
                promBorder.sortingLayerName = "PromPiece";
                promBorder.sprite = promBorderSprite;
                promBorder.gameObject.SetActive(false);
                
                
                GameObject pMove = new GameObject("promMovePreview");
                GameObject pMoveBg = new GameObject("promMoveBg");
                (SpriteRenderer[] pm, SpriteRenderer[] pmbg) = (promMoves.Item1, promMoves.Item2);
                
                pm[i] = pMove.AddComponent<SpriteRenderer>();
                pmbg[i] = pMoveBg.AddComponent<SpriteRenderer>();
                
                pmbg[i].transform.parent = gameObject.transform;
                pm[i].transform.parent = gameObject.transform;
                
                pmbg[i].sortingLayerName = "PromBackground";
                pm[i].sortingLayerName = "PromPiece";
            }
        }
        
        
        /// <summary>
        /// Lays out 15 slots per colour, enough for every captured piece except the king. White
        /// fills from rank 0 and black from rank 7, eight slots per row, and then steps one rank
        /// inward for the last seven.
        /// </summary>
        private SpriteRenderer[] CreateDeadPiecesSpriteRenderer(bool white)
        {
            const int count = 15;
            int pieceRank = white ? 0 : 7;
            int j = white ? -1 : 8;
            SpriteRenderer[] pieces = new SpriteRenderer[count];

            for (int i = 0; i < count; i++)
            {
                //since in the ranks behind the board the condition is met the order changes
                bool changeDeadOrder = pieceRank is 7 or 0;
                
                GameObject spriteRenderer = new GameObject("deadPiece");
                spriteRenderer.transform.parent = gameObject.transform;
                pieces[i] = spriteRenderer.AddComponent<SpriteRenderer>();

                Vector2 chessBoardToWorldPos = ChessBoardToWorldPos(new Vector2Int(j, pieceRank));
                
                // Hand-tuned world offsets that push the captured rows off the board to the side
                // of each player.
                float offset = changeDeadOrder ?  white ? -1.5f : 5f : white ? -1.4f : 4.5f;
                float xPos = changeDeadOrder ? chessBoardToWorldPos.x - 0.5f * j : chessBoardToWorldPos.x - 0.44f * j;
                pieces[i].transform.position = new Vector3(xPos + offset, chessBoardToWorldPos.y, -1f);
                j += white ? -1 : 1;

                // After the eighth slot (i == 7) the row is full, so the next slot moves one rank
                // inward and restarts at the edge file.
                if (!changeDeadOrder || i != 7) continue;
                pieceRank += white ? 1 : -1;
                j = white ? -1 : 8;
            }

            return pieces;
        }
        #endregion

        private void SetBoardFen(Fen fen)
        {
            // Null check, because the setter can run before Awake has created Board.
            Board?.SetBoardToFen(fen);
        }

        /// <summary>
        /// Displays the cursor around a pice
        /// </summary>
        /// <param name="index">piece to cursor around</param>
        /// <param name="white">to display for white or black</param>
        public void ShowCursor(int index, bool white)
        {
            // Each player has a separate cursor, so two inputs can point at different squares at
            // once.
            var cursor = white ? cursorWhite : cursorBlack;

            // index must be 0 to 63. The null check only guards a renderer that was never created,
            // not a bad index.
            if (pieceSpriteRenderer[index] == null)
            {
                return;
            }
            var pos = pieceSpriteRenderer[index].transform.position;
            // z of -0.5 draws the cursor in front of pieces placed at z of -1.
            cursor.transform.position = new Vector3(pos.x, pos.y, -.5f);

            if (cursor.sprite == null)
            {
                cursor.sprite = white ? cursorWhiteSprite : cursorBlackSprite;
            }
        }

        /// <summary>
        /// Displays a list of moves, also show the kings check(s)
        /// </summary>
        /// <param name="moves">moves to display</param>
        public void ShowMoves(List<Move> moves)
        {
            ClearMovePreview();
            moves.ForEach(ShowMove);
            
            // If any shown move would leave the mover's king attacked, the mover's king is marked
            // red. Value 6 is the king.
            if (moves.Any(move => move.CausesCheck))
            {
                ShowKingCheck(Board.WhitesTurn ? whiteKingCheck : blackKingCheck,
                    Board.GetPieceIndex(Board.GetPiece(6, Board.WhitesTurn)[0]));
            }
            else
            {
                ShowKingChecks();
            }
        }

        #region prom
        /// <summary>
        /// Displays the prom moves
        /// </summary>
        /// <param name="toSquareIndex">to square index</param>
        public void ShowPromMoves(int toSquareIndex)
        {
            // Only the last ranks can promote. Any other square shows nothing.
            int rank = toSquareIndex / 8;
            
            //0 is for prom for white, 7 for prom for black
            if (rank == 0)
            {
                SetPromMoves(toSquareIndex, true);
            }
            else if (rank == 7)
            {
                SetPromMoves(toSquareIndex, false);
            }
        }

        private void SetPromMoves(int toSquareIndex, bool white)
        {
            const int boardSize = 8;
            int posFile = toSquareIndex % boardSize;
            int rank = toSquareIndex / boardSize;

            // White choices stack downward on screen from rank 0 (rank + i), and black choices
            // stack upward from rank 7. The border is anchored at the topmost of the four, for
            // example rank 7 - 3 = 4 for black.
            int vertMod = white ? 1 : -1;
            
            //posFile - file of piece, rank + i - rank for the promotion moves
            //white starts from its rank moving up, black starts from ranks - 3 
            Vector3 wPos = ChessBoardToWorldPos(new Vector2Int(posFile, white ? rank : rank - 3));
            
            promBorder.transform.position = new Vector3(wPos.x - .5f, wPos.y + .5f, wPos.z);
            promBorder.gameObject.SetActive(true);
            
            for (int i = 0; i < promMoves.Item1.Length; i++)
            {
                (SpriteRenderer[] pm, SpriteRenderer[] pmbg) = (promMoves.Item1, promMoves.Item2);
                
                Vector2 pos = ChessBoardToWorldPos(new Vector2Int(posFile, rank + i * vertMod));
                
                pmbg[i].transform.position = new Vector3(pos.x, pos.y, -2f);
                pmbg[i].sprite = promBackgroundSprite;
                pmbg[i].gameObject.SetActive(true);
                
                pm[i].transform.position = new Vector3(pos.x, pos.y, -4f);
                // (i + 2) * vertMod gives values 2 to 5 for white and -2 to -5 for black, the same
                // piece-value sign rule that ChessSprites uses.
                pm[i].sprite = pieceSprites.GetSprite((i + 2) * vertMod);
                pm[i].gameObject.SetActive(true);
            }

        }


        public void UnshowPromMoves()
        {
            for (int i = 0; i < promMoves.Item1.Length; i++)
            {
                promMoves.Item1[i]?.gameObject.SetActive(false);
                promMoves.Item2[i]?.gameObject.SetActive(false);
                
                // promBorder is only assigned in InitPromMoves, so calling this before Awake would
                // throw here.
                promBorder.gameObject.SetActive(false);
            }
        }
        #endregion
        
        private void ShowMove(Move move)
        {
            // Default colour is orange. Red marks a move that would leave the king in check, and
            // purple marks a capture.
            Color moveIndicatorColor = new Color(1f, .65f, 0f, .7f);
            
            if (move.CausesCheck && move.PieceToMove.IsWhite == Board.WhitesTurn)
            {
                moveIndicatorColor = new Color(1f, 0f, 0f, .7f);
            }
            else if (Board.GetPiece(move.ToSquare) != null)
            {
                moveIndicatorColor = new Color(.5f, 0f, .7f, .7f);
            }
            
            movePreviewSpriteRenderers[move.ToSquare].sprite = movePreview;
            movePreviewSpriteRenderers[move.ToSquare].color = moveIndicatorColor;
        }
        
        /// <summary>
        /// Displays the last move
        /// </summary>
        /// <param name="move">last move</param>
        private void ShowLastMove(Move move)
        {
            // A null LastMove, for example at the start or from a FEN with no last move, draws
            // nothing.
            if (move?.PieceToMove == null)
            {
                return;
            }
            
            Color lastMoveColor = Color.yellow;
            lastMoveColor.a = .2f;
            
            // The castle ghosts are drawn at fixed offsets from FromSquare, a king sprite (6) and
            // a rook sprite (4), negative for black. These offsets assume the FromSquare
            // convention used by Board.DoCastleMove.
            int colourSign = move.PieceToMove.IsWhite ? 1 : -1;
            if (move.CastleState == Move.Castle.King)
            {
                pieceSpriteRenderer[move.FromSquare+2].sprite = pieceSprites.GetSprite(4 * colourSign);
                pieceSpriteRenderer[move.FromSquare+2].color = lastMoveColor;
                
                pieceSpriteRenderer[move.FromSquare-1].sprite = pieceSprites.GetSprite(6 * colourSign);
                pieceSpriteRenderer[move.FromSquare-1].color = lastMoveColor;
                return;
            }

            if (move.CastleState == Move.Castle.Queen)
            {
                pieceSpriteRenderer[move.FromSquare+1].sprite = pieceSprites.GetSprite(6 * colourSign);
                pieceSpriteRenderer[move.FromSquare+1].color = lastMoveColor;
                
                pieceSpriteRenderer[move.FromSquare-3].sprite = pieceSprites.GetSprite(4 * colourSign);
                pieceSpriteRenderer[move.FromSquare-3].color = lastMoveColor;
                return;
            }
            
            // A faint ghost of the moved piece is left on its origin square. UpdatePieces keeps
            // that square's sprite for this reason.
            int pieceValue = move.PieceToMove.Value;
            
            Sprite sprite = pieceSprites.GetSprite(pieceValue);
            pieceSpriteRenderer[move.FromSquare].sprite = sprite;
            pieceSpriteRenderer[move.FromSquare].color = lastMoveColor;
        }

        /// <summary>
        /// Displays the king(s) that are in check
        /// </summary>
        private void ShowKingChecks()
        {
            // IsKingInCheck returns the king's index, or -1 when that king is not in check.
            int white = Board.IsKingInCheck(true);
            int black = Board.IsKingInCheck(false);

            if (white != -1)
            {
                ShowKingCheck(whiteKingCheck, white);
            }
            else
            {
                whiteKingCheck.sprite = null;
            }
            
            if (black != -1)
            {
                ShowKingCheck(blackKingCheck, black);
            }
            else
            {
                blackKingCheck.sprite = null;
            }
        }
        
        private void ShowKingCheck(SpriteRenderer checkPreview, int index)
        { 
            Vector2 ckWorldPos = ChessBoardToWorldPos(new Vector2Int(index % 8, index / 8));
            checkPreview.sprite = checkPreviewSprite;
            checkPreview.transform.position = new Vector3(ckWorldPos.x, ckWorldPos.y, -0.5f); 
        }

        #region helper functions
        /// <summary>
        /// converts world mouse position to chess board position
        /// </summary>
        /// <param name="worldPos">mouse position in the world</param>
        /// <returns>the position on the chess board e.g. center of board is 4,4</returns>
        private Vector2Int WorldToChessBoardPos(Vector2 worldPos)
        {
            //import cause the real position is in float
            //the offset are needed since the board is not exactly in the middle
            //floored, so a point just off the left or top edge gives -1 and not 0
            return new Vector2Int(Mathf.FloorToInt((worldPos.x / SpritePosOffset) - chessBoardOffset.x)
                , Mathf.FloorToInt((-worldPos.y / SpritePosOffset) + chessBoardOffset.y));
        }
        
        /// <summary>
        /// Converts chess board position to world position
        /// </summary>
        /// <param name="chessBoardPos">position on a chess board</param>
        /// <returns>the position on the board in the world cordinate system</returns>
        public Vector2 ChessBoardToWorldPos(Vector2Int chessBoardPos)
        {
            // Rank y grows downward in world space. The 0.5 shifts place each index at the centre
            // of its cell.
            return new Vector2(chessBoardPos.x + chessBoardOffset.x + 0.5f, (-chessBoardPos.y) + chessBoardOffset.y - 0.5f);
        }

        /// <summary>
        /// Returns -1 when the point is off the 8x8 board, and otherwise rank * 8 + file.
        /// </summary>
        public int GetIndexOfMousePos(Vector3 worldMousePos)
        {
            Vector2Int fromChessBoardPos = WorldToChessBoardPos(worldMousePos);

            //tests if mouse pos is on the board
            if (fromChessBoardPos.y > 7 || fromChessBoardPos.x > 7 || fromChessBoardPos.y < 0 ||
                fromChessBoardPos.x < 0)
            {
                return -1;
            }

            int squareIndex = fromChessBoardPos.y * 8 + fromChessBoardPos.x;
            return squareIndex;
        }
        #endregion
        
        /// <summary>
        /// creates a new sprite renderer with group game object.
        /// </summary>
        /// <param name="squareCount">how many sprite renderers</param>
        /// <param name="gameObjName">name of the game object</param>
        /// <param name="scale">to manipulate the size</param>
        /// <param name="sortingLayer">to overlay sprites</param>
        /// <returns>Sprite Renderer group</returns>
        private SpriteRenderer[] CreateSpriteRenderer(int squareCount, string gameObjName, Vector3 scale, string sortingLayer)
        {
            SpriteRenderer[] sprRenderers = new SpriteRenderer[squareCount];
        
            //creates a new sprites with be child of "ChessBoard" Object
            for (int index = 0; index < sprRenderers.Length; index++)
            {
                int x = index % 8; 
                int y = index / 8;

                GameObject spriteRenderer = new GameObject(gameObjName);
                spriteRenderer.transform.parent = gameObject.transform;
                sprRenderers[index] = spriteRenderer.AddComponent<SpriteRenderer>();
                Vector2 chessBoardToWorldPos = ChessBoardToWorldPos(new Vector2Int(x, y));
                sprRenderers[index].sortingLayerName = sortingLayer;
                sprRenderers[index].transform.localScale = scale;
                sprRenderers[index].transform.position = new Vector3(chessBoardToWorldPos.x, chessBoardToWorldPos.y, -1f);
            }

            return sprRenderers;
        }

        public void ClearMovePreview()
        {
            for (int i = 0; i < 64; i++)
            {
                movePreviewSpriteRenderers[i].sprite = null;
            }
            
            // Clearing hints also refreshes the check markers so they reflect the current board.
            ShowKingChecks();
        }


        /// <summary>
        /// Updates the sprite renders according to the board.Squares int array
        /// </summary>
        public void UpdatePieces()
        {
            //iterates over each sprite rendered and adds the according sprite
            for (int i = 0; i < 64; i++)
            {
                Color x = Color.white;
                x.a = 1f;
                pieceSpriteRenderer[i].color = x;
                
                //if board.Square[int] is a piece it adds it to the sprite, else set sprite to null
                if (Board?.GetPiece(i) != null)
                {
                    int pieceValue = Board.GetPiece(i).Value;

                    Sprite sprite = pieceSprites.GetSprite(pieceValue);
                    pieceSpriteRenderer[i].sprite = sprite;
                }
                else if(i != Board?.LastMove.FromSquare)
                {
                    pieceSpriteRenderer[i].sprite = null;
                }
            }

            UpdateDeadPieces();
            ShowLastMove(Board.LastMove);
            ShowKingChecks();
        }

        /// <summary>
        /// Iterates over each dead piece and writes black and white dead pieces to their SpriteRenderers
        /// </summary>
        private void UpdateDeadPieces()
        {
            //iterats over each dead pice, if it's white or black and displayes it at the transform position of the corresponding dead pieces renderer
            int whitePawn = 0, blackPawn = 0;
            int whitePromotedPawns = 8, blackPromotedPawns = 8;

            // Emptied first, so that a new position shows none of an earlier position's captures.
            foreach (SpriteRenderer deadPieceRenderer in whiteDeadPieces.Concat(blackDeadPieces))
            {
                deadPieceRenderer.sprite = null;
            }

            foreach (Piece deadPiece in Board.DeadPieces)
            {
                if (deadPiece.IsWhite)
                {
                    if (deadPiece.GetColorlessValue() == 1)
                    {
                        whiteDeadPieces[whitePawn].sprite = pieceSprites.GetSprite(deadPiece.Value);
                        whitePawn++;
                    }

                    else
                    {
                        whiteDeadPieces[whitePromotedPawns].sprite = pieceSprites.GetSprite(deadPiece.Value);
                        whitePromotedPawns++;
                    }
                }

                else
                {
                    if (deadPiece.GetColorlessValue() == 1)
                    {
                        blackDeadPieces[blackPawn].sprite = pieceSprites.GetSprite(deadPiece.Value);
                        blackPawn++;
                    }

                    else
                    {
                        blackDeadPieces[blackPromotedPawns].sprite = pieceSprites.GetSprite(deadPiece.Value);
                        blackPromotedPawns++;
                    }
                }
            }
        }
    }
}
