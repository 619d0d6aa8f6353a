/*
 * Passes Unity Input System callbacks to the ChessGameController and tags each one with this
 * player's colour, which is fixed by the first input device that matches a PlayerData list. Mouse
 * movement is turned into a world position. D-pad presses move a stored world position one unit at
 * a time. The stored position changes only when the controller's ShowCursor accepts the new one,
 * and clicks send that last accepted position.
 */
using System;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Chess.Frontend
{
    public class ChessInput : MonoBehaviour
    {
        private Vector3 worldPos;
        private ChessGameController cgc;
        private string color;
        private Camera chessCamera;
        /// <summary>
        /// The direction from the previous d-pad callback. A step happens only when this was zero
        /// and the new direction is not, so holding the pad gives one step per press.
        /// </summary>
        private Vector2 lastDPadDir;

        private void Awake()
        {
            
            cgc = GameObject.Find("ChessGameController").GetComponent<ChessGameController>();
            chessCamera = Camera.main;
            
            //sets the color variable to null, it will be set on the first input and will remain forever 
            color = null;
            worldPos = Vector3.zero;
        }

        #region InputActions
        public void OnClick(InputAction.CallbackContext callbackContext)
        {
            SetColor(callbackContext.control.device);
            // Only the started phase forwards the click, so one press reaches the controller once.
            if (callbackContext.started)
            {
                cgc.OnClick(worldPos, IsWhite());
            }
        }

        public void OnDeSelect(InputAction.CallbackContext callbackContext)
        {
            SetColor(callbackContext.control.device);
            if (callbackContext.started)
            {
                cgc.DeSelectPiece(IsWhite());
            }
        }

        public void OnMouseMove(InputAction.CallbackContext callbackContext)
        {
            SetColor(callbackContext.control.device);
            Vector2 mousePos = callbackContext.ReadValue<Vector2>();

            if (chessCamera == null)
            {
                return;
            }
            
            Vector3 newWorldPos = chessCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 0));

            // A rejected position is dropped, so worldPos keeps the last position the controller
            // accepted.
            if (cgc.ShowCursor(newWorldPos, IsWhite()))
            {
                worldPos = newWorldPos;
            }
            
        }

        public void OnGamepadMove(InputAction.CallbackContext callbackContext)
        {
            SetColor(callbackContext.control.device);
            Vector2 dPadDirection = callbackContext.ReadValue<Vector2>();
            
            //so you can hold on dpad and it moves properly
            if (lastDPadDir == Vector2.zero && dPadDirection != Vector2.zero)
            {
                // checks direction
                if (Math.Abs(dPadDirection.x) >= Math.Abs(dPadDirection.y))
                {
                    // Only the larger axis is kept, and ties go horizontal. For example, (0.7,
                    // 0.3) becomes (1, 0).
                    dPadDirection = new Vector2(dPadDirection.x, 0).normalized;
                }
                else
                {
                    dPadDirection = new Vector2(0, dPadDirection.y).normalized;
                }

                Vector3 newWorldPos = worldPos;
                
                // One world unit is one square, because ChessBoardToWorldPos adds the file and
                // rank to the offset unscaled.
                newWorldPos += (Vector3) dPadDirection;

                if (cgc.ShowCursor(newWorldPos, IsWhite()))
                {
                    worldPos = newWorldPos;
                }
            }

            // The normalized direction is stored here, and zero stays zero, so releasing the pad
            // re-arms the next step.
            lastDPadDir = dPadDirection;
        }

        public void OnPauseButton(InputAction.CallbackContext callbackContext)
        {
            if (callbackContext.started)
            {
                cgc.ChangePauseState();
            }
        }
        #endregion

        #region helper functions
        
        private bool IsWhite()
        {
            return color.Equals("white");
        }

        /// <summary>
        /// Sets the input color to white or black.
        /// It is not possible(yet) to let two people play on one keyboard
        /// </summary>
        /// <param name="device">InputDevice to check for color</param>
        private void SetColor(InputDevice device)
        {
            //if the color variable is already set
            if (color != null)
            {
                return;
            }

            // Black is checked first, so a device listed for both colours plays black. An
            // unmatched device leaves color null, and the lookup is tried again on the next input.
            if (PlayerData.DevicesBlack.Contains(device))
            {
                color = "black";
            }
            else if (PlayerData.DevicesWhite.Contains(device))
            {
                color = "white";
            }
            else
            {
                Debug.LogError("Device not bound to black or white");
            }
        }
        #endregion
        
        private void OnDestroy()
        {
            Debug.Log("ChessInput destroyed");
        }
    }
}
