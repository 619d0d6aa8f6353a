using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Managers
{
    public class RumbleManager
    {
        /*Singleton Pattern*/
        private static RumbleManager _instance;
        public static RumbleManager Instance { get { return _instance ?? (_instance = new RumbleManager()); } }

        /// <summary>
        /// Runs the gamepad's motors for the given seconds, then stops them
        /// </summary>
        public IEnumerator Rumble(Gamepad gamepad, float lowFrequency, float highFrequency, float duration)
        {
            gamepad.SetMotorSpeeds(lowFrequency, highFrequency);

            yield return new WaitForSecondsRealtime(duration);

            gamepad.SetMotorSpeeds(0f, 0f);
        }
    }
}
