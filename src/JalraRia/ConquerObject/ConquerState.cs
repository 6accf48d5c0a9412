namespace JalraRia.ConquerObject
{
    /// <summary>
    /// Where a conquer object stands: free to take, being taken by a group, or resting after it was
    /// taken.
    /// </summary>
    public enum ConquerState
    {
        Open,
        Conquering,
        CoolDown,
    }
}
