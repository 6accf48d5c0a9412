namespace Enums
{
    // Written as a byte into UnitValues.PlayerType, which SwarmGroupController and SwarmController
    // read as 1 = the player's own swarm, 2 = a bot.
    public enum PlayerType
    {
        Human = 1,
        AI = 2,
    }
}
