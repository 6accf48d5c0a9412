/*
 * Displays the time left on the current nation's hero timer and refreshes it whenever the time
 * controller's tick action fires while the object is enabled. OnEnable draws the value once right
 * away so the text is not stale until the first tick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIHeroTimer : MonoBehaviour
    {
        [SerializeField] private Text timerText;
        private TimeSpan timeLeft;
        private static readonly TimeSpan ZeroTimeSpan = new TimeSpan(0, 0, 0, 0);

        /// <summary>
        /// Falls back to a Text on the same GameObject when none is assigned.
        /// </summary>
        private void Awake()
        {
            if (timerText == null)
            {
                timerText = GetComponent<Text>();
            }
        }

        private void OnEnable()
        {
            // reset on enable and bind update method to time tick controller action
            UpdateTimer();
            TimeController.OnTickAction += UpdateTimer;
        }

        private void OnDisable()
        {
            TimeController.OnTickAction -= UpdateTimer;
        }

        /// <summary>
        /// Negative remaining time, for example after expiry, is shown as zero rather than
        /// formatted as negative.
        /// </summary>
        private void UpdateTimer()
        {
            if (timerText == null)
            {
                return;
            }

            timeLeft = Player.Instance.CurrentNation.HeroTimer.GetTimeLeft();

            // prevent negative values
            if (timeLeft.TotalSeconds < 0)
            {
                timeLeft = ZeroTimeSpan;
            }

            timerText.text = Helpers.GetTimeStringFromTimeSpan(timeLeft);
        }
    }
}
