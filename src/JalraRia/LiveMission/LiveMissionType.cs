namespace JalraRia.LiveMission
{
    // UILiveMissionWheel lists Enum.GetValues in order and casts the dropdown index back, so the
    // values run 0, 1, 2, ... in declaration order. None (0) is the "no live mission" value.
    public enum LiveMissionType
    {
        None = 0,
        NoMission = 1,
        GoldRush = 2,
        GoldenGoat = 3,
        KillerKing = 4,
        CampRace = 5,
        LastManStanding = 6,
        ArrowFestival = 7,
    }
}
