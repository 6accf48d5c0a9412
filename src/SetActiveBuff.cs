/*
 * Shows one active buff as an icon and a countdown text that refreshes once a second.
 * InitActiveBuff stores the buff, loads its icon from Resources by effect type, activates the
 * object and restarts the timer coroutine. The coroutine rereads the remaining time from the buff
 * on each pass and stops once it is zero or less.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SetActiveBuff : MonoBehaviour
{

    [SerializeField] private Text textBuffDuration;
    [SerializeField] private Image imageBuff;

    /// <summary>
    /// Seeded in InitActiveBuff so the loop has a value before the first pass; if it starts at zero
    /// or less, the loop never runs and the text keeps its old value.
    /// </summary>
    private TimeSpan currentDuration;
    private IEnumerator UpdateBuffEnumerator;
    private ActiveBuff activeBuff;
    public void InitActiveBuff(ActiveBuff buff)
    {
        activeBuff = buff;
        currentDuration = activeBuff.GetTimeLeft();
        imageBuff.sprite = Resources.Load<Sprite>("BuffIcons/Potion_02_" + activeBuff.Effect.EffectType);
        // Stopping the earlier coroutine keeps two timers from writing the same text when the buff
        // is set again.
        if (UpdateBuffEnumerator != null)
        {
            StopCoroutine(UpdateBuffEnumerator);
        }
        UpdateBuffEnumerator = UpdateTimer();
        // The object is activated before StartCoroutine because Unity cannot start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);
        StartCoroutine(UpdateBuffEnumerator);
    }

    private void OnDisable()
    {
        // Stops the countdown while disabled; InitActiveBuff starts a fresh one.
        if (UpdateBuffEnumerator != null)
        {
            StopCoroutine(UpdateBuffEnumerator);
        }
    }

    IEnumerator UpdateTimer()
    {
        while (currentDuration.TotalSeconds > 0)
        {
            // The last pass writes the final value, for example 0.4 seconds shown as 0, then waits
            // one more second before the loop ends.
            currentDuration = activeBuff.GetTimeLeft();
            textBuffDuration.text = Helpers.GetShortTimeStringFromSeconds((int)currentDuration.TotalSeconds, true);

            yield return new WaitForSeconds(1f);
        }
    }
}
