namespace Enums
{
    // Only used as a field type (SwarmGroupAIController); no member is named anywhere.
    public enum AIMoveState
    {
    }
}
