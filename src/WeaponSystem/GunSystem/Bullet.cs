/*
 * Moves one pooled bullet and resolves its hits. FixedUpdate drives the bullet along its right
 * axis and raycasts the segment travelled since the previous step, so a collider passed between
 * steps still registers. Trigger contacts go through the same CheckForCollision. A hit on another
 * Player deals damage, and a hit on Ground plays a sound and the ground particle placed at launch.
 * Either hit, or an expired lifetime, deactivates the object so it can be reused. SetBulletStats
 * must run before first use, and ActivateBullet resets the ray origin and places the ground
 * effect.
 */
using Player.CharacterController;
using Player.HealthSystem;
using UnityEngine;

namespace WeaponSystem.GunSystem
{
    public class Bullet : MonoBehaviour
    {
        public TrailRenderer TrailRenderer { get; private set; }

        private FighterController fighterController;
        private Transform player;
        private Rigidbody2D rb;
        private RaycastHit2D raycast;
        private Vector3 lastRayPosition;
        private int damage;
        private float speed;
        private float lifeTime;
        private float lifeTimeCounter;
        [SerializeField] private LayerMask layerMask;
        private ParticleSystem particleHitGround;
        /// <summary>
        /// One ground-effect rotation per probe side, in the loop's order: top, left, bottom,
        /// right.
        /// </summary>
        private Vector3[] effectRotations = new Vector3[4];
        /// <summary>
        /// Unsigned angle from world right, 0 to 180 degrees, passed to TakeDamage; shots angled up
        /// and down at the same slope give the same value.
        /// </summary>
        private float bloodParticleXRotation;

        private void Update()
        {
            if (gameObject.activeSelf)
            {
                // Lifetime counts simulation time, e.g. a 1 s lifetime at SimulationSpeed 0.5
                // lasts 2 seconds of deltaTime.
                lifeTimeCounter += Time.deltaTime * fighterController.Stats.SimulationSpeed;

                if (lifeTimeCounter >= lifeTime)
                {
                    // Reset so the pooled bullet starts its next flight with a full lifetime.
                    lifeTimeCounter = 0f;
                    gameObject.SetActive(false);
                }
            }    
        }

        private void FixedUpdate()
        {
            if (gameObject.activeSelf)
            {
                // Velocity is reapplied every physics step, so a change in SimulationSpeed takes
                // effect mid-flight.
                rb.velocity = transform.right * speed * fighterController.Stats.SimulationSpeed;

                // The ray spans exactly the distance moved since the last step, e.g. speed 50 with
                // a 0.02 s step covers 1 unit.
                raycast = Physics2D.Raycast(lastRayPosition, (transform.position - lastRayPosition).normalized,
                    Vector2.Distance(lastRayPosition, transform.position), layerMask);

                if (raycast)
                {
                    CheckForCollision(raycast.collider);
                }

                // The next step's ray starts where this one ended.
                lastRayPosition = transform.position;
            }
        }

        /// <summary>
        /// Sets all variables to their default values
        /// </summary>
        public void SetBulletStats(int damage, float speed, float lifeTime, Transform player, ParticleSystem particleHitGround,
            FighterController fighterController)
        {
            // Components are fetched here, so this must run before the bullet is activated or
            // updated.
            rb = GetComponent<Rigidbody2D>();
            TrailRenderer = GetComponent<TrailRenderer>();
            this.fighterController = fighterController;
            this.particleHitGround = particleHitGround;
            this.damage = damage;
            this.speed = speed;
            this.lifeTime = lifeTime;
            this.player = player;
            effectRotations[0] = new Vector3(-90, -90, 90);
            effectRotations[1] = new Vector3(0, -90, 90);
            effectRotations[2] = new Vector3(90, -90, 90);
            effectRotations[3] = new Vector3(180, -90, 90);
            lastRayPosition = transform.position;
            // Starts hidden; only ActivateBullet makes it visible.
            gameObject.SetActive(false);
        }

        public void SetupHitGroundEffect()
        {
            // Looks up to 100 units ahead on the Ground layer and places the shared ground
            // particle at the landing point before impact; with no hit, the particle stays where
            // it was.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, transform.right, 100f,
                LayerMask.GetMask("Ground"));

            bloodParticleXRotation = Vector2.Angle(transform.right, Vector2.right);

            if (hit)
            {
                Vector2 vector = Vector2.zero;
                Vector2 position = Vector2.zero;

                // Probes a point 0.05 units off each side of the hit point. Picks the first side
                // that has open space outward and ground inward, e.g. a floor hit from above
                // matches case 0 and uses rotation (-90, -90, 90).
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            position = new Vector2(hit.point.x, hit.point.y + 0.05f);
                            vector = Vector2.up;
                            break;
                        case 1:
                            position = new Vector2(hit.point.x - 0.05f, hit.point.y);
                            vector = Vector2.left;
                            break;
                        case 2:
                            position = new Vector2(hit.point.x, hit.point.y - 0.05f);
                            vector = Vector2.down;
                            break;
                        case 3:
                            position = new Vector2(hit.point.x + 0.05f, hit.point.y);
                            vector = Vector2.right;
                            break;
                    }

                    if (CheckForHitGroundEffectRotation(position, vector))
                    {
                        particleHitGround.transform.rotation = Quaternion.Euler(effectRotations[i]);
                        particleHitGround.transform.position = hit.point;
                        break;
                    }
                }
            }
        }

        private bool CheckForHitGroundEffectRotation(Vector2 position, Vector2 direction)
        {
            // True when the point sits just outside a ground surface facing direction: no ground
            // within 0.1 units along direction, but ground within 0.1 units against it.
            RaycastHit2D hit1 = Physics2D.Raycast(position, direction, 0.1f, LayerMask.GetMask("Ground"));
            RaycastHit2D hit2 = Physics2D.Raycast(position, -direction, 0.1f, LayerMask.GetMask("Ground"));

            if (!hit1 && hit2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Activates the bullet and sets the bullets last position to its spawn position
        /// </summary>
        public void ActivateBullet()
        {
            // Resets the ray origin to the spawn point so the first step does not sweep from where
            // the bullet last stopped.
            lastRayPosition = transform.position;
            gameObject.SetActive(true);
            // Uses the position and rotation the caller set before activating.
            SetupHitGroundEffect();
        }

        private void CheckForCollision(Collider2D collision)
        {
            // The owner's transform is skipped, so a shooter's own collider is not damaged when
            // its transform equals the one passed as player.
            if (collision.CompareTag("Player") && !collision.transform.Equals(player))
            {
                collision.GetComponent<PlayerHealth>().TakeDamage(damage, bloodParticleXRotation);
                lifeTimeCounter = 0;
                gameObject.SetActive(false);
            }
            else if (collision.CompareTag("Ground"))
            {
                Audio.AudioManager.Instance.PlayOneShot("BulletHitsGround", "fighting");

                // The particle was already positioned by SetupHitGroundEffect at launch.
                particleHitGround.gameObject.SetActive(true);
                particleHitGround.Play();

                lifeTimeCounter = 0;
                gameObject.SetActive(false);
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Physics trigger contacts follow the same hit rules as the swept raycast.
            CheckForCollision(collision);
        }
    }
}
