/*
 * Shows a countdown pop for the last seconds of a live-mission timer. Each tick clears the text
 * and hides it at scale zero; under ten seconds it shows the whole seconds with a leading zero,
 * e.g. 7.8 seconds as "07", and scales the text back up over 0.9 seconds.
 */
namespace JalraRia.UI
{
    using DG.Tweening;
    using LiveMission;
    using System;
    using TMPro;
    using UnityEngine;

    public class UILiveMissionTimerWidget : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI timerTextMeshPro;

        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionTimerTicked += this.HandleOnLiveMissionTimerTicked;
            // Clears any text left over from an earlier enable.
            this.Reset();
        }

        private void OnDisable()
        {
            LiveMissionController.OnLiveMissionTimerTicked -= this.HandleOnLiveMissionTimerTicked;
        }

        private void HandleOnLiveMissionTimerTicked(TimeSpan timerSpan, bool cooldown)
        {
            this.Reset();
            if (timerSpan.TotalSeconds < 10)
            {
                this.timerTextMeshPro.transform.localScale = Vector3.zero;
                this.timerTextMeshPro.text = "0" + (int)timerSpan.TotalSeconds;
                this.timerTextMeshPro.transform.DOScale(Vector3.one, 0.9f);
            }
        }

        private void Reset()
        {
            this.timerTextMeshPro.transform.localScale = Vector3.zero;
            this.timerTextMeshPro.text = string.Empty;
        }
    }
}
