/// <summary>
/// Names the four states a treasure chest can be in.
/// </summary>
public enum TreasureChestState
{
    Empty,
    Locked,
    ReadyToOpen,
    Opened,
}
