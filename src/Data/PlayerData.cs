using UnityEngine.InputSystem;

namespace Data
{
    /// <summary>
    /// The input devices each colour plays with, set by the choose-side menu and kept across scenes.
    /// </summary>
    public static class PlayerData
    {
        public static InputDevice[] DevicesWhite { get; set; } = new InputDevice[0];
        public static InputDevice[] DevicesBlack { get; set; } = new InputDevice[0];

        public static InputDevice[] GetDevices(bool white)
        {
            return white ? DevicesWhite : DevicesBlack;
        }
    }
}
