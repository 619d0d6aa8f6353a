/*
 * Fires a fighter's gun from a fixed pool of Bullet objects, one per magazine round, reused in
 * turn. ApplyGunStats must run before Start, because Start builds the pool from the stored Gun
 * asset and FighterController. While fire is held, Update shoots once the cooldown has run out, no
 * reload is running and the fighter's dash is in its Cooldown state. Each shot spends rounds,
 * updates the magazine text and starts a reload when the magazine is empty. Recoil briefly moves
 * the gun toward its grandparent and back, and LateUpdate redraws a 20-unit aim line from the
 * muzzle.
 */
using Player.CharacterController;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponSystem.GunSystem
{
    public class GunController : MonoBehaviour
    {
        private FighterController fighterController;

        [Header("Shooting Stuff")]
        [SerializeField] private Transform shootPosition;
        private Gun gun;
        /// <summary>
        /// Bullet pool sized to the magazine; bulletCounter indexes the next one to fire.
        /// </summary>
        private List<Bullet> allBullets = new List<Bullet>();
        [SerializeField] private Bullet bullet;
        private float shootTimer;
        /// <summary>
        /// Wraps to 0 at MagazineSize, so the bullet that has waited longest is reused next.
        /// </summary>
        private int bulletCounter;
        /// <summary>
        /// Rounds left; at 0 firing stops until Reload refills it.
        /// </summary>
        private int bulletAmount;
        private bool isPressed;
        private bool isReloading;

        [Header("Particle Effect")]
        [SerializeField] private ParticleSystem particleShoot;
        [SerializeField] private ParticleSystem particleHitGround;

        private LineRenderer lineRenderer;
        private Vector3[] linePositions = new Vector3[2];
        /// <summary>
        /// One instance reused for every reload sound; real-time, so it ignores timeScale and
        /// SimulationSpeed.
        /// </summary>
        private WaitForSecondsRealtime waitTimeReloadSound = new WaitForSecondsRealtime(0.3f);

        private void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();
        }

        private void Start()
        {
            particleHitGround.gameObject.SetActive(false);
            // Detached from the gun so moving or rotating the gun does not carry the placed ground
            // effect along.
            particleHitGround.transform.parent = null;
            InstantiateAllBullets();
            lineRenderer.material = GetComponent<SpriteRenderer>().material;
        }

        private void Update()
        {
            // The timer keeps falling below zero while idle, so the first shot after a pause fires
            // at once.
            shootTimer -= Time.deltaTime * fighterController.Stats.SimulationSpeed;

            // Shooting is allowed only while the dash is exactly in its Cooldown state.
            if (isPressed && shootTimer <= 0 && !isReloading && fighterController.DashState == FighterController.Dash.Cooldown)
            {
                Shoot();
                // E.g. a cooldown of 0.5 at SimulationSpeed 1 allows at most two shots per second.
                shootTimer = gun.ShootCooldown;
            }
        }

        private void LateUpdate()
        {
            DrawBulletPrediction();
        }

        /// <summary>
        /// Sets the Sprite to the "gunSprite"
        /// </summary>
        public void ApplyGunStats(FighterController fighterController)
        {
            this.fighterController = fighterController;
            gun = fighterController.Stats.GunStats;
            GetComponent<SpriteRenderer>().sprite = gun.GunSprite;
            // The offset is added once, at the gun's current world position.
            shootPosition.position = transform.position + gun.ShootPositionOffset;
            bulletAmount = gun.MagazineSize;
        }

        private void InstantiateAllBullets()
        {
            for (int i = 0; i < gun.MagazineSize; i++)
            {
                var bullet = Instantiate(this.bullet, shootPosition.position, Quaternion.identity);
                bullet.SetBulletStats(gun.BulletDamage, gun.BulletSpeed, gun.BulletLifetime,
                    transform.parent.parent, particleHitGround, fighterController);
                allBullets.Add(bullet);
            }
        }

        private void Shoot()
        {
            Audio.AudioManager.Instance.PlayOneShot(gun.ShootSoundName, "fighting");

            // Cancels a running recoil so the new one starts from the parent position set on the
            // next line.
            StopAllCoroutines();
            transform.position = transform.parent.position;

            if (gun.BulletsPerShot > 1)
            {
                // Ends early when the magazine runs empty, so no shot takes more than the rounds left.
                for (int i = 0; i < gun.BulletsPerShot && bulletAmount > 0; i++)
                {
                    ShootNextBullet();
                    bulletCounter++;
                    // E.g. with a magazine of 10, index 9 is followed by 0.
                    bulletCounter = bulletCounter == gun.MagazineSize ? 0 : bulletCounter;
                }
            }
            else
            {
                ShootNextBullet();
                bulletCounter++;
                bulletCounter = bulletCounter == gun.MagazineSize ? 0 : bulletCounter;
            }

            particleShoot.gameObject.SetActive(true);
            particleShoot.Play();

            StartCoroutine(ApplyRecoil());
        }

        private void ShootNextBullet()
        {
            allBullets[bulletCounter].transform.position = shootPosition.position;
            // Keeps the parent's y and z angles and adds random spread to z, e.g. z 30 with spread
            // 5 gives 25 to 35 degrees.
            allBullets[bulletCounter].transform.rotation = Quaternion.Euler(new Vector3(0,
                transform.parent.eulerAngles.y, transform.parent.eulerAngles.z + Random.Range(
                    -gun.BulletSpread, gun.BulletSpread)));
            // Clears the trail so it does not streak from where the bullet last stopped.
            allBullets[bulletCounter].TrailRenderer.Clear();
            // Activated after placement, since ActivateBullet reads the position and rotation for
            // its ray origin and ground effect.
            allBullets[bulletCounter].ActivateBullet();
            bulletAmount--;
            fighterController.MagazineText.text = bulletAmount + " / " + gun.MagazineSize;

            // Reload starts as soon as the last round leaves; in a multi-round shot, the loop
            // condition then stops further rounds.
            if (bulletAmount == 0)
            {
                isReloading = true;
                StartCoroutine(PlayReloadSound());
                StartCoroutine(Reload());
            }
        }

        private IEnumerator PlayReloadSound()
        {
            yield return waitTimeReloadSound;

            Audio.AudioManager.Instance.PlayOneShot("Reload", "fighting");
        }

        /// <summary>
        /// Reload duration is the slider's maxValue in simulation seconds, e.g. maxValue 1 at
        /// SimulationSpeed 2 fills in about half a second.
        /// </summary>
        private IEnumerator Reload()
        {
            fighterController.ReloadSlider.value = 0;
            fighterController.ReloadSlider.gameObject.SetActive(true);

            while (fighterController.ReloadSlider.value < fighterController.ReloadSlider.maxValue)
            {
                fighterController.ReloadSlider.value += Time.deltaTime * fighterController.Stats.SimulationSpeed;

                yield return null;
            }

            fighterController.ReloadSlider.gameObject.SetActive(false);
            fighterController.MagazineText.text = gun.MagazineSize + " / " + gun.MagazineSize;
            // Rounds and firing are restored only after the slider is full.
            bulletAmount = gun.MagazineSize;
            isReloading = false;
        }

        private IEnumerator ApplyRecoil()
        {
            // Two 0.05 s phases move the gun at Recoil units per second: first toward the
            // grandparent, then back toward the parent. E.g. Recoil 1 moves the gun at most 0.05
            // units each way.
            float duration = 0.05f;

            while (duration > 0f)
            {
                transform.position = Vector2.MoveTowards(transform.position,
                    transform.parent.parent.position, gun.Recoil * Time.deltaTime * fighterController.Stats.SimulationSpeed);

                duration -= Time.deltaTime * fighterController.Stats.SimulationSpeed;

                yield return null;
            }

            duration = 0.05f;

            while (duration > 0f)
            {
                transform.position = Vector2.MoveTowards(transform.position,
                    transform.parent.position, gun.Recoil * Time.deltaTime * fighterController.Stats.SimulationSpeed);

                duration -= Time.deltaTime * fighterController.Stats.SimulationSpeed;

                yield return null;
            }

            // Snaps to the parent to remove any offset left by the stepwise movement.
            transform.position = transform.parent.position;
        }

        private void DrawBulletPrediction()
        {
            linePositions[0] = shootPosition.position;
            // Aim line runs 20 units along the muzzle's right axis.
            linePositions[1] = shootPosition.position + shootPosition.right * 20;

            lineRenderer.SetPositions(linePositions);
        }

        public void OnFire(InputAction.CallbackContext ctx)
        {
            // Only Started and Canceled change the held state, so holding the button keeps firing
            // at the cooldown rate.
            switch (ctx.phase)
            {
                case InputActionPhase.Started:
                    isPressed = true;
                    break;
                case InputActionPhase.Canceled:
                    isPressed = false;
                    break;
            }
        }
    }
}
