/*
 * Melee hitbox that damages any Player collider it overlaps while active, except the one whose
 * transform is its great-grandparent. Uses the Damage set by its controller and its unsigned
 * facing angle.
 */
using Player.HealthSystem;
using UnityEngine;

namespace WeaponSystem.MeleeCombatSystem
{
    public class Hitbox : MonoBehaviour
    {
        public int Damage { get; set; }

        private Transform player;

        private void Start()
        {
            player = transform.parent.parent.parent;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player") && !collision.transform.Equals(player))
            {
                collision.GetComponent<PlayerHealth>().TakeDamage(Damage, Vector2.Angle(transform.right, Vector2.right));
            }
        }
    }
}
