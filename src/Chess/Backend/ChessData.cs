namespace Chess.Backend
{
    public class ChessData
    {
        /*Singleton Pattern*/
        private static ChessData _instance;
        public static ChessData Instance { get { return _instance ?? (_instance = new ChessData()); } }

        /*Fen of whole game*/
        public string FenCurrentMove { get; set; }
        public string FenNextMove { get; set; }

        /*If White attacks like a game of checkers*/
        public bool WhiteAttacks { get; set; }

        /*If normal chess gets won or lost in checkers*/
        public bool WonFight { get; private set; }

        /*Counter for multiple matches*/
        public int BlackWinCount { get; private set; }
        public int WhiteWinCount { get; private set; }

        /*In which pieces are saved before fight*/
        public string AttackerPiece { get; set; }
        public string DefenderPiece { get; set; }

        //In which square the attacker is going next before they fight
        public int MoveToSquareIndex { get; set; }

        //If white move is a promotion
        public bool PromotionMove { get; set; }

        private ChessData()
        {
            WonFight = true;
            PromotionMove = false;
            MoveToSquareIndex = -1;
            string startPosition = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1 900 900 0 10";
            FenCurrentMove = startPosition;
            FenNextMove = startPosition;
        }

        /*Set timer*/
        public void SetTimer(float timerValueMin)
        {
            float timerValueSec = timerValueMin * 60;
            // Minutes become seconds, e.g. 15 gives 900, and both positions are overwritten.
            Fen fen = new Fen(FenCurrentMove) { TimerBlack = timerValueSec, TimerWhite = timerValueSec };
            FenCurrentMove = fen.ToString();
            FenNextMove = fen.ToString();
        }

        /*Set bonus seconds after each move*/
        public void SetTurnBonus(float turnBonusSec)
        {
            // The cast drops any fraction, so 2.7 becomes 2.
            Fen fen = new Fen(FenCurrentMove) { TurnBonus = (int) turnBonusSec };
            FenCurrentMove = fen.ToString();
            FenNextMove = fen.ToString();
        }

        /*Set winner after the checkers game is concluded*/
        public void SetWinner(bool white)
        {
            if (white)
                WhiteWinCount++;
            else
                BlackWinCount++;

            // The fight counts as won only when the winner has the attacking side's colour, so
            // this is true exactly when WhiteAttacks equals white.
            WonFight = (WhiteAttacks && white) || (!WhiteAttacks && !white);
        }

        public static void ResetData()
        {
            // Replaces the whole instance, so win tallies, timer and bonus go back to their
            // defaults, and any reference kept to the old instance stops being shared.
            _instance = new ChessData();
        }
    }
}
