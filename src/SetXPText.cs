/*
 * Keeps a text showing the current nation's experience as current over required, or a localized
 * message at max level.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbag;

public class SetXPText : MonoBehaviour
{
    [SerializeField] Text xpText;

    void OnEnable()
    {
        // The amount is unused, so passing zero just fills the text at once.
        HandleOnPlayerCollectXp(0);
        Player.OnPlayerCollectXp += HandleOnPlayerCollectXp;
    }

    private void OnDisable()
    {
        Player.OnPlayerCollectXp -= HandleOnPlayerCollectXp;
    }

    void HandleOnPlayerCollectXp (int amount)
    {
        if (Player.Instance.CurrentNation.HasMaxLevel())
        {
          xpText.text = ScriptLocalization.Get("XP.MaxLevelReached");  
        }
        else
        {
            // For example, 120 of 300 XP reads "XP 120 / 300".
            xpText.text = "XP " + Player.Instance.CurrentNation.GetCurrentXp() + " / " +
                          Player.Instance.CurrentNation.GetRequiredXp();    
        }

    }
}
