/*
 * Holds a set of twenty float values for army effects, from attack and defense to poison size, and
 * lets them be summed and sent as a Photon property table. A default instance has every value at 0
 * and serves as an accumulator for Add, which sums field by field. The basic constructor sets
 * every value to 1 instead. SerializeToHashtable writes each value under its property name as a
 * boxed float, and DeserializeFromHashtable reads those names back onto a basic instance, so any
 * key that is absent comes back as 1.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;

namespace JalraRia.UpgradeSystem
{
    /// <summary>
    /// ArmyUpgrade.GetActiveUpgradeEffects uses a zero instance as a running total, feeding each
    /// chosen sub upgrade's effects into it through Add.
    /// </summary>
    public class ArmyUpgradeEffect
    {
        /// <summary>
        /// Backing fields start at 0 unless the basic constructor runs. Each is accessed only
        /// through its property in this class, except coolDown, which DeserializeFromHashtable
        /// assigns directly.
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
        private float rangeAttackSpeed;
        private float rangeAttackDelay;
        private float splitTime;
        private float coolDown;
        private float splitSpeedUp;
        private float cameraZoom;
        private float goatDamage;
        private float goatLifeTime;
        private float poisonLifeTime;
        private float poisonSize;
        private float poisonDamage;

        /// <summary>
        /// With basic false every field keeps the float default 0; with true all twenty are set to
        /// 1. Example: new ArmyUpgradeEffect().Attack is 0, while new
        /// ArmyUpgradeEffect(true).Attack is 1.
        /// </summary>
        public ArmyUpgradeEffect(bool basic = false)
        {
            if (basic)
            {
                Attack = 1f;
                Defense = 1f;
                Speed = 1f;
                Gold = 1f;
                Xp = 1f;
                EnergyMax = 1f;
                EnergyRegeneration = 1f;
                EnergyReduce = 1f;
                RangeAttackPower = 1f;
                RangeAttackSpeed = 1f;
                RangeAttackDelay = 1f;
                CoolDown = 1f;
                SplitTime = 1f;
                SplitSpeedUp = 1f;
                CameraZoom = 1f;
                GoatDamage = 1f;
                GoatLifeTime = 1f;
                PoisonLifeTime = 1f;
                PoisonSize = 1f;
                PoisonDamage = 1f;
            }
            
        }

        /// <summary>
        /// Starts from a zero instance and copies all twenty values. Floats are value types, so
        /// later Add calls on the clone leave this instance unchanged, and the reverse also holds.
        /// </summary>
        public ArmyUpgradeEffect GetClone()
        {
            ArmyUpgradeEffect clone = new ArmyUpgradeEffect();
            clone.Attack = Attack;
            clone.Defense = Defense;
            clone.Speed = Speed;
            clone.Gold = Gold;
            clone.Xp = Xp;
            clone.EnergyMax = EnergyMax;
            clone.EnergyRegeneration = EnergyRegeneration;
            clone.EnergyReduce = EnergyReduce;
            clone.RangeAttackPower = RangeAttackPower;
            clone.RangeAttackSpeed = RangeAttackSpeed;
            clone.RangeAttackDelay = RangeAttackDelay;
            clone.CoolDown = CoolDown;
            clone.SplitTime = SplitTime;
            clone.SplitSpeedUp = SplitSpeedUp;
            clone.CameraZoom = CameraZoom;
            clone.GoatDamage = GoatDamage;
            clone.GoatLifeTime = GoatLifeTime;
            clone.PoisonLifeTime = PoisonLifeTime;
            clone.PoisonSize = PoisonSize;
            clone.PoisonDamage = PoisonDamage;
            return clone;
        }

        /// <summary>
        /// All twenty properties below are plain field wrappers without range checks, so any float,
        /// including negative values, is stored as given.
        /// </summary>
        public float Attack
        {
            get { return this.attack; }
            set { this.attack = value; }
        }

        public float Defense
        {
            get { return this.defense; }
            set { this.defense = value; }
        }

        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        public float Gold
        {
            get { return this.gold; }
            set { this.gold = value; }
        }

        public float Xp
        {
            get { return this.xp; }
            set { this.xp = value; }
        }

        public float EnergyMax
        {
            get { return this.energyMax; }
            set { this.energyMax = value; }
        }

        public float EnergyRegeneration
        {
            get { return this.energyRegeneration; }
            set { this.energyRegeneration = value; }
        }

        public float EnergyReduce
        {
            get { return this.energyReduce; }
            set { this.energyReduce = value; }
        }

        public float RangeAttackPower
        {
            get { return this.rangeAttackPower; }
            set { this.rangeAttackPower = value; }
        }

        public float CoolDown
        {
            get { return this.coolDown; }
            set { this.coolDown = value; }
        }

        public float SplitTime
        {
            get { return this.splitTime; }
            set { this.splitTime = value; }
        }

        public float RangeAttackDelay
        {
            get { return this.rangeAttackDelay; }
            set { this.rangeAttackDelay = value; }
        }

        public float RangeAttackSpeed
        {
            get { return this.rangeAttackSpeed; }
            set { this.rangeAttackSpeed = value; }
        }

        public float SplitSpeedUp
        {
            get { return this.splitSpeedUp; }
            set { this.splitSpeedUp = value; }
        }

        public float CameraZoom
        {
            get { return this.cameraZoom; }
            set { this.cameraZoom = value; }
        }

        public float GoatDamage
        {
            get { return this.goatDamage; }
            set { this.goatDamage = value; }
        }

        public float GoatLifeTime
        {
            get { return this.goatLifeTime; }
            set { this.goatLifeTime = value; }
        }

        public float PoisonLifeTime
        {
            get { return this.poisonLifeTime; }
            set { this.poisonLifeTime = value; }
        }

        public float PoisonSize
        {
            get { return this.poisonSize; }
            set { this.poisonSize = value; }
        }

        public float PoisonDamage
        {
            get { return this.poisonDamage; }
            set { this.poisonDamage = value; }
        }

        /// <summary>
        /// Adds each of the twenty values of effects into this instance in place and does not
        /// modify effects itself. Example: a zero instance, after adding Attack 0.1 and then Attack
        /// 0.2, holds about 0.3, while a basic instance would hold about 1.3. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public void Add(ArmyUpgradeEffect effects)
        {
            this.Attack += effects.Attack;
            this.Defense += effects.Defense;
            this.Speed += effects.Speed;
            this.Gold += effects.Gold;
            this.Xp += effects.Xp;
            this.EnergyMax += effects.EnergyMax;
            this.EnergyRegeneration += effects.EnergyRegeneration;
            this.EnergyReduce += effects.EnergyReduce;
            this.RangeAttackPower += effects.RangeAttackPower;
            this.RangeAttackSpeed += effects.RangeAttackSpeed;
            this.RangeAttackDelay += effects.RangeAttackDelay;
            this.CoolDown += effects.CoolDown;
            this.SplitTime += effects.SplitTime;
            this.SplitSpeedUp += effects.SplitSpeedUp;
            this.CameraZoom += effects.CameraZoom;
            this.GoatDamage += effects.GoatDamage;
            this.GoatLifeTime += effects.GoatLifeTime;
            this.PoisonLifeTime += effects.PoisonLifeTime;
            this.PoisonSize += effects.PoisonSize;
            this.PoisonDamage += effects.PoisonDamage;
        }

        /// <summary>
        /// Keys match the property names exactly, which DeserializeFromHashtable depends on. Each
        /// value is stored as a boxed float, the type the reader unboxes.
        /// </summary>
        public Hashtable SerializeToHashtable()
        {
            Hashtable ht = new Hashtable();

            ht.Add("Attack", Attack);
            ht.Add("Defense", Defense);
            ht.Add("Speed", Speed);
            ht.Add("Gold", Gold);
            ht.Add("Xp", Xp);
            ht.Add("EnergyMax", EnergyMax);
            ht.Add("EnergyRegeneration", EnergyRegeneration);
            ht.Add("EnergyReduce", EnergyReduce);
            ht.Add("RangeAttackPower", RangeAttackPower);
            ht.Add("RangeAttackSpeed", RangeAttackSpeed);
            ht.Add("RangeAttackDelay", RangeAttackDelay);
            ht.Add("CoolDown", CoolDown);
            ht.Add("SplitTime", SplitTime);
            ht.Add("SplitSpeedUp", SplitSpeedUp);
            ht.Add("CameraZoom", CameraZoom);
            ht.Add("GoatDamage", GoatDamage);
            ht.Add("GoatLifeTime", GoatLifeTime);
            ht.Add("PoisonLifeTime", PoisonLifeTime);
            ht.Add("PoisonSize", PoisonSize);
            ht.Add("PoisonDamage", PoisonDamage);

            return ht;
        }

        /// <summary>
        /// Creates a new ArmyUpgradeEffect object from the provided hashtable. Properties not found within the hashtable
        /// will be set to their default value.
        /// </summary>
        /// <param name="ht">The hashtable which contains all necessary information to recreate the ArmyUpgradeEffect</param>
        /// <returns></returns>
        public static ArmyUpgradeEffect DeserializeFromHashtable(Hashtable ht)
        {
            // Starts from the basic instance, so a key missing from ht yields 1 rather than 0.
            // Each value that is found must be a boxed float, because unboxing a double or int
            // with (float) throws InvalidCastException.
            ArmyUpgradeEffect effects = new ArmyUpgradeEffect(true);
            // One variable is reused for every key; each cast is guarded by that key's own success
            // flag, so a value left over from an earlier key is never assigned.
            object value = null;
            bool success = GetCustomProperty(ht, "Attack", ref value);
            if (success)
                effects.Attack = (float) value;

            success = GetCustomProperty(ht, "Defense", ref value);
            if (success)
                effects.Defense = (float)value;

            success = GetCustomProperty(ht, "Speed", ref value);
            if (success)
                effects.Speed = (float)value;

            success = GetCustomProperty(ht, "Gold", ref value);
            if(success)
                effects.Gold = (float)value;

            success = GetCustomProperty(ht, "Xp", ref value);
            if(success)
                effects.Xp = (float)value;

            success = GetCustomProperty(ht, "EnergyMax", ref value);
            if (success)
                effects.EnergyMax = (float)value;

            success = GetCustomProperty(ht, "EnergyRegeneration", ref value);
            if (success)
                effects.EnergyRegeneration = (float)value;

            success = GetCustomProperty(ht, "EnergyReduce", ref value);
            if (success)
                effects.EnergyReduce = (float)value;

            success = GetCustomProperty(ht, "RangeAttackPower", ref value);
            if (success)
                effects.RangeAttackPower = (float)value;

            success = GetCustomProperty(ht, "RangeAttackSpeed", ref value);
            if (success)
                effects.RangeAttackSpeed = (float)value;

            success = GetCustomProperty(ht, "RangeAttackDelay", ref value);
            if (success)
                effects.RangeAttackDelay = (float)value;

            success = GetCustomProperty(ht, "CoolDown", ref value);
            // Assigning the backing field gives the same result as the CoolDown setter, which only
            // stores the value.
            if(success)
                effects.coolDown = (float)value;

            success = GetCustomProperty(ht, "SplitTime", ref value);
            if(success)
                effects.SplitTime = (float)value;

            success = GetCustomProperty(ht, "SplitSpeedUp", ref value);
            if(success)
                effects.SplitSpeedUp = (float)value;

            success = GetCustomProperty(ht, "CameraZoom", ref value);
            if(success)
                effects.CameraZoom = (float)value;

            success = GetCustomProperty(ht, "GoatDamage", ref value);
            if(success)
                effects.GoatDamage = (float)value;

            success = GetCustomProperty(ht, "GoatLifeTime", ref value);
            if(success)
                effects.GoatLifeTime = (float)value;

            success = GetCustomProperty(ht, "PoisonLifeTime", ref value);
            if(success)
                effects.PoisonLifeTime = (float)value;

            success = GetCustomProperty(ht, "PoisonSize", ref value);
            if(success)
                effects.PoisonSize = (float)value;

            success = GetCustomProperty(ht, "PoisonDamage", ref value);
            if(success)
                effects.PoisonDamage = (float)value;

            return effects;
        }

        /// <summary>
        /// Reads a value from a hashtable and writes it into a given object reference.
        /// </summary>
        /// <param name="ht">The hashtable.</param>
        /// <param name="name">The name of the key.</param>
        /// <param name="value">The object reference which AFTER this method has been called is filled with the value.</param>
        /// <returns>True if the value was found inside the hashtable, false if it wasn't found.</returns>
        private static bool GetCustomProperty(Hashtable ht, string name, ref object value)
        {
            // On a missing key TryGetValue sets value to null, so value alone cannot distinguish a
            // missing key from a stored null; callers rely on the return value.
            return ht.TryGetValue(name, out value);
        }

        /// <summary>
        /// Produces one "Name: value" line per field, each ending in a newline. The first nine
        /// labels have a space after the colon and the rest do not. Floats are formatted with the
        /// current culture, so the decimal separator can vary between machines.
        /// </summary>
        public override String ToString()
        {
            String toString = String.Empty;
            toString += "Attack: " + this.Attack + "\n";
            toString += "Defense: " + this.Defense + "\n";
            toString += "Speed: " + this.Speed + "\n";
            toString += "Gold: " + this.Gold + "\n";
            toString += "Xp: " + this.Xp + "\n";
            toString += "EnergyMax: " + this.EnergyMax + "\n";
            toString += "EnergyRegeneration: " + this.EnergyRegeneration + "\n";
            toString += "EnergyReduce: " + this.EnergyReduce + "\n";
            toString += "RangeAttackPower: " + this.RangeAttackPower + "\n";
            toString += "RangeAttackSpeed:" + this.RangeAttackSpeed + "\n";
            toString += "RangeAttackDelay:" + this.RangeAttackDelay + "\n";
            toString += "CoolDown:" + this.CoolDown + "\n";
            toString += "SplitTime:" + this.SplitTime + "\n";
            toString += "SplitSpeedUp:" + this.SplitSpeedUp + "\n";
            toString += "CameraZoom:" + this.CameraZoom + "\n";
            toString += "GoatDamage:" + this.GoatDamage + "\n";
            toString += "GoatLifeTime:" + this.GoatLifeTime + "\n";
            toString += "PoisonLifeTime:" + this.PoisonLifeTime + "\n";
            toString += "PoisonSize:" + this.PoisonSize + "\n";
            toString += "PoisonDamage:" + this.PoisonDamage + "\n";
            return toString;
        }
    }
}
