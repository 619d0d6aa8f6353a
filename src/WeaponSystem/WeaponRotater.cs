/*
 * Aims and flips a fighter's weapon around the fighter's position each frame. In gamepad mode, the
 * aim comes from the last non-zero look value stored by OnLook or ChangeLookingDirection;
 * otherwise it comes from the mouse position relative to the fighter. Start, and any look input
 * from the current mouse, switch the fighter to mouse mode.
 */
using Player.CharacterController;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponSystem
{
    public class WeaponRotater : MonoBehaviour
    {
        public float Angle { get; private set; }

        private FighterController fighterController;
        private Camera mainCamera;
        private Vector3 mousePosition;
        private Vector3 lookDirection;
        /// <summary>
        /// Angle applied last frame; Update rotates only by the difference, so the weapon's orbit
        /// position accumulates correctly.
        /// </summary>
        private float previousAngle;
        private Vector3 axis = new Vector3(0, 0, 1);
        private bool facingRight = true;
        private Vector2 joystickPosition;

        private void Awake()
        {
            fighterController = transform.parent.GetComponent<FighterController>();
            mainCamera = Camera.main;
        }

        private void Start()
        {
            var devices = Data.PlayerData.GetDevices(fighterController.IsWhite);

            foreach (var device in devices)
            {
                if (device == Mouse.current)
                {
                    fighterController.UsingGamepad = false;
                    break;
                }
            }
        }

        private void Update()
        {
            // Without a mouse there is no pointer to read; the gamepad path does not need it.
            mousePosition = mainCamera.ScreenToWorldPoint(Mouse.current?.position.ReadValue() ?? Vector2.zero);

            lookDirection = mousePosition - transform.parent.position;

            if (fighterController.UsingGamepad)
            {
                // Flips when the aim crosses to the other side; an x of exactly 0 keeps the
                // current facing.
                if ((joystickPosition.x < 0 && facingRight) || (joystickPosition.x > 0 && !facingRight))
                {
                    Flip();
                }
            }
            else
            {
                if ((lookDirection.x < 0 && facingRight) || (lookDirection.x > 0 && !facingRight))
                {
                    Flip();
                }
            }

            if (fighterController.UsingGamepad)
            {
                // Vector3.Angle is unsigned, so the sign comes from y, e.g. stick (0, -1) gives
                // -90 and (-1, 0) gives -180.
                if (joystickPosition.y > 0)
                {
                    Angle = Vector3.Angle(Vector3.right, joystickPosition);
                }
                else
                {
                    Angle = -Vector3.Angle(Vector3.right, joystickPosition);
                }
            }
            else
            {
                // Atan2 gives -180 to 180 degrees, e.g. direction (1, 1) gives 45.
                Angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg;
            }

            // Rotates about the fighter by the change in angle, e.g. from 30 to 45 turns 15
            // degrees.
            transform.RotateAround(transform.parent.position, axis, Angle - previousAngle);

            previousAngle = Angle;
        }

        private void Flip()
        {
            facingRight = !facingRight;

            // A half turn about local x mirrors the weapon vertically and leaves the z aim applied
            // in Update unchanged.
            transform.Rotate(180, 0, 0);
        }

        public void OnLook(InputAction.CallbackContext ctx)
        {
            if (ctx.phase == InputActionPhase.Performed)
            {
                Vector2 value = ctx.ReadValue<Vector2>();

                // Zero input is ignored, so releasing the stick keeps the last aim direction.
                if (value.sqrMagnitude > 0)
                {
                    joystickPosition = value;
                }
            }

            // One-way switch: mouse look input turns gamepad mode off, and nothing here turns it
            // back on.
            if (fighterController.UsingGamepad && ctx.control.device == Mouse.current)
            {
                fighterController.UsingGamepad = false;
            }
        }

        public void ChangeLookingDirection(Vector2 direction)
        {
            joystickPosition = direction;
        }
    }
}
