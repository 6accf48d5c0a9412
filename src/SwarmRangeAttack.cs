/*
 * Turns a swarm strength level into range attack numbers by reading tuning values from the
 * Balancing singleton. The radius grows linearly with strength. Hit damage and energy damage come
 * from per-level tables scaled by a hit intensity factor, and hit damage is also scaled by the
 * army upgrade's RangeAttackPower.
 */
using UnityEngine;


//Class holds information about range attacks of an swarm. It can be used to calculate the damage and attack range in dependency of the swarm's strength.
public class SwarmRangeAttack : MonoBehaviour 
{
    /// <summary>
    /// Example: with BaseRadius 2 and RadiusSteps 0.5, strength 4 gives 2 + 0.5 * 4 = 4.
    /// </summary>
    public float GetRangeAttackRadius(int swarmStrength)
    {
        float result;
        if (swarmStrength == 10)
        {
            result = Balancing.Instance.BaseRadius + Balancing.Instance.RadiusSteps*swarmStrength;
        } else
        {
            result = Balancing.Instance.BaseRadius + Balancing.Instance.RadiusSteps * swarmStrength;
        }

        return result;
    }

    public float GetRangeAttackDamage(int swarmStrength, ArmyUpgradeEffect armyUpgrade)
    {
        // Uses a regular hit, which leaves the intensity factor at 1; the int result is widened to
        // float.
        return GetRangeAttackDamage(swarmStrength, Balancing.HitIntensity.Regular, armyUpgrade);
    }

    public int GetRangeAttackDamage(int swarmStrength, Balancing.HitIntensity hitIntensity, ArmyUpgradeEffect armyUpgrade)
    {
        // Regular hits keep the factor 1; only Weak and Critical read a factor from Balancing.
        float hitIntensityModifikator = 1;

        if (hitIntensity == Balancing.HitIntensity.Weak)
        {
            hitIntensityModifikator = Balancing.Instance.WeakHitFactor;
        }
        else if (hitIntensity == Balancing.HitIntensity.Critical)
        {
            hitIntensityModifikator = Balancing.Instance.CriticalHitFactor;
        }
        // For strengths up to 10, the table entry at the strength index is used with the intensity
        // factor; above 10, the level-9 entry is used without it. Example: entry 10, critical
        // factor 1.5 and upgrade power 1.2 give RoundToInt(18) = 18.
        return Mathf.RoundToInt(swarmStrength <= 10 ? Balancing.Instance.BaseDamageByLevel[swarmStrength] * hitIntensityModifikator * armyUpgrade.RangeAttackPower : Balancing.Instance.BaseDamageByLevel[9] * armyUpgrade.RangeAttackPower);
    }

    public float GetRangeAttackEnergyDamage(int swarmStrength, Balancing.HitIntensity hitIntensity)
    {
        float hitIntensityModifikator = 1;

        if (hitIntensity == Balancing.HitIntensity.Weak)
        {
            hitIntensityModifikator = Balancing.Instance.WeakHitFactor;
        }
        else if (hitIntensity == Balancing.HitIntensity.Critical)
        {
            hitIntensityModifikator = Balancing.Instance.CriticalHitFactor;
        }
        // This is the same table lookup as the hit damage but without upgrade scaling or rounding,
        // and here the intensity factor also applies to the level-9 fallback.
        return (swarmStrength <= 10 ? Balancing.Instance.EnergyDamageByLevel[swarmStrength] : Balancing.Instance.EnergyDamageByLevel[9]) * hitIntensityModifikator;
    }
}
