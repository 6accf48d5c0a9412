namespace JalraRia.Hero
{
    // Whether the player owns a hero for good (bought in the store) or may only summon it.
    // Saved as its int value; NotOwned is 0, the value a hero starts with.
    public enum OwnedState
    {
        NotOwned = 0,
        Owned = 1,
    }
}
