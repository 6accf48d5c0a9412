using System;

/// <summary>
/// What a buff (potion) does: which army value it changes, by how much (0.2 = +20 %) and, for a
/// timed buff, for how many seconds; 0 seconds lasts one life.
/// </summary>
[Serializable]
public class BuffEffect
{
    public enum BuffEffectType
    {
        None,
        XP,
        Gold,
        Attack,
        Defense,
        Speed,
        Energy,
        EnergyRegen,
        RangeAttack,
        CoolDown,
        PowerUpAllUpgrades,
        PowerUpBomb,
        PowerUpBoidMagnet,
        PowerUpPowerStar,
        PowerUpScan,
    }

    public BuffEffectType EffectType;
    public float EffectValue;
    public int DurationInSeconds;
}
