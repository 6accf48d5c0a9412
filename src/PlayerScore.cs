// extra helper class
public class PlayerScore
{
    public int Score;
    public byte Kills;
    public byte Deaths;
    public byte Status;
    public int SwarmGroupID;
    /// <summary>
    /// The entry belongs to a bot, not to a player in the room.
    /// </summary>
    public bool IsBot;

    /// <summary>
    /// A default SwarmGroupID of -1 lets the record be created without a group; kills, deaths and
    /// status stay within byte range 0 to 255.
    /// </summary>
    public PlayerScore(int score = 0, byte kills = 0, byte deaths = 0, byte status = 0, int swarmGroupID = -1, bool isBot = false)
    {
        Score = score;
        Kills = kills;
        Deaths = deaths;
        Status = status;
        SwarmGroupID = swarmGroupID;
        IsBot = isBot;
    }
}
