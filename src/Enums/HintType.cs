namespace Enums
{
    public enum HintType
    {
        None,
        Energy,
        Attack,
    }
}
