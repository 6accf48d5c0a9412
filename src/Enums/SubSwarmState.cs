namespace Enums
{
    public enum SubSwarmState
    {
        Hiding,
    }
}
