using System;

/// <summary>
/// How likely a bot of the given strength is (0 to 1) for a band of player levels.
/// </summary>
[Serializable]
public class BotAiLevelProbability
{
    public AiStrength Level;
    public float Probability;
}
