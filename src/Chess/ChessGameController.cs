/*
 * Runs the chess side of the game: it rebuilds the board, clocks and HUD from a FEN kept in
 * ChessData, turns player clicks into moves through a small input state machine, and hands every
 * capture off to a randomly chosen fight scene. Start instantiates the board, then InitFen picks
 * which stored position to load and starts the clocks, so every later method can rely on board and
 * timers existing. A click flows OnClick → SelectPiece / GetMoveOnIndex → MakeMove, which stores
 * FEN snapshots from before and after the move, then either finishes the turn on the board or
 * calls SwitchScene. Update watches both timers, and SetWinner ends the game by stopping clocks,
 * clearing the autosave and resetting ChessData. The shared state is inputState, availableMoves
 * and the two timers, which are indexed by the side to move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using TMPro;

using Chess.Backend;
using Chess.Backend.Pieces;
using Chess.Frontend;

using Data;

namespace Chess
{
   public class ChessGameController : MonoBehaviour
   {
      [SerializeField] private GameObject chessBoardGameObject;
      [SerializeField] private TextMeshProUGUI mainClockText; // Main clock displaying the total passed time
      [SerializeField] private TextMeshProUGUI whiteTimerText; // White clock displaying the time left of white
      [SerializeField] private TextMeshProUGUI blackTimerText; // Black clock displaying the time left of black
      [SerializeField] private TextMeshProUGUI winnerText;
      [SerializeField] private TextMeshProUGUI whiteWinCountText;
      [SerializeField] private TextMeshProUGUI blackWinCountText;
      [SerializeField] private TextMeshProUGUI whiteDeadPiecesValue; // Displaying the points of the dead chess pieces in a round
      [SerializeField] private TextMeshProUGUI blackDeadPiecesValue; // Displaying the points of the dead chess pieces in a round
      [SerializeField] private GameObject whiteTurnPanel;
      [SerializeField] private GameObject blackTurnPanel;
      [SerializeField] private PlayableDirector sceneTransition;
      [SerializeField] private GameObject winScreen;
      [SerializeField] private GameObject pauseScreen;
      [SerializeField] private GameObject resumeButton; // Button used for setting the focus after pausing/resuming
      [SerializeField] private GameObject backToMainMenuButton;
      [SerializeField] private ParticleSystem placeEffectPrefab; // Particle effect when a chess piece has been placed
      [SerializeField] private ParticleSystem promEffectPrefab; // Particle effect when promoting a pawn

      /// <summary>
      /// Created once in Start from the prefabs and then moved and replayed for each placement or
      /// promotion.
      /// </summary>
      private ParticleSystem placeEffect;
      private ParticleSystem promEffect;

      /// <summary>
      /// Stays null until SetWinner creates it to bind the gamepad Submit control to leaving the
      /// game.
      /// </summary>
      private InputAction inputAction;

      private bool gamePaused;

      private Chess.Frontend.ChessBoard chessBoard;
      private Board board;
      /// <summary>
      /// Moves of the selected piece, or null when none is selected; during promotion choice it is
      /// narrowed to the promotion variants for one target square.
      /// </summary>
      private List<Move> availableMoves;

      /// <summary>
      /// Indexed with Convert.ToInt32(board.WhitesTurn), which gives 1 for white and 0 for black
      /// and so matches the White and Black constants.
      /// </summary>
      private Clock[] timers;
      private Clock mainClock;

      private const int White = 1;
      private const int Black = 0;

      public bool GameFinished { get; private set; }

      Coroutine coroutineRumblePlacePiece;
      /// <summary>
      /// Starts as PieceSelection because that is the enum's first value, so the first click
      /// selects a piece.
      /// </summary>
      InputState inputState; // 0 is for selecting a piece, 1 is for selecting a move, 2 is for selecting a promotion move, 3 is for no input

      private void Start()
      {
         // The cursor stays visible only when the current mouse is among the devices assigned to
         // either player.
         if (!PlayerData.DevicesBlack.Union(PlayerData.DevicesWhite).Contains(Mouse.current))
         {
            Cursor.visible = false;
         }

         Audio.AudioManager.Instance.StartChessMusic();

         pauseScreen.SetActive(false);
         winScreen.SetActive(false);

         placeEffect = Instantiate(placeEffectPrefab);
         placeEffect.gameObject.SetActive(false);
         promEffect = Instantiate(promEffectPrefab);
         promEffect.gameObject.SetActive(false);

         // The board must exist before InitFen, which assigns its FenString and then reads
         // chessBoard.Board.
         GameObject boardGameObject = Instantiate(chessBoardGameObject, Vector3.zero, Quaternion.identity);
         chessBoard = boardGameObject.GetComponent<Chess.Frontend.ChessBoard>();

         whiteWinCountText.text = ChessData.Instance.WhiteWinCount.ToString();
         blackWinCountText.text = ChessData.Instance.BlackWinCount.ToString();

         // InitFen sets the board field, which SetDeadPieceValues, UpdatePieces and the turn
         // panels below all read.
         InitFen();
         SetDeadPieceValues();

         chessBoard.UpdatePieces();

         if (board.WhitesTurn)
         {
            whiteTurnPanel.SetActive(true);
            blackTurnPanel.SetActive(false);
         }
         else
         {
            whiteTurnPanel.SetActive(false);
            blackTurnPanel.SetActive(true);
         }
      }

      private void InitFen()
      {
         Fen fen;
         // When WonFight is set, the position after the capturing move is loaded. Otherwise the
         // position from before that move is loaded with the side to move flipped, so the turn
         // passes but the capture never happens.
         if (ChessData.Instance.WonFight)
         {
            fen = new Fen(ChessData.Instance.FenNextMove);
         }
         else
         {
            fen = new Fen(ChessData.Instance.FenCurrentMove);
            fen.WhitesTurn = !fen.WhitesTurn;
         }

         // The loaded position is saved at once, so a reload resumes from here rather than from
         // the fight.
         PlayerPrefs.SetString("autosave", fen.ToString());
         chessBoard.FenString = fen;
         board = chessBoard.Board;

         SetUpClocks(fen);

         // A FEN that carries a winner ends the game straight away; "w" means white wins and any
         // other non-empty value means black wins.
         if (fen.Winner != string.Empty)
         {
            SetWinner(fen.Winner.Equals("w"));
         }
      }

      private void SetDeadPieceValues()
      {
         whiteDeadPiecesValue.text = "";
         blackDeadPiecesValue.text = "";

         int whiteDeadPieceValue = board.GetDeadPiecesValue(true);
         int blackDeadPieceValue = board.GetDeadPiecesValue(false);

         // Only the difference is shown, on one side. For example, 5 and 2 give "+3" on white's
         // label, while 1 and 4 give -3, which is written as "+3" on black's label by dropping the
         // minus sign with [1..]. A difference of zero leaves both labels empty.
         int differenceDeadPieceValue = whiteDeadPieceValue - blackDeadPieceValue;

         if (differenceDeadPieceValue > 0) whiteDeadPiecesValue.text = "+" + differenceDeadPieceValue.ToString();
         else if (differenceDeadPieceValue < 0) blackDeadPiecesValue.text = "+" + differenceDeadPieceValue.ToString()[1..];
     }

      /// <summary>
      /// The main clock runs from the start. Both turn timers are loaded with the same turn bonus,
      /// but only the timer of the side to move is resumed.
      /// </summary>
      private void SetUpClocks(Fen fen)
      {
         mainClock = CreateClock("MainClock");
         mainClock.StartClock(mainClockText, fen.TimeMain);
         mainClock.ResumeClock();

         timers = new Clock[2];

         timers[White] = CreateClock("WhiteTimer");
         timers[White].StartTimer(whiteTimerText, fen.TimerWhite, fen.TurnBonus);

         timers[Black] = CreateClock("BlackTimer");
         timers[Black].StartTimer(blackTimerText, fen.TimerBlack, fen.TurnBonus);

         timers[Convert.ToInt32(board.WhitesTurn)].ResumeClock();
      }

      /// <summary>
      /// Each clock is a component on its own new GameObject.
      /// </summary>
      private Clock CreateClock(string gameObjName)
      {
         GameObject clockObj = new GameObject(gameObjName);
         return clockObj.AddComponent<Clock>();
      }

      private void Update()
      {
         // White's timer is checked first, so if both run out in the same frame, black wins. The
         // GameFinished checks keep SetWinner from running again on later frames.
         if (!GameFinished && timers[White].TimerFinished)
         {
            SetWinner(false);
         }
         else if (!GameFinished && timers[Black].TimerFinished)
         {
            SetWinner(true);
         }
      }

      private void SetWinner(bool whiteWins)
      {
         GameFinished = true;
         mainClock.PauseClock();

         // The autosave is cleared so that a finished game cannot be resumed.
         PlayerPrefs.SetString("autosave", "");
         foreach (Clock timer in timers) timer.PauseClock();
         ChessData.ResetData();

         winnerText.text = whiteWins ? "White Won" : "Black Won";
         winScreen.SetActive(true);

         // Focus is set on the menu button so controller navigation works on the win screen.
         EventSystem.current.SetSelectedGameObject(backToMainMenuButton);

         inputAction = new InputAction();
         inputAction.AddBinding("<Gamepad>/{Submit}");
         inputAction.started += BackToMainMenuInputAction;
         inputAction.Enable();
      }

      private void BackToMainMenuInputAction(InputAction.CallbackContext ctx)
      {
         // The handler removes itself before loading the scene, so further Submit presses during
         // the load do nothing.
         inputAction.started -= BackToMainMenuInputAction;
         BackToMainMenu();
      }

      public void OnClick(Vector3 clickPos, bool isWhiteClicking)
      {
         // Clicks are ignored while input is blocked, after the game ends, or when they come from
         // the side not on turn.
         if (inputState == InputState.NoInput || GameFinished || isWhiteClicking != board.WhitesTurn)
         {
            return;
         }

         chessBoard.ClearMovePreview();

         int clickedIndex = chessBoard.GetIndexOfMousePos(clickPos); // Gets the index on the board of the piece the player clicked on
         Piece clickedPiece = board.GetPiece(clickedIndex);
         // This is null when nothing is selected or when the clicked square is not a target of any
         // available move.
         Move moveOnClickPos = GetMoveOnIndex(clickedIndex, availableMoves);

         // If the player pressed on a spot where the cursor could be or on another piece, reset the availableMoves and select the new piece
         if (inputState == InputState.MoveSelection || inputState == InputState.PromMoveSelection)
         {
            // A click that misses every shown move cancels the current choice and is then treated
            // as a fresh selection, which can pick another piece or clear the selection.
            if (moveOnClickPos == null)
            {
               DeSelectPiece(isWhiteClicking);
               SelectPiece(clickedPiece);
               return;
            }
         }

         if (inputState == InputState.MoveSelection)
         {
            if (moveOnClickPos.PromotionPieceValue != 0)
            {
               // Keeping only the moves to this square lets GetMoveOnIndex, in PromMoveSelection,
               // take movesList[0].ToSquare as the promotion square.
               availableMoves = availableMoves.FindAll((Move move) => move.ToSquare == moveOnClickPos.ToSquare);

               chessBoard.ShowPromMoves(moveOnClickPos.ToSquare);
               inputState = InputState.PromMoveSelection;
            }
            else
            {
               MakeMove(moveOnClickPos);
            }

            return;
         }

         if (inputState == InputState.PieceSelection)
         {
            SelectPiece(clickedPiece);
            return;
         }

         // Here moveOnClickPos is not null, because a missed click already returned above.
         if (inputState == InputState.PromMoveSelection)
         {
            MakeMove(moveOnClickPos);
            chessBoard.UnshowPromMoves();

            // MakeMove sets NoInput when the promotion captures and starts a fight, and in that
            // case no effect is played.
            if (inputState != InputState.NoInput)
            {
               // A square index becomes board coordinates as (index % 8, index / 8); for example,
               // 13 becomes (5, 1).
               PlayParticleEffect(chessBoard.ChessBoardToWorldPos(new Vector2Int(moveOnClickPos.ToSquare % 8, moveOnClickPos.ToSquare / 8)), promEffect);
            }
         }
      }

      /// <summary>
      /// This only cancels a pending move or promotion choice and does nothing in PieceSelection or
      /// NoInput. availableMoves is kept, so a following SelectPiece can tell when the same piece
      /// is picked again.
      /// </summary>
      public void DeSelectPiece(bool isWhite)
      {
         if (GameFinished || isWhite != board.WhitesTurn)
         {
            return;
         }

         if (inputState == InputState.MoveSelection || inputState == InputState.PromMoveSelection)
         {
            if (inputState == InputState.PromMoveSelection)
            {
               chessBoard.UnshowPromMoves();
            }

            chessBoard.ClearMovePreview();
            inputState = InputState.PieceSelection;
         }
      }

      private void MakeMove(Move move)
      {
         // Setting this first gives normal moves a return to piece selection; SwitchScene
         // overrides it with NoInput when the move captures.
         inputState = InputState.PieceSelection;

         Piece defenderPiece = board.GetPiece(move.ToSquare);
         if (move.EnPassant)
         {
            // An en passant capture takes the pawn one row behind the target square. For example,
            // a white pawn moving to 20 removes the piece on 28, and a black pawn moving to 44
            // removes the piece on 36.
            defenderPiece = board.GetPiece(move.PieceToMove.IsWhite ? move.ToSquare + 8 : move.ToSquare - 8);
         }

         // The mover's timer gets its bonus and stops before board.MakeMove flips the turn, while
         // WhitesTurn still names the mover.
         timers[Convert.ToInt32(board.WhitesTurn)].AddTurnBonus();
         timers[Convert.ToInt32(board.WhitesTurn)].PauseClock();

         // Snapshots from before and after the move are both kept, so InitFen can resume from
         // either one depending on the fight result.
         ChessData.Instance.FenCurrentMove = GetFenOfGame();

         board.MakeMove(move);

         ChessData.Instance.FenNextMove = GetFenOfGame();

         // A capture leaves through the fight scene. Everything below is skipped, so the clocks
         // stay paused and the autosave still holds the position InitFen stored.
         if (defenderPiece != null)
         {
            SwitchScene(move, defenderPiece);
            return;
         }

         PlayerPrefs.SetString("autosave", ChessData.Instance.FenNextMove);

         PlayParticleEffect(chessBoard.ChessBoardToWorldPos(new Vector2Int(move.ToSquare % 8, move.ToSquare / 8)), placeEffect);
         chessBoard.UpdatePieces();

         // The turn has already flipped, so this takes the first device from GetDevices with the
         // flag opposite to the new turn, which is the flag for the side that just moved.
         InputDevice inputDevice = board.WhitesTurn ? PlayerData.GetDevices(false)[0] : PlayerData.GetDevices(true)[0];
         if (inputDevice is Gamepad)
         {
            // A running rumble is stopped first so that quick placements do not overlap.
            if (coroutineRumblePlacePiece is not null) StopCoroutine(coroutineRumblePlacePiece);
            coroutineRumblePlacePiece = StartCoroutine(Managers.RumbleManager.Instance.Rumble((Gamepad)inputDevice, 0.2f, 0.2f, 0.2f));
         }

         // This resumes the timer of the side whose turn it is now.
         timers[Convert.ToInt32(board.WhitesTurn)].ResumeClock();
         SetDeadPieceValues();

         if (board.WhitesTurn)
         {
            whiteTurnPanel.SetActive(true);
            blackTurnPanel.SetActive(false);
         }
         else
         {
            whiteTurnPanel.SetActive(false);
            blackTurnPanel.SetActive(true);
         }

         Audio.AudioManager.Instance.PlayOneShot("Placement", "chess");
      }

      private void SwitchScene(Move move, Piece defenderPiece)
      {
         inputState = InputState.NoInput;

         // board.WhitesTurn was flipped by the move, so its negation is the side that captured.
         ChessData.Instance.WhiteAttacks = !board.WhitesTurn;
         ChessData.Instance.MoveToSquareIndex = move.ToSquare;
         ChessData.Instance.PromotionMove = move.PromotionPieceValue != 0;
         ChessData.Instance.AttackerPiece = Piece.GetPieceName(move.PieceToMove.GetColorlessValue());
         ChessData.Instance.DefenderPiece = Piece.GetPieceName(defenderPiece.GetColorlessValue());

         Audio.AudioManager.Instance.SetTimestampChessMusic();

         Audio.AudioManager.Instance.StartCoroutine(Audio.AudioManager.Instance.MusicFadeOut(0.3f));
         // Range with integers excludes the upper bound, so this picks Fighting_1, Fighting_2 or
         // Fighting_3.
         int randomScene = UnityEngine.Random.Range(1, 4);
         sceneTransition.Play();
         StartCoroutine(Utils.SceneLoader.SceneLoader.LoadScene("Fighting_" + randomScene, sceneTransition));
      }

      private string GetFenOfGame()
      {
         // Only white's turn bonus is passed, since SetUpClocks gives both timers the same bonus
         // from the FEN.
         return new FenBuilder(board, timers[White].TimeRemaining, timers[Black].TimeRemaining, mainClock.PassedTime, timers[White].TurnBonus).FenString;
      }

      private void PlayParticleEffect(Vector2 pos, ParticleSystem effect)
      {
         effect.gameObject.SetActive(true);
         effect.transform.position = new Vector3(pos.x, pos.y, -0.8f);
         effect.Play();
      }

      /// <summary>
      /// Returns false and leaves the cursor untouched when the position is off the board (index
      /// -1).
      /// </summary>
      public bool ShowCursor(Vector3 pos, bool white)
      {
         int clickedIndex = chessBoard.GetIndexOfMousePos(pos);
         if (clickedIndex == -1)
         {
            return false;
         }

         chessBoard.ShowCursor(clickedIndex, white);
         return true;
      }

      private void SelectPiece(Piece piece)
      {
         // An empty square or an opponent's piece clears the selection and leaves inputState
         // unchanged.
         if (piece == null || piece.IsWhite != board.WhitesTurn)
         {
            availableMoves = null;
            return;
         }

         // A copy of the previous moves is kept so that picking the same piece again, which gives
         // an identical list, toggles the selection off.
         List<Move> oldAvailableMoves = availableMoves?.ToList();
         availableMoves = board.GenerateMoves(piece);

         if (availableMoves is null)
         {
            return;
         }
         if (oldAvailableMoves is not null && oldAvailableMoves.SequenceEqual(availableMoves))
         {
            availableMoves = null;
            return; // Clicked on the same piece
         }

         chessBoard.ShowMoves(availableMoves);
         inputState = InputState.MoveSelection;

         Audio.AudioManager.Instance.PlayOneShot("Select", "chess");
      }

      private Move GetMoveOnIndex(int toSquareIndex, IEnumerable<Move> moves)
      {
         if (moves == null)
         {
            return null;
         }

         List<Move> movesList = moves.ToList();
         // Promotion choices are laid out in one column starting at the promotion square. For
         // example, with promotion square 60 (row 7, so direction is -1), a click on 60 gives dif
         // 0 and value 2, and clicks on 52, 44 and 36 give 3, 4 and 5. A click in any other column
         // returns null.
         if (inputState == InputState.PromMoveSelection)
         {
            int fromSquareIndex = movesList[0].ToSquare;
            int direction = (fromSquareIndex / 8 == 0) ? 1 : -1;
            int xValue = fromSquareIndex % 8;

            if (toSquareIndex % 8 != xValue)
            {
               return null;
            }

            int dif = (toSquareIndex - fromSquareIndex) * direction;
            int pieceValue = (dif / 8) + 2;

            return movesList.FirstOrDefault(move => move.PromotionPieceValue == pieceValue);
         }

         return movesList.FirstOrDefault(move => move.ToSquare == toSquareIndex);
      }

      public void ChangePauseState()
      {
         // NoInput without a pause means the fight scene is loading; resuming would reopen the board.
         if (GameFinished || (inputState == InputState.NoInput && !gamePaused))
         {
            return;
         }

         if (gamePaused)
         {
            ResumeToGame();
         }
         else
         {
            PauseGame();
         }
      }

      public void PauseGame()
      {
         // NoInput makes OnClick ignore clicks while the pause screen is shown, and all three
         // clocks stop.
         inputState = InputState.NoInput;
         gamePaused = true;

         timers[White].PauseClock();
         timers[Black].PauseClock();
         mainClock.PauseClock();

         pauseScreen.SetActive(true);

         EventSystem.current.SetSelectedGameObject(resumeButton);
      }

      public void ResumeToGame()
      {
         pauseScreen.SetActive(false);
         // Resuming always returns to piece selection, so any selection made before pausing is
         // dropped, and its shown moves and promotion choices with it.
         inputState = InputState.PieceSelection;
         chessBoard.ClearMovePreview();
         chessBoard.UnshowPromMoves();

         // Only the side on turn had a running timer before the pause.
         timers[Convert.ToInt32(board.WhitesTurn)].ResumeClock();
         mainClock.ResumeClock();

         gamePaused = false;
      }

      public void BackToMainMenu()
      {
         // An unfinished game is saved with its current clocks so it can be resumed. A finished
         // game already cleared the autosave in SetWinner, and its Submit handler is detached
         // here; removing a handler that is already gone does nothing.
         if (!GameFinished)
         {
            PlayerPrefs.SetString("autosave", GetFenOfGame());
         }
         else
         {
            inputAction.started -= BackToMainMenuInputAction;
         }

         Audio.AudioManager.Instance.StartCoroutine(Audio.AudioManager.Instance.MusicFadeOut(0.3f));
         StartCoroutine(Utils.SceneLoader.SceneLoader.LoadScene("MainMenu"));
      }

      /// <summary>
      /// PieceSelection is the default value, and NoInput blocks both clicks and the pause toggle.
      /// </summary>
      enum InputState { PieceSelection, MoveSelection, PromMoveSelection, NoInput };
   }
}
