namespace Enums
{
    // Ordered by priority: while a feedback shows, only a lower value may replace it
    // (IngameGameFeedback.SetFeedback). Idle is last so that anything replaces it.
    public enum UIIngameFeedback
    {
        ConquerBuffSuccessful,
        ConquerCampSuccessful,
        ConquerRunestoneSuccessful,
        ConquerTreasureSuccessful,
        ConquerBuff,
        ConquerCamp,
        ConquerRunestone,
        ConquerTreasure,
        HeroAbility,
        HeroRangeAttack,
        Invisible,
        Invulnerable,
        LowEnergy,
        RangeAttack,
        Idle,
    }
}
