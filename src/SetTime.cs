/*
 * Shows the round countdown when the balancing settings enable play time. OnEnable draws the full
 * round length and disables the animator. Update redraws the text only when the whole-second value
 * changes. The first time the remaining time drops below 30 seconds, it starts the end animation
 * and asks the network controller to make the room private.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SetTime : MonoBehaviour
{
    [SerializeField]
    Animator animator;
    [SerializeField]
    Text timerText;
    /// <summary>
    /// leftTimeInSecondsTemp holds the last value drawn, so each second is formatted once.
    /// </summary>
    int leftTimeInSeconds;
    int leftTimeInSecondsTemp;
    /// <summary>
    /// Set once the last-seconds sequence has started, so the animation and room change fire only
    /// once.
    /// </summary>
    bool triggerEnabled = false;

    void OnEnable()
    {
        if (!Balancing.Instance.UsePlayTime)
        {
            gameObject.SetActive(false);
            return;
        }

        // The round length is shown as minutes and seconds, for example 185 seconds as "03:05".
        TimeSpan time = new TimeSpan(0, 0, (int)Balancing.Instance.RoundTimeInSeconds);

        timerText.text = time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");        
        // The animator stays off until the last seconds begin.
        animator.enabled = false;
    }

    void Update()
    {
        if (!Balancing.Instance.UsePlayTime)
        {
            return;
        }

        if (TimeController.Instance == null)
        {
            return;
        }
        
        leftTimeInSeconds = (int)TimeController.Instance.LeftTimeInSeconds;

        // Returns early when the truncated second has not changed since the last drawn value.
        if (leftTimeInSeconds == leftTimeInSecondsTemp)
        {
            return;
        }

        // The check runs only on a second change, so it fires at the first whole-second value
        // below 30.
        if (!triggerEnabled && leftTimeInSeconds < 30)
        {
            TriggerLastSeconds();
            NetworkController.Instance.SetRoomToPrivateAndJoinNewRoomIfInLobby();
        }
        
        timerText.text = Helpers.GetBattleTimeStringFromSeconds(leftTimeInSeconds);

        leftTimeInSecondsTemp = leftTimeInSeconds;
    }

    void TriggerLastSeconds()
    {
        if (animator == null)
        {
            return;
        }

        animator.enabled = true;
        // The trigger is set 0.1 seconds after the animator is re-enabled, not in the same call.
        Invoke("DoStartEnd", 0.1f);
        triggerEnabled = true;
    }

    void DoStartEnd()
    {
        animator.SetTrigger("StartEnd");
    }
}
