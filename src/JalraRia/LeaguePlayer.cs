using System;

namespace JalraRia
{
    /// <summary>
    /// A player of a league team's ranking: name, score and rank in the team, level and prestige
    /// level, and Facebook id (for the avatar, empty without one).
    /// </summary>
    [Serializable]
    public class LeaguePlayer
    {
        public string PlayerName = string.Empty;
        public int Score;
        public int Rank;
        public int Level;
        public int PrestigeLevel;
        public string FacebookId = string.Empty;
    }
}
