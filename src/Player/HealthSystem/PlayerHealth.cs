using Chess.Backend;
using Player.CharacterController;
using UnityEngine;

namespace Player.HealthSystem
{
    /// <summary>
    /// A fighter's health. The fighter whose health runs out loses the fight, and Chess loads again.
    /// </summary>
    public class PlayerHealth : MonoBehaviour
    {
        [SerializeField] private int maxHealth = 100;
        [SerializeField] private ParticleSystem bloodEffect;

        public int Health { get; private set; }

        private FighterController fighterController;

        private void Awake()
        {
            Health = maxHealth;
            fighterController = GetComponent<FighterController>();
        }

        /// <summary>
        /// The angle, in degrees from the right, turns the blood effect
        /// </summary>
        public void TakeDamage(int damage, float angle)
        {
            // The fight is decided once; later hits while Chess loads count for nothing.
            if (Health <= 0)
            {
                return;
            }

            Health -= damage;

            bloodEffect.transform.rotation = Quaternion.Euler(angle, -90, 90);
            bloodEffect.gameObject.SetActive(true);
            bloodEffect.Play();

            if (Health <= 0)
            {
                ChessData.Instance.SetWinner(!fighterController.IsWhite);
                StartCoroutine(Utils.SceneLoader.SceneLoader.LoadScene("Chess"));
            }
        }
    }
}
