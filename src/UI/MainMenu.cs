using Chess.Backend;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Starts a new game, or continues the game autosaved under "autosave", through the choose-side menu.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        [SerializeField] private GameObject mainMenu;
        [SerializeField] private GameObject chooseSideMenu;
        [SerializeField] private ChooseSideMenu chooseSide;

        public void NewGame()
        {
            ChessData.ResetData();
            chooseSide.IsNewGame = true;
            OpenChooseSideMenu();
        }

        public void Continue()
        {
            string savedGame = PlayerPrefs.GetString("autosave", "");
            if (savedGame == "")
            {
                return;
            }

            ChessData.ResetData();
            ChessData.Instance.FenCurrentMove = savedGame;
            ChessData.Instance.FenNextMove = savedGame;
            chooseSide.IsNewGame = false;
            OpenChooseSideMenu();
        }

        private void OpenChooseSideMenu()
        {
            mainMenu.SetActive(false);
            chooseSideMenu.SetActive(true);
        }
    }
}
