/*
 * Shows and hides a swarm's visual effects by borrowing GameObjects from the shared FXPool and
 * giving them back. Each effect kind has its own field; most Set methods return any object already
 * held there, take a new one from the pool, parent it under one of the serialized anchors or the
 * component's own transform, and activate it. The matching Stop method returns the object and
 * nulls the field, so calling it again does nothing. Army grow, army shrink, shield and wild
 * strike effects end through Invoke calls that name their Stop methods as strings, and FreeAllFx
 * returns every tracked effect at once.
 */
using JalraRia.FX;
using JalraRia.ConquerObject;
using UnityEngine;
using PowerUpTypes;

#pragma warning disable 618 // Remove message

public class SwarmFX : MonoBehaviour
{
    /// <summary>
    /// Anchor for most swarm-attached effects; SwarmCenter takes the wild strike effect and
    /// SwarmUiTop the potion effect.
    /// </summary>
    [SerializeField] Transform FX;
    [SerializeField] Transform SwarmCenter;
    [SerializeField] Transform SwarmUiTop;

    /// <summary>
    /// Holds a pooled instance, not a prefab, and is returned to the pool like the other fields.
    /// </summary>
    GameObject lowEnergyFxPrefab;
    GameObject invincibleFx;
    GameObject protectionShieldFx;
    GameObject wildStrikeSpawnFx;
    GameObject lightningStrikeSpawnFx;
    /// <summary>
    /// Overwritten on each split and not among the objects FreeAllFx returns.
    /// </summary>
    GameObject splitFx;
    GameObject armyGrowFx;
    GameObject armyShrinkFx;
    GameObject powerUpFx;
    GameObject potionFx;
    GameObject heroicWorkAttitudeFx;
    GameObject doubleTroubleFx;
    GameObject terrorGoatHitFx;


    public void SetPowerUpFx(PowerUp.PowerUpType powerUpType, int swarmStrength, float duration)
    {
        // The previous power-up effect is returned first, so only one is shown at a time; types
        // other than the two handled cases leave powerUpFx null and show nothing.
        StopPowerUpFx();

        switch (powerUpType)
        {
            case PowerUp.PowerUpType.BoidMagnet:
                powerUpFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.BoidMagnetFx);
                break;
            case PowerUp.PowerUpType.PowerStar:

                // The strength picks one of three pooled variants, and emission is started with
                // the duration before the object is parented and activated.
                powerUpFx = GetPowerStarFxByLevel(swarmStrength);

                if (powerUpFx != null)
                {
                    PowerStarFx fx = powerUpFx.GetComponent<PowerStarFx>();
                    if (fx != null)
                    {
                        fx.StartEmission(duration);
                    }
                }


                break;
        }

