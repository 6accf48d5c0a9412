namespace Enums
{
    // Sent over the network as a byte and cast back; None is 0, the "no active hero effect" value.
    // The rest follow the order of HeroSkill's switch (passive boosts, then active skills).
    public enum EffectType
    {
        None = 0,
        MovementBoost = 1,
        DefenseBoost = 2,
        AttackBoost = 3,
        ArcheryAttackBoost = 4,
        EnergyReduce = 5,
        CameraZoom = 6,
        GoatDamage = 7,
        GoatLifeTime = 8,
        PoisonLifeTime = 9,
        PoisonSize = 10,
        PoisonDamage = 11,
        WildStrike = 12,
        ProtectiveShield = 13,
        LightningStrike = 14,
        ZoomBoost = 15,
        Teleporter = 16,
        PoisonCloud = 17,
        TerrorGoat = 18,
    }
}
