/*
 * Drives an on-screen clock each frame, either as a countdown timer or as a count-up stopwatch,
 * and writes the time as mm:ss into a TextMeshPro text. One of the Start methods must run first to
 * hand over the text. The clock does not move until ResumeClock sets it running, and PauseClock
 * stops it again. In timer mode the remaining time clamps at zero and raises TimerFinished, and
 * AddTurnBonus tops it up by the configured bonus.
 */
using TMPro;
using UnityEngine;

namespace Chess.Backend
{
    public class Clock : MonoBehaviour
    {
        private TextMeshProUGUI clockText;
        private bool isClockRunning;
        private bool isTimer;
        
        public float PassedTime { get; private set; }
        public float TimeRemaining { get; private set; }
        public int TurnBonus { get; private set; }
        public bool TimerFinished { get; set; }

        /// <summary>
        /// Runs every frame and redraws the text even while paused, so clockText must already be
        /// set.
        /// </summary>
        private void Update()
        {
            if (isClockRunning)
            {
                if (isTimer && !TimerFinished)
                {
                    // Time.deltaTime is the seconds since the previous frame, so the countdown
                    // follows real time whatever the frame rate.
                    TimeRemaining -= Time.deltaTime;

                    if (TimeRemaining < 0)
                    {
                        TimeRemaining = 0;
                        TimerFinished = true;
                    }
                }
                else
                {
                    PassedTime += Time.deltaTime;
                }
            }
            
            clockText.text = GetTime();
        }

        public void ResumeClock()
        {
            isClockRunning = true;
        }

        private void StartClock(TextMeshProUGUI textToDrawOn)
        {
            clockText = textToDrawOn;
        }
        
        public void StartClock(TextMeshProUGUI textToDrawOn, float startTime)
        {
            clockText = textToDrawOn;
            PassedTime = startTime;
        }
        
        public void PauseClock()
        {
            isClockRunning = false;
        }

        public void AddTurnBonus()
        {
            TimeRemaining += TurnBonus;
        }

        public void StartTimer(TextMeshProUGUI textToDrawOn, float length)
        {
            StartClock(textToDrawOn);
            
            isTimer = true;
            TimerFinished = false;

            TimeRemaining = length;
            TurnBonus = 0;
        }
        
        public void StartTimer(TextMeshProUGUI textToDrawOn, float length, int turnBonus)
        {
            StartTimer(textToDrawOn, length);
            TurnBonus = turnBonus;
        }

        /// <summary>
        /// Gets the current time and parses it to m:s
        /// </summary>
        private string GetTime()
        {
            float timeToDraw = isTimer ? TimeRemaining : PassedTime;
            // Example: 125.7 seconds gives 2 minutes and 5 seconds, shown as 02:05.
            float minutes = Mathf.FloorToInt(timeToDraw / 60);
            float seconds = Mathf.FloorToInt(timeToDraw % 60);

            return $"{minutes:00}:{seconds:00}";
        }
    }
}
