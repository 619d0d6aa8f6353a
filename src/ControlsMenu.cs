/*
 * Hides the controls panel, shows the main menu and moves UI selection back to the controls
 * button, so keyboard or gamepad navigation resumes from there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ControlsMenu : MonoBehaviour
{
    [SerializeField] private GameObject controlsMenu;
    [SerializeField] private GameObject mainMenu;
    [SerializeField] private GameObject controlsButton;

    public void Back()
    {
        controlsMenu.SetActive(false);
        mainMenu.SetActive(true);
        EventSystem.current.SetSelectedGameObject(controlsButton);
    }
}
