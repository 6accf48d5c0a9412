/// <summary>
/// The AI state held in AiVision.AiState; Idle, its default, is the only value.
/// </summary>
public enum AiStates
{
    Idle,
}
