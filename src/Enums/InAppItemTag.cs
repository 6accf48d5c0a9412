namespace Enums
{
    public enum InAppItemTag
    {
        None,
    }
}
