/// <summary>
/// Names the single-player league kinds: None, five missions and four kill-with variants.
/// </summary>
public enum SinglePlayerLeagueType
{
    None,
    MissionGoldRush,
    MissionGoldenGoat,
    MissionKillerKing,
    MissionCampRace,
    MissionLastManStanding,
    KillWithBomb,
    KillWithDragon,
    KillWithRangeAttack,
    KillWithTerrorGoat,
}
