namespace JalraRia.ConquerObject
{
    // Only used as the value type of SharedConquerObjectType; no member is named anywhere.
    public enum ConquerObjectType
    {
    }
}
