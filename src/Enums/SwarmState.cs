namespace Enums
{
    public enum SwarmState
    {
        ChoosingAction,
        NoTarget,
    }
}