        if (powerUpFx != null)
        {
            // This effect is parented to the component's own transform rather than the FX anchor,
            // at 0.4 scale.
            powerUpFx.transform.SetParent(transform);
            powerUpFx.transform.localPosition = Vector3.zero;
            powerUpFx.transform.localScale = Vector3.one * 0.4f;

            powerUpFx.SetActive(true);
        }
    }

    public void SetArmyGrowFx()
    {
        // Cancelling the pending timed stop before freeing means a repeated call restarts the full
        // 2-second lifetime instead of being cut short by the earlier Invoke.
        CancelInvoke("StopArmyGrowFx");
        StopArmyGrowFx();
        armyGrowFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArmyGrowFx);

        if (armyGrowFx != null)
        {
            armyGrowFx.transform.SetParent(FX.transform);
            armyGrowFx.transform.localPosition = Vector3.zero;
            armyGrowFx.transform.localScale = Vector3.one * 0.4f;

            armyGrowFx.SetActive(true);


            // Invoke finds StopArmyGrowFx by its string name, so renaming that method leaves the
            // effect running.
            Invoke("StopArmyGrowFx", 2);
        }
    }

    public void SetArmyShrinkFx(int swarmStrength)
    {
        CancelInvoke("StopArmyShrinkFx");
        StopArmyShrinkFx();
        armyShrinkFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArmyShrinkFx);

        if (armyShrinkFx != null)
        {
            armyShrinkFx.transform.SetParent(FX.transform);
            armyShrinkFx.transform.localPosition = Vector3.zero;
            // The scale comes from Helpers.FXLinear using the swarm strength and the fixed values
            // 1, 10, 2 and 2.8.
            armyShrinkFx.transform.localScale = Vector3.one * (Helpers.FXLinear(swarmStrength, 1f, 10f, 2f, 2.8f));

            armyShrinkFx.SetActive(true);

            Invoke("StopArmyShrinkFx", 2);
        }
    }

    public void SetSplitFx(Vector3 pos, Quaternion quaternion)
    {
        // Placed in world space at the given pose and never reparented, so it stays where the
        // split happened.
        splitFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.SplitFx);

        if (splitFx != null)
        {
            splitFx.transform.position = pos;
            splitFx.transform.rotation = quaternion;

            splitFx.SetActive(true);
        }
    }

    /// <summary>
    /// Deactivation goes through this same method with false, which returns the held object to the
    /// pool.
    /// </summary>
    public void SetInvincibleFX(bool isActive)
    {
        if (isActive)
        {
            invincibleFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.InvincibleFX);

            if (invincibleFx != null)
            {
                invincibleFx.transform.SetParent(FX.transform);
                invincibleFx.transform.localPosition = Vector3.zero;
                invincibleFx.transform.localScale = Vector3.one;

                invincibleFx.SetActive(true);
            }
        }
        else
        {
            if (invincibleFx != null)
            {
                // The field is cleared after freeing, so a later free in FreeAllFx does not return
                // the same object again.
                FXPool.Instance.FreePooledObject(invincibleFx);
                invincibleFx = null;
            }
        }
    }

    public void SetLowEnergyFX(bool isActive)
    {
        if (isActive)
        {
            // The low-energy effect is reused while its field is set; the free branch clears it,
            // so a reactivation takes a fresh object from the pool.
            if (lowEnergyFxPrefab == null)
            {
                lowEnergyFxPrefab = FXPool.Instance.GetPooledObject(FXPool.PoolType.LowEnergyFX);
            }

            if (lowEnergyFxPrefab != null)
            {
                lowEnergyFxPrefab.transform.SetParent(FX.transform);
                lowEnergyFxPrefab.transform.localPosition = Vector3.zero;
                lowEnergyFxPrefab.transform.localScale = Vector3.one;

                lowEnergyFxPrefab.SetActive(true);
            }
        }
        else
        {
            if (lowEnergyFxPrefab != null)
            {
                FXPool.Instance.FreePooledObject(lowEnergyFxPrefab);
                lowEnergyFxPrefab = null;
            }
        }
    }

    public void SetHeroSkillFx(Enums.EffectType effectType, bool hasHero, bool isFullUpgrade, float duration = 0)
    {
        switch (effectType)
        {
            case Enums.EffectType.LightningStrike:
                // Taken only when the swarm has a hero; no timed stop is scheduled, so this object
                // is returned only by FreeAllFx.
                if (hasHero)
                {
                    lightningStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrikeSpawn);

                    if (lightningStrikeSpawnFx != null)
                    {
                        lightningStrikeSpawnFx.transform.SetParent(FX.transform);
                        lightningStrikeSpawnFx.transform.localPosition = Vector3.zero;
                        lightningStrikeSpawnFx.transform.localScale = Vector3.one;

                        lightningStrikeSpawnFx.SetActive(true);
                    }
                }
                break;
            case Enums.EffectType.ProtectiveShield:
                // A shield still showing is returned and its pending stop cancelled first, so the
                // new duration starts fresh.
                if (protectionShieldFx != null)
                {
                    CancelInvoke("StopShildFx");
                    StopShildFx();
                }

                // A full upgrade selects the level-2 pool entry, otherwise level 1; the wild
                // strike case below follows the same rule.
                if (isFullUpgrade)
                {
                    protectionShieldFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_ProtectiveShield_2);
                }
                else
                {
                    protectionShieldFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_ProtectiveShield_1);
                }

                if (protectionShieldFx != null)
                {
                    protectionShieldFx.transform.SetParent(FX);
                    protectionShieldFx.transform.localPosition = Vector3.zero;
                    protectionShieldFx.transform.localScale = Vector3.one;

                    protectionShieldFx.SetActive(true);
                }
                // Scheduled even when the pool returned nothing; StopShildFx then finds a null
                // field and does nothing.
                Invoke("StopShildFx", duration);

                break;
            case Enums.EffectType.WildStrike:
                CancelInvoke("StopWildStrikeFx");
                StopWildStrikeFx();
                if (isFullUpgrade)
                {
                    wildStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_WildStrike_2);
                }
                else
                {
                    wildStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_WildStrike_1);
                }


                if (wildStrikeSpawnFx != null)
                {
                    // Parented under SwarmCenter rather than FX, unlike the other hero effects.
                    wildStrikeSpawnFx.transform.SetParent(SwarmCenter);
                    wildStrikeSpawnFx.transform.localPosition = Vector3.zero;
                    wildStrikeSpawnFx.transform.localScale = Vector3.one;

                    wildStrikeSpawnFx.SetActive(true);
                }

                // The earlier timed stop was cancelled above, so an older Invoke cannot free a
                // newer wild strike effect early.
                Invoke("StopWildStrikeFx", duration);


                break;
        }
    }

    public void SetPotionFx(Color color)
    {
        if (potionFx != null)
        {
            StopPotionFx();
        }
        potionFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.PotionFx);
        if (potionFx != null)
        {
            // Reading SpriteRenderer.material in Unity gives each renderer its own material
            // instance, so the colour set here does not change the shared material.
            SpriteRenderer[] l = potionFx.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer r in l)
            {
                r.material.SetColor("_ActivePotionColor", color);
            }

            // Positioned and scaled in SwarmUiTop's local units: 105 up and stretched to 100 by
            // 150.
            potionFx.transform.SetParent(SwarmUiTop);
            potionFx.transform.localPosition = new Vector3(0,105,0);
            potionFx.transform.localEulerAngles = Vector3.zero;
            potionFx.transform.localScale = new Vector3(1, 1.5f, 1) * 100;
            potionFx.SetActive(true);
        }
    }

    public void SetHeroicWorkAttitudeFx()
    {
        // Replaces any current effect; no timed stop is set, so it lasts until
        // StopHeroicWorkAttitudeFx or FreeAllFx is called.
        if (heroicWorkAttitudeFx != null)
        {
            StopHeroicWorkAttitudeFx();
        }
        heroicWorkAttitudeFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroicWorkAttitudeFx);
        if (heroicWorkAttitudeFx != null)
        {
            heroicWorkAttitudeFx.transform.SetParent(FX.transform);
            heroicWorkAttitudeFx.transform.localPosition = Vector3.zero;
            heroicWorkAttitudeFx.transform.localScale = Vector3.one;

            heroicWorkAttitudeFx.SetActive(true);
        }
    }

    public void SetDoubleTroubleFx()
    {
        // Same lifetime rule as the heroic work attitude effect: only StopDoubleTroubleFx or
        // FreeAllFx end it.
        if (doubleTroubleFx != null)
        {
            StopDoubleTroubleFx();
        }
        doubleTroubleFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.DoubleTroubleFx);
        if (doubleTroubleFx != null)
        {
            doubleTroubleFx.transform.SetParent(FX.transform);
            doubleTroubleFx.transform.localPosition = Vector3.zero;
            doubleTroubleFx.transform.localScale = Vector3.one;

            doubleTroubleFx.SetActive(true);
        }
    }

    public void SetTerrorGoatHitFx(Vector3 position)
    {
        // A new hit replaces the previous one; nothing schedules a stop, so the effect stays out
        // until the next hit, StopTerrorGoatHitFx or FreeAllFx.
        if (terrorGoatHitFx != null)
        {
            StopTerrorGoatHitFx();
        }
        terrorGoatHitFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.TerrorGoatHitFx);
        if (terrorGoatHitFx != null)
        {
            // Set at a world position without reparenting, unlike the swarm-attached effects.
            terrorGoatHitFx.transform.position = position;
            terrorGoatHitFx.transform.localScale = Vector3.one;
            
            terrorGoatHitFx.SetActive(true);
        }
    }

    public void FreeAllFx()
    {
        // With no pool instance the method returns at once and every field keeps its object.
        if (FXPool.Instance == null)
        {
            return;
        }
        if (lowEnergyFxPrefab != null)
        {
            FXPool.Instance.FreePooledObject(lowEnergyFxPrefab);
            lowEnergyFxPrefab = null;
        }

        if (invincibleFx != null)
        {
            FXPool.Instance.FreePooledObject(invincibleFx);
            invincibleFx = null;
        }

        if (lightningStrikeSpawnFx != null)
        {
            FXPool.Instance.FreePooledObject(lightningStrikeSpawnFx);
            lightningStrikeSpawnFx = null;
        }

        // Pending Invoke calls are not cancelled here; because every Stop method checks for null,
        // a timed stop that fires after this finds nothing to free.
        StopWildStrikeFx();
        StopShildFx();
        StopArmyGrowFx();
        StopArmyShrinkFx();
        StopPowerUpFx();
        StopPotionFx();
        StopHeroicWorkAttitudeFx();
        StopDoubleTroubleFx();
        StopTerrorGoatHitFx();
    }

    GameObject GetPowerStarFxByLevel(int level)
    {

        // The level is shifted by one before banding: strength 0 to 3 maps to PowerStarFxTill4, 4
        // to 6 to PowerStarFxTill7, and 7 or more to PowerStarFxTillMax.
        level++;
        FXPool.PoolType poolType = FXPool.PoolType.PowerStarFxTillMax;

        if (level > 7)
        {
            poolType = FXPool.PoolType.PowerStarFxTillMax;
        }
        else if (level > 4)
        {
            poolType = FXPool.PoolType.PowerStarFxTill7;
        }
        else
        {
            poolType = FXPool.PoolType.PowerStarFxTill4;
        }



        return FXPool.Instance.GetPooledObject(poolType);
    }

    /// <summary>
    /// Called by name through Invoke in SetHeroSkillFx, so the name must match the string used
    /// there.
    /// </summary>
    void StopShildFx()
    {
        if (protectionShieldFx != null)
        {
            FXPool.Instance.FreePooledObject(protectionShieldFx);
            protectionShieldFx = null;
        }
    }

    void StopWildStrikeFx()
    {
        if (wildStrikeSpawnFx != null)
        {
            FXPool.Instance.FreePooledObject(wildStrikeSpawnFx);
            wildStrikeSpawnFx = null;
        }
    }

    void StopArmyGrowFx()
    {
        if (armyGrowFx != null)
        {
            FXPool.Instance.FreePooledObject(armyGrowFx);
            armyGrowFx = null;
        }
    }

    void StopArmyShrinkFx()
    {
        if (armyShrinkFx != null)
        {
            FXPool.Instance.FreePooledObject(armyShrinkFx);
            armyShrinkFx = null;
        }
    }

    void StopPowerUpFx()
    {
        if (powerUpFx != null)
        {
            FXPool.Instance.FreePooledObject(powerUpFx);
            powerUpFx = null;
        }
    }

    /// <summary>
    /// Public so other code can end the potion effect; it does nothing once the field is null.
    /// </summary>
    public void StopPotionFx()
    {
        if (potionFx != null)
        {
            FXPool.Instance.FreePooledObject(potionFx);
            potionFx = null;
        }
    }
    public void StopDoubleTroubleFx()
    {
        if (doubleTroubleFx != null)
        {
            FXPool.Instance.FreePooledObject(doubleTroubleFx);
            doubleTroubleFx = null;
        }
    }

    public void StopTerrorGoatHitFx()
    {
        if (terrorGoatHitFx != null)
        {
            FXPool.Instance.FreePooledObject(terrorGoatHitFx);
            terrorGoatHitFx = null;
        }
    }

    public void StopHeroicWorkAttitudeFx()
    {
        if (heroicWorkAttitudeFx != null)
        {
            FXPool.Instance.FreePooledObject(heroicWorkAttitudeFx);
            heroicWorkAttitudeFx = null;
        }
    }
}
