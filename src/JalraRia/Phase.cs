namespace JalraRia
{
    // The phases of a league season, in the order they follow.
    public enum Phase
    {
        NotActive,
        Joining,
        Prewarm,
        Playing,
        Ended,
        RunningWithoutTeam,
    }
}
