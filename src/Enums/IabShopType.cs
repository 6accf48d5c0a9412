namespace Enums
{
    public enum IabShopType
    {
        Currency,
        Packages,
        Legions,
        Buffs,
        Heroes,
    }
}
