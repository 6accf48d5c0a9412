namespace Enums
{
    public enum FjordDialogCharacter
    {
        SoldierNeutral,
        SoldierHappy,
        SoldierWorried,
        Hunir,
        HunirBeaten,
        Nurgrim,
        HeroNurgrim,
        HeroBjorn,
        HeroMjolnar,
        HeroOpponentMjolnar,
        HeroBoatongo,
        HeroVaal,
    }
}
