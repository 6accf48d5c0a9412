/// <summary>
/// Names the chest kinds, plus a skill card, as enum values.
/// </summary>
public enum ChestType
{
    ChestGold,
    ChestXp,
    ChestPowerUp,
    ChestAd,
    ChestVideo,
    ChestDailyRubyVideo,
    SkillCard,
}
