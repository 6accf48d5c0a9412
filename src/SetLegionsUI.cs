/*
 * Keeps the legion display in sync with the legion controller. When enabled it subscribes to
 * save-load, legion-strength and recruit-timer events and draws the current count at once.
 * SetLegionCountLabel renders the count text, its colour, the fill bar and the optional "get"
 * animation. SetNextLegionAvailableLabel renders the countdown to the next legion. Events are
 * unsubscribed on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia;

public class SetLegionsUI : MonoBehaviour
{
    [SerializeField] Text LegionCountLabel;    
    [SerializeField] Image LegionFillSprite;
    [SerializeField] Text NextLegionAvailableLabel;
    Animator currentAnimator;
    /// <summary>
    /// Light grey for a normal count; the label turns red when no legions are left.
    /// </summary>
    readonly Color normalLegionColor = new Color(0.75f, 0.75f, 0.75f, 1f);

    void Awake()
    {
        currentAnimator = GetComponent<Animator>();
    }

    /// <summary>
    /// The immediate refresh covers values that changed while disabled, since the events only
    /// report later changes.
    /// </summary>
    void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        LegionController.OnPlayerLegionStrengthChanged += SetLegionCountLabel;
        LegionController.OnNextLegionRecrutedTimerChanged += SetNextLegionAvailableLabel;

        if(LegionController.Instance != null)
        {
            SetLegionCountLabel(LegionController.Instance.Legions, LegionController.Instance.LegionLimit, false);
        }
    }

    void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        LegionController.OnPlayerLegionStrengthChanged -= SetLegionCountLabel;
        LegionController.OnNextLegionRecrutedTimerChanged -= SetNextLegionAvailableLabel;
    }

    /// <summary>
    /// Redraws from the controller's loaded values, without the increase animation.
    /// </summary>
    void HandleOnSaveGameLoaded()
    {
        if(LegionController.Instance != null)
        {
            SetLegionCountLabel(LegionController.Instance.Legions, LegionController.Instance.LegionLimit, false);
        }
    }

    void SetLegionCountLabel(int legions, int legionLimit, bool increase)
    {
        if (LegionCountLabel != null)
        {
            // Infinite legions show "∞" over the limit, for example "∞/5".
            if(LegionController.Instance.InfiniteLegionsActive()){
                LegionCountLabel.text = "∞" + "/" + legionLimit;
            }
            else
            {
                LegionCountLabel.text = legions + "/" + legionLimit;
            }      
            // The colour uses the real count even when infinite legions are active.
            LegionCountLabel.color = legions < 1 ? Color.red : normalLegionColor;
        }

        if(LegionFillSprite != null)
        {
            Vector3 legionCountPosition = LegionCountLabel.GetComponent<RectTransform>().localPosition;

            // At or above the limit, or with infinite legions, the bar is full and the countdown
            // text is cleared because no legion is pending.
            if (LegionController.Instance.InfiniteLegionsActive() || legions >= legionLimit)
            {
                LegionFillSprite.fillAmount = 1f;

                if(NextLegionAvailableLabel != null)
                {
                    NextLegionAvailableLabel.text = string.Empty;
                }
                legionCountPosition.x = -40;
            }
            else
            {
                // Both are cast to float to avoid integer division; 3 legions of 5 give 0.6, where
                // integer division would give 0.
                LegionFillSprite.fillAmount = (float)legions / (float)legionLimit;
                legionCountPosition.x = 0;
            }
        }

        // The "StartGet" animation plays only when the caller flags an increase.
        if (increase && currentAnimator != null)
        {
            currentAnimator.SetTrigger("StartGet");
        }
    }

    void SetNextLegionAvailableLabel(System.TimeSpan timeToNextLegion)
    {
        if(NextLegionAvailableLabel == null)
            return;
        
        // The countdown is truncated to whole seconds, so 90.7 seconds is formatted as 90; zero or
        // negative clears the label.
        if(timeToNextLegion.TotalSeconds > 0)
        {
            NextLegionAvailableLabel.text = "+1 in " + Helpers.GetShortTimeStringFromSeconds((int)timeToNextLegion.TotalSeconds, true);
        }
        else
        {
            NextLegionAvailableLabel.text = string.Empty;
        }
    }
}
