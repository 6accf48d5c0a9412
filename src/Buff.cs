using System;
using I2.Loc;
using UnityEngine;

/// <summary>
/// A kind of potion: its id, texts (localization keys), art, shop price, how many uses a purchase
/// gives, and its effect.
/// </summary>
[Serializable]
public class Buff
{
    public int Id;
    public string Title;
    public string Description;
    public Sprite Icon;
    public Sprite Background;
    public Color Color = Color.white;
    public int Price;
    public RewardType Currency = RewardType.Rubies;
    public int Usages = 1;
    public BuffEffect Effect = new BuffEffect();

    /// <summary>
    /// The localized description; with withValue its "[value]" shows the effect, e.g. "+20%".
    /// </summary>
    public string BuffLoca(bool withValue)
    {
        string description = ScriptLocalization.Get(Description);
        if (string.IsNullOrEmpty(description))
        {
            description = Description ?? string.Empty;
        }

        string value = string.Empty;
        if (withValue && Effect != null)
        {
            value = "+" + Mathf.RoundToInt(Effect.EffectValue * 100f) + "%";
        }

        return description.Replace("[value]", value).Trim();
    }
}
