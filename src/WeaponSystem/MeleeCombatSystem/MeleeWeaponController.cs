/*
 * Runs one fighter's melee swing. An attack input is accepted only when no swing is running and
 * the dash is in Cooldown; it then plays the sword sound and starts the Animator on its Attack
 * state. DisableAnimator ends the swing by clearing inAttack, stopping the Animator and blanking
 * the sprite, and until then further attack inputs are ignored. ActivateHitbox passes damage to
 * the child Hitbox and shows it for the strike.
 */
using Player.CharacterController;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponSystem.MeleeCombatSystem
{
    public class MeleeWeaponController : MonoBehaviour
    {
        public Animator Anim { get; private set; }

        private FighterController fighterController;
        private SpriteRenderer spriteRenderer;
        private Hitbox hitbox;
        private bool inAttack = false;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            Anim = GetComponent<Animator>();
            hitbox = GetComponentInChildren<Hitbox>();
        }

        private void Start()
        {
            // The Animator stays off between swings and is enabled only by Attack.
            Anim.enabled = false;
            hitbox.gameObject.SetActive(false);
        }

        public void ChangeRuntimeAnimatorController(FighterController fighterController)
        {
            this.fighterController = fighterController;

            // Fetches the Animator if this runs before Awake has set it.
            if (Anim == null)
            {
                Anim = GetComponent<Animator>();
            }

            Anim.runtimeAnimatorController = fighterController.Stats.AnimController;
        }

        private void Attack()
        {
            Audio.AudioManager.Instance.PlayOneShot("Sword", "fighting");

            inAttack = true;
            Anim.enabled = true;
            Anim.Play("Attack");
        }

        private void ActivateHitbox(int damage)
        {
            hitbox.Damage = damage;
            hitbox.gameObject.SetActive(true);
        }

        private void DeactivateHitbox()
        {
            hitbox.gameObject.SetActive(false);
        }

        private void DisableAnimator()
        {
            inAttack = false;
            Anim.enabled = false;
            spriteRenderer.sprite = null;
        }

        public void OnAttack(InputAction.CallbackContext ctx)
        {
            // fighterController is set only by ChangeRuntimeAnimatorController, so that call must
            // come before attack input.
            if (ctx.started && !inAttack && fighterController.DashState == Player.CharacterController.FighterController.Dash.Cooldown)
            {
                Attack();
            }
        }
    }
}
