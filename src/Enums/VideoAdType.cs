namespace Enums
{
    public enum VideoAdType
    {
        None,
    }
}
