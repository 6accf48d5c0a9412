using System;

/// <summary>
/// The chances (0 to 1) with which a bot makes its decisions well.
/// </summary>
[Serializable]
public class AiSkillSet
{
    public float Smartness;
    public float PotionBuffUsageOnRespawnProbability;

    public AiSkillSet Clone()
    {
        return (AiSkillSet)MemberwiseClone();
    }
}
