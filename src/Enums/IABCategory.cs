namespace Enums
{
    public enum IABCategory
    {
        Goldpack,
        Rubypack,
        Special,
        FreeCoin,
        FreeRubies,
        Pack,
        Legions,
        LegionLimit,
        Heroes,
        BuffXp,
        BuffGold,
        BuffAttack,
        BuffDefense,
        BuffSpeed,
        BuffEnergy,
        InappBuff,
    }
}
