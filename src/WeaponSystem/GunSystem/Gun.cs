/*
 * Editor-created asset holding one weapon's tuning, exposed through read-only properties so
 * runtime code can read but not change it. The Range attributes only constrain values in the
 * Inspector.
 */
using UnityEngine;

namespace WeaponSystem.GunSystem
{
    [CreateAssetMenu(fileName = "New gun", menuName = "ScriptableObjects/Gun")]
    public class Gun : ScriptableObject
    {
        public Sprite GunSprite { get { return _gunSprite; } }
        public float ShootCooldown { get { return _shootCooldown; } }
        public int Recoil { get { return _recoil; } }
        public int BulletsPerShot { get { return _bulletsPerShot; } }
        public float BulletSpread {  get { return _bulletSpread; } }
        public float BulletSpeed { get { return _bulletSpeed; } }
        public float BulletLifetime { get { return _bulletLifetime; } }
        public int BulletDamage { get { return _bulletDamage; } }
        public int MagazineSize { get { return _magazineSize; } }
        public float ReloadTime { get { return _reloadTime; } }
        public Vector3 ShootPositionOffset { get { return _shootPositionOffset; } }
        public string ShootSoundName {  get { return _shootSoundName; } }

        [SerializeField] private Sprite _gunSprite;
        /// <summary>
        /// Seconds between shots in simulation time, since GunController reduces its timer by
        /// deltaTime times SimulationSpeed.
        /// </summary>
        [SerializeField, Range(0.1f, 2f)] private float _shootCooldown = 0.5f;
        [SerializeField, Range(0, 10)] private int _recoil = 1;
        /// <summary>
        /// Values above 1 fire several rounds per trigger, each drawn from the magazine.
        /// </summary>
        [SerializeField, Range(1, 15)] private int _bulletsPerShot = 1;
        /// <summary>
        /// Degrees; each bullet's angle gets an offset drawn between minus and plus this value.
        /// </summary>
        [SerializeField, Range(0, 35)] private float _bulletSpread;
        [SerializeField, Range(35, 75)] private float _bulletSpeed = 25f;
        [SerializeField, Range(0.1f, 3f)] private float _bulletLifetime = 1f;
        [SerializeField, Range(1, 100)] private int _bulletDamage = 20;
        /// <summary>
        /// Also sets the pool size: GunController creates one bullet per round.
        /// </summary>
        [SerializeField, Range(1, 50)] private int _magazineSize = 10;
        [SerializeField, Range(0, 3f)] private float _reloadTime = 1f;
        /// <summary>
        /// World-space offset from the gun to the muzzle, applied once in ApplyGunStats.
        /// </summary>
        [SerializeField] private Vector3 _shootPositionOffset = Vector3.zero;
        [SerializeField] private string _shootSoundName;
    }
}
