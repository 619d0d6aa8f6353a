using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WeaponSystem.GunSystem;
using WeaponSystem.MeleeCombatSystem;

namespace Player.CharacterController
{
    /// <summary>
    /// One fighter of the fight scene. It hands itself to its weapons, which read its stats and HUD.
    /// </summary>
    public class FighterController : MonoBehaviour
    {
        [SerializeField] private FighterStats stats;
        [SerializeField] private bool isWhite;
        [SerializeField] private TextMeshProUGUI magazineText;
        [SerializeField] private Slider reloadSlider;

        /// <summary>
        /// The weapons work only in Cooldown; no dash movement is written.
        /// </summary>
        public enum Dash { Cooldown }

        public bool IsWhite { get { return isWhite; } }
        public FighterStats Stats { get { return stats; } }
        public Dash DashState { get; private set; } = Dash.Cooldown;
        public bool UsingGamepad { get; set; }
        public TextMeshProUGUI MagazineText { get { return magazineText; } }
        public Slider ReloadSlider { get { return reloadSlider; } }

        private void Awake()
        {
            UsingGamepad = Data.PlayerData.GetDevices(isWhite).Any(device => device is Gamepad);

            GunController gunController = GetComponentInChildren<GunController>();
            if (gunController != null)
            {
                gunController.ApplyGunStats(this);
                reloadSlider.maxValue = stats.GunStats.ReloadTime;
                reloadSlider.gameObject.SetActive(false);
                magazineText.text = stats.GunStats.MagazineSize + " / " + stats.GunStats.MagazineSize;
            }

            GetComponentInChildren<MeleeWeaponController>()?.ChangeRuntimeAnimatorController(this);
        }
    }
}
