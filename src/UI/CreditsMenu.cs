/*
 * Drives a credits screen: each public handler is meant to be hooked to a UI button, most opening
 * one fixed web page through Application.OpenURL, while Back hides the credits panel, reactivates
 * the main menu and restores UI selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class CreditsMenu : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the Inspector; Back needs creditsMenu and mainMenu set, or SetActive throws.
        /// </summary>
        [SerializeField]
        private GameObject creditsMenu;
        [SerializeField]
        private GameObject mainMenu;
        /// <summary>
        /// Reselected on return so keyboard or gamepad navigation resumes on this button instead of
        /// having no selection.
        /// </summary>
        [SerializeField]
        private GameObject creditsButton;

        /// <summary>
        /// Each Credit handler takes no arguments and opens a single hard-coded page.
        /// </summary>
        public void CreditZapsplat()
        {
            Application.OpenURL("https://www.zapsplat.com");
        }
        
        public void CreditMozart()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Advent_Chamber_Orchestra");
        }
        
        public void CreditSpring()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Sample_Artist_One/Sample_Album_One/Sample_Artist_One_-_Track_01");
        }
        
        public void CreditPerdue()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Sample_Artist_Two/Sample_Album_Two/Sample_Artist_Two_-_Track_02");
        }
        
        public void CreditEpic()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Sample_Artist_Three/Sample_Album_Three/Sample_Artist_Three_-_Track_03");
        }
        
        public void CreditStarkey()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Sample_Artist_Four/Sample_Album_Four/Sample_Artist_Four_-_Track_04");
        }
        
        public void CreditTempeest()
        {
            Application.OpenURL("https://freemusicarchive.org/music/Sample_Artist_Five/Sample_Album_Five/Sample_Artist_Five_-_Track_05");
        }

        public void CreditGoodWare()
        {
            Application.OpenURL("https://www.flaticon.com/authors/good-ware");
        }

        public void Back()
        {
            creditsMenu.SetActive(false);
            mainMenu.SetActive(true);
            // Runs after the main menu is activated, so the selected button sits in an active
            // hierarchy.
            EventSystem.current.SetSelectedGameObject(creditsButton);
        }
    }
}
