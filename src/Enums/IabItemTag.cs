namespace Enums
{
    public enum IabItemTag
    {
        None,
    }
}
