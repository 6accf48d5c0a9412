using System;

namespace JalraRia
{
    /// <summary>
    /// A team of the league season, as Balancing lists them: its name and art, the single-player
    /// league its members play, the level needed to join, and the member count and score the
    /// server reports.
    /// </summary>
    [Serializable]
    public class LeagueTeam
    {
        public int TeamId;
        public string TeamName = string.Empty;
        public string TeamImageUrl = string.Empty;
        public string RewardIconUrl = string.Empty;
        public SinglePlayerLeagueType LeagueType;
        public int RequiredLevel;
        public int MemberCount;
        public int TeamScore;
    }
}
