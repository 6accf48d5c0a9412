/*
 * Holds a set of 22 float modifiers for an army and combines them in two ways. With basic false
 * every field is 0 and Add builds a plain sum, which is how ArmyUpgrade totals its sub-upgrades;
 * with basic true every field is 1.0. SerializeToHashtable and DeserializeFromHashtable pass the
 * values as a Photon Hashtable keyed by field name, and deserializing starts from the 1.0 base, so
 * a missing key reads as 1.0 rather than 0. Any new modifier needs adding to the constructor,
 * GetClone, Add, both hashtable methods and ToString.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class ArmyUpgradeEffect
{

    /// <summary>
    /// Each backing field starts at 0 unless the basic constructor fills it; none of the setters
    /// below clamp or check the value.
    /// </summary>
    private float attack;
    private float defense;
    private float speed;
    private float gold;
    private float xp;
    private float energyMax;
    private float energyRegeneration;
    private float energyReduce;
    private float rangeAttackPower;
    private float rangeAttackSpeed, rangeAttackDelay, rangeAttackCoolDown;
    private float splitTime, splitCoolDown, splitSpeedUp;
    private float heroSkillCoolDown;
    private float cameraZoom;
    private float goatDamage;
    private float goatLifeTime;
    private float poisonLifeTime;
    private float poisonSize;
    private float poisonDamage;

    /// <summary>
    /// The default is false, so new ArmyUpgradeEffect() is the all-zero accumulator; passing true
    /// gives 1.0 for all 22 fields, the base DeserializeFromHashtable starts from.
    /// </summary>
    public ArmyUpgradeEffect(bool basic = false)
    {
        if (basic)
        {
            this.Attack = 1.0f;
            this.Defense = 1.0f;
            this.Speed = 1.0f;
            this.Gold = 1.0f;
            this.Xp = 1.0f;
            this.EnergyMax = 1.0f;
            this.EnergyRegeneration = 1.0f;
            this.EnergyReduce = 1.0f;
            this.RangeAttackPower = 1.0f;
            this.RangeAttackSpeed = 1.0f;
            this.RangeAttackDelay = 1.0f;
            this.SplitCoolDown = 1.0f;
            this.SplitTime = 1.0f;
            this.SplitSpeedUp = 1.0f;
            this.HeroSkillCoolDown = 1.0f;
            this.RangeAttackCoolDown = 1.0f;
            this.CameraZoom = 1.0f;
            this.GoatDamage = 1.0f;
            this.GoatLifeTime = 1.0f;
            this.PoisonLifeTime = 1.0f;
            this.PoisonSize = 1.0f;
            this.PoisonDamage = 1.0f;

        }
    }

    /// <summary>
    /// Uses the zero constructor and then copies all 22 fields, so the clone matches whatever base
    /// the source started from; changing the clone leaves the source untouched.
    /// </summary>
    public ArmyUpgradeEffect GetClone()
    {
        return new ArmyUpgradeEffect { 
            Attack = this.Attack, 
            Defense = this.Defense,
            Speed = this.Speed, 
            Gold = this.Gold, 
            Xp = this.Xp, 
            EnergyMax = this.EnergyMax, 
            EnergyRegeneration = this.EnergyRegeneration, 
            EnergyReduce = this.EnergyReduce,
            RangeAttackPower = this.RangeAttackPower, 
            RangeAttackSpeed = this.RangeAttackSpeed, 
            RangeAttackDelay= this.RangeAttackDelay, 
            SplitTime = this.SplitTime, 
            SplitCoolDown = this.SplitCoolDown, 
            SplitSpeedUp = this.SplitSpeedUp, 
            HeroSkillCoolDown = this.HeroSkillCoolDown,
            RangeAttackCoolDown = this.RangeAttackCoolDown,
            CameraZoom = this.CameraZoom,
            GoatDamage = this.GoatDamage,
            GoatLifeTime = this.GoatLifeTime,
            PoisonLifeTime = this.PoisonLifeTime,
            PoisonSize = this.PoisonSize,
            PoisonDamage = this.PoisonDamage
        };
    }


    /// <summary>
    /// Plain stored value; whether it acts as a sum or a multiplier depends only on the base the
    /// instance was built with.
    /// </summary>
    public float Attack
    {
        get { return attack; }
        set
        {
            attack = value;
        }
    }

    public float Defense
    {
        get { return defense; }
        set
        {
            defense = value;
        }
    }

    public float Speed
    {
        get { return speed; }
        set
        {
            speed = value;
        }
    }

    public float Gold
    {
        get { return gold; }
        set
        {
            gold = value;
        }
    }

    public float Xp
    {
        get { return xp; }
        set
        {
            xp = value;
        }
    }

    public float EnergyMax
    {
        get { return energyMax; }
        set
        {
            energyMax = value;
        }
    }

    public float EnergyRegeneration
    {
        get { return energyRegeneration; }
        set
        {
            energyRegeneration = value;
        }
    }

    public float EnergyReduce
    {
        get { return energyReduce; }
        set
        {
            energyReduce = value;
        }
    }

    public float RangeAttackPower
    {
        get { return rangeAttackPower; }
        set
        {
            rangeAttackPower = value;
        }
    }

    public float SplitCoolDown
    {
        get { return splitCoolDown; }
        set
        {
            splitCoolDown = value;
        }
    }

    public float SplitTime
    {
        get { return splitTime; }
        set
        {
            splitTime = value;
        }
    }

    public float RangeAttackDelay
    {
        get { return rangeAttackDelay; }
        set
        {
            rangeAttackDelay = value;
        }
    }

    public float RangeAttackSpeed
    {
        get { return rangeAttackSpeed; }
        set
        {
            rangeAttackSpeed = value;
        }
    }

    public float SplitSpeedUp
    {
        get { return splitSpeedUp; }
        set
        {
            splitSpeedUp = value;
        }
    }

    public float HeroSkillCoolDown
    {
        get { return heroSkillCoolDown; }
        set
        {
            heroSkillCoolDown = value;
        }
    }

    /// <summary>
    /// The serialized key for this property is spelled "RangeAttackCooldown" with a lower-case d,
    /// in both hashtable methods.
    /// </summary>
    public float RangeAttackCoolDown
    {
        get
        {
            return rangeAttackCoolDown;
        }
        set
        {
            rangeAttackCoolDown = value;
        }
    }

    public float CameraZoom
    {
        get
        {
            return cameraZoom;
        }
        set
        {
            this.cameraZoom = value;
        }
    }

    public float GoatDamage
    {
        get
        {
            return goatDamage;
        }
        set
        {
            this.goatDamage = value;
        }
    }
    public float GoatLifeTime
    {
        get
        {
            return goatLifeTime;
        }
        set
        {
            this.goatLifeTime = value;
        }
    }

    public float PoisonLifeTime
    {
        get
        {
            return poisonLifeTime;
        }
        set
        {
            this.poisonLifeTime = value;
        }
    }

    public float PoisonSize
    {
        get
        {
            return this.poisonSize;
        }
        set
        {
            this.poisonSize = value;
        }
    }

    public float PoisonDamage
    {
        get
        {
            return this.poisonDamage;
        }
        set
        {
            this.poisonDamage = value;
        }
    }

    /// <summary>
    /// Adds each of the 22 fields of effects into this instance and leaves effects unchanged;
    /// effects must not be null. Starting from 0, adding Attack 0.1 and then 0.25 leaves 0.35;
    /// starting from the basic 1.0 it would leave 1.35.
    /// </summary>
    public void Add(ArmyUpgradeEffect effects)
    {
        Attack += effects.Attack;
        Defense += effects.Defense;
        Speed += effects.Speed;
        Gold += effects.Gold;
        Xp += effects.Xp;
        EnergyMax += effects.EnergyMax;
        EnergyRegeneration += effects.EnergyRegeneration;
        EnergyReduce += effects.EnergyReduce;
        RangeAttackPower += effects.RangeAttackPower;
        RangeAttackSpeed += effects.RangeAttackSpeed;
        RangeAttackDelay += effects.RangeAttackDelay;
        SplitCoolDown += effects.SplitCoolDown;
        SplitTime += effects.SplitTime;
        SplitSpeedUp += effects.SplitSpeedUp;
        HeroSkillCoolDown += effects.HeroSkillCoolDown;
        RangeAttackCoolDown += effects.RangeAttackCoolDown;
        CameraZoom += effects.CameraZoom;
        GoatDamage += effects.GoatDamage;
        GoatLifeTime += effects.GoatLifeTime;
        PoisonLifeTime += effects.PoisonLifeTime;
        PoisonSize += effects.PoisonSize;
        PoisonDamage += effects.PoisonDamage;

    }

    /// <summary>
    /// Stores each field boxed as a float under its property name, which is the type
    /// DeserializeFromHashtable unboxes.
    /// </summary>
    public Hashtable SerializeToHashtable()
    {
        Hashtable ht = new Hashtable();
        ht.Add("Attack", this.Attack);
        ht.Add("Defense", this.Defense);
        ht.Add("Speed", this.Speed);
        ht.Add("Gold", this.Gold);
        ht.Add("Xp", this.Xp);
        ht.Add("EnergyMax", this.EnergyMax);
        ht.Add("EnergyRegeneration", this.EnergyRegeneration);
        ht.Add("EnergyReduce", this.EnergyReduce);
        ht.Add("RangeAttackPower", this.RangeAttackPower);
        ht.Add("RangeAttackSpeed", this.RangeAttackSpeed);
        ht.Add("RangeAttackDelay", this.RangeAttackDelay);
        ht.Add("SplitCoolDown", this.SplitCoolDown);
        ht.Add("SplitTime", this.SplitTime);
        ht.Add("SplitSpeedUp", this.SplitSpeedUp);
        ht.Add("HeroSkillCoolDown", this.HeroSkillCoolDown);
        // Key spelled with a lower-case d; DeserializeFromHashtable reads the same spelling, so
        // both must change together.
        ht.Add("RangeAttackCooldown", this.RangeAttackCoolDown);
        ht.Add("CameraZoom", this.CameraZoom);
        ht.Add("GoatDamage", this.GoatDamage);
        ht.Add("GoatLifeTime", this.GoatLifeTime);
        ht.Add("PoisonLifeTime", this.PoisonLifeTime);
        ht.Add("PoisonSize", this.PoisonSize);
        ht.Add("PoisonDamage", this.PoisonDamage);
        return ht;
    }

    /// <summary>
    /// Starts from the basic 1.0 base and overwrites only keys present in ht, so an empty table
    /// yields all 1.0 values.
    /// </summary>
    public static ArmyUpgradeEffect DeserializeFromHashtable(Hashtable ht)
    {
        ArmyUpgradeEffect armyUpgradeEffect = new ArmyUpgradeEffect(true);
        object value = null;
        bool property = GetCustomProperty(ht, "Attack", out value);
        // Unboxing with (float) needs a boxed float; a boxed double or int under the same key
        // throws InvalidCastException.
        if (property) armyUpgradeEffect.Attack = (float)value;
        property = GetCustomProperty(ht, "Defense", out value);
        if (property) armyUpgradeEffect.Defense = (float)value;
        property = GetCustomProperty(ht, "Speed", out value);
        if (property) armyUpgradeEffect.Speed = (float)value;
        property = GetCustomProperty(ht, "Gold", out value);
        if (property) armyUpgradeEffect.Gold = (float)value;
        property = GetCustomProperty(ht, "Xp", out value);
        if (property) armyUpgradeEffect.Xp = (float)value;
        property = GetCustomProperty(ht, "EnergyMax", out value);
        if (property) armyUpgradeEffect.EnergyMax = (float)value;
        property = GetCustomProperty(ht, "EnergyRegeneration", out value);
        if (property) armyUpgradeEffect.EnergyRegeneration = (float)value;
        property = GetCustomProperty(ht, "EnergyReduce", out value);
        if (property) armyUpgradeEffect.EnergyReduce = (float)value;
        property = GetCustomProperty(ht, "RangeAttackPower", out value);
        if (property) armyUpgradeEffect.RangeAttackPower = (float)value;
        property = GetCustomProperty(ht, "RangeAttackSpeed", out value);
        if (property) armyUpgradeEffect.RangeAttackSpeed = (float)value;
        property = GetCustomProperty(ht, "RangeAttackDelay", out value);
        if (property) armyUpgradeEffect.RangeAttackDelay = (float)value;
        property = GetCustomProperty(ht, "SplitCoolDown", out value);
        // Writes the backing field directly, which has the same effect as the SplitCoolDown setter
        // because the setter only stores the value.
        if (property) armyUpgradeEffect.splitCoolDown = (float)value;
        property = GetCustomProperty(ht, "SplitTime", out value);
        if (property) armyUpgradeEffect.SplitTime = (float)value;
        property = GetCustomProperty(ht, "SplitSpeedUp", out value);
        if (property) armyUpgradeEffect.SplitSpeedUp = (float)value;
        property = GetCustomProperty(ht, "HeroSkillCoolDown", out value);
        if (property) armyUpgradeEffect.HeroSkillCoolDown = (float)value;
        property = GetCustomProperty(ht, "RangeAttackCooldown", out value);
        if (property) armyUpgradeEffect.RangeAttackCoolDown = (float)value;
        property = GetCustomProperty(ht, "CameraZoom", out value);
        if (property) armyUpgradeEffect.CameraZoom = (float)value;
        property = GetCustomProperty(ht, "GoatDamage", out value);
        if (property) armyUpgradeEffect.GoatDamage = (float)value;
        property = GetCustomProperty(ht, "GoatLifeTime", out value);
        if (property) armyUpgradeEffect.GoatLifeTime = (float)value;
        property = GetCustomProperty(ht, "PoisonLifeTime", out value);
        if (property) armyUpgradeEffect.PoisonLifeTime = (float)value;
        property = GetCustomProperty(ht, "PoisonSize", out value);
        if (property) armyUpgradeEffect.PoisonSize = (float)value;
        property = GetCustomProperty(ht, "PoisonDamage", out value);
        if (property) armyUpgradeEffect.PoisonDamage = (float)value;
        return armyUpgradeEffect;
    }

    /// <summary>
    /// TryGetValue returns false when the key is absent, in which case the caller keeps the base
    /// value for that field.
    /// </summary>
    private static bool GetCustomProperty(Hashtable ht, string name, out object value)
    {
        return ht.TryGetValue(name, out value);
    }

    /// <summary>
    /// Builds one "Name: value" line per field in a fixed order, using the default float
    /// formatting.
    /// </summary>
    public override string ToString()
    {
        string outputString = string.Empty;
        outputString += "Attack: " + Attack + "\n";
        outputString += "Defense: " + Defense + "\n";
        outputString += "Speed: " + Speed + "\n";
        outputString += "Gold: " + Gold + "\n";
        outputString += "Xp: " + Xp + "\n";
        outputString += "EnergyMax: " + EnergyMax + "\n";
        outputString += "EnergyRegeneration: " + EnergyRegeneration + "\n";
        outputString += "EnergyReduce: " + EnergyReduce + "\n";
        outputString += "RangeAttackPower: " + RangeAttackPower + "\n";
        outputString += "RangeAttackSpeed:" + RangeAttackSpeed + "\n";
        outputString += "RangeAttackDelay:" + RangeAttackDelay + "\n";
        outputString += "SplitCoolDown:" + SplitCoolDown + "\n";
        outputString += "SplitTime:" + SplitTime + "\n";
        outputString += "SplitSpeedUp:" + SplitSpeedUp + "\n";
        outputString += "HeroSkillCoolDown:" + HeroSkillCoolDown + "\n";
        outputString += "RangeAttackCooldown:" + RangeAttackCoolDown + "\n";
        outputString += "CameraZoom:" + CameraZoom + "\n";
        outputString += "GoatDamage:" + GoatDamage + "\n";
        outputString += "GoatLifeTime:" + GoatLifeTime + "\n";
        outputString += "PoisonLifeTime:" + PoisonLifeTime + "\n";
        outputString += "PoisonSize:" + PoisonSize + "\n";
        outputString += "PoisonDamage:" + PoisonDamage + "\n";
        return outputString;
    }


}
