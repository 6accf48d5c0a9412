namespace Enums
{
    public enum InappShopFilter
    {
        All,
        InappSpecials,
        InappRubies,
        InappGold,
        InappHeroes,
        InappBuffs,
        InappLegions,
        BuffAttack,
        BuffCombo,
        BuffDefense,
        BuffEnergy,
        BuffGold,
        BuffSpeed,
        BuffXp,
    }
}
