using System;
using UnityEngine;

/// <summary>
/// How strong a bot plays (balancing data): its strength, its skills, and the ranges its hero and
/// nation upgrade levels are drawn from (x = min, y = max).
/// </summary>
[Serializable]
public class BotDifficulty
{
    public AiStrength Strength;
    public AiSkillSet SkillSet;
    public Vector2 HeroUpgradeMinMaxLevel;
    public Vector2 NationUpgradeMinMaxLevel;

    /// <summary>
    /// A copy that can be changed without touching the balancing entry, its skill set included.
    /// </summary>
    public BotDifficulty Clone()
    {
        var clone = (BotDifficulty)MemberwiseClone();
        clone.SkillSet = SkillSet == null ? null : SkillSet.Clone();
        return clone;
    }
}
