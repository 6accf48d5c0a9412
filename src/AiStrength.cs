// Sent over the network as a byte (UnitValues.AiDifficulty) and cast back; weakest first.
public enum AiStrength
{
    VeryEasy = 0,
    Easy = 1,
    Medium = 2,
    Hard = 3,
    VeryHard = 4,
}
