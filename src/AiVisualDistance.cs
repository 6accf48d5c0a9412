/// <summary>
/// The rings of an AiVision around each swarm, widest first: what it can see, where an enemy puts
/// it on alert, and where an enemy is a danger.
/// </summary>
public enum AiVisualDistance
{
    Visibility,
    Alert,
    Danger,
}
