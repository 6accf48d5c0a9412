using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's pool of visual effects: one pool per effect type, filled from the prefabs set in
/// Pools. GetPooledObject hands out a switched-off effect for the caller to place and switch on;
/// FreePooledObject takes it back, and an effect that switches itself off when it ends is taken
/// back by itself.
/// </summary>
public class FXPool : MonoBehaviour
{
    public enum PoolType
    {
        ArmyGrowFx,
        ArmyShrinkFx,
        ArrowFireFX_1,
        ArrowFireFX_2,
        ArrowHitFX_1,
        ArrowHitFX_2,
        BoidMagnetFx,
        BombFx,
        BreakableSkillFx,
        DeathCloudFx,
        DoubleTroubleFx,
        FireballDown,
        FireballUp,
        ForgeTapFx,
        HeroFX_LightningStrikeSpawn,
        HeroFX_LightningStrike_1,
        HeroFX_LightningStrike_2,
        HeroFX_ProtectiveShield_1,
        HeroFX_ProtectiveShield_2,
        HeroFX_WildStrike_1,
        HeroFX_WildStrike_2,
        HeroicWorkAttitudeFx,
        HexMapToNextPlayerStartFx,
        HexMapToOwnPlayerEnergyFx,
        HexMapToOwnPlayerFinishFx,
        HexMapToRubyBarFx,
        InvincibleFX,
        LowEnergyFX,
        PotionFx,
        PowerStarFxTill4,
        PowerStarFxTill7,
        PowerStarFxTillMax,
        SkillButtonDissolveFx,
        SkillHealthFx,
        SplitFx,
        TerrorGoatFx,
        TerrorGoatHitFx,
    }

    [Serializable]
    public class PoolEntry
    {
        public PoolType Type;
        public GameObject Prefab;
        public int InitialAmount = 5;
    }

    public static FXPool Instance;

    public List<PoolEntry> Pools = new List<PoolEntry>();

    private GameObjectPools<PoolType> pools;

    void Awake()
    {
        Instance = this;
        pools = new GameObjectPools<PoolType>(CreatePool);
        foreach (PoolEntry entry in Pools)
        {
            pools.Get(entry.Type);
        }
    }

    /// <summary>
    /// A switched-off effect of the type, or null when the scene has no prefab for it.
    /// </summary>
    public GameObject GetPooledObject(PoolType type)
    {
        GameObjectPool pool = pools.Get(type);
        if (pool == null)
        {
            Debug.LogWarning("FXPool has no prefab for " + type);
            return null;
        }

        return pool.Get();
    }

    /// <summary>
    /// Switches the effect off and returns it to its pool; an object of no pool is switched off.
    /// </summary>
    public void FreePooledObject(GameObject pooledObject)
    {
        if (pooledObject == null)
        {
            return;
        }

        pools.Free(pooledObject);
    }

    private GameObjectPool CreatePool(PoolType type)
    {
        PoolEntry entry = Pools.Find(anEntry => anEntry.Type == type && anEntry.Prefab != null);
        return entry != null ? new GameObjectPool(entry.Prefab, transform, entry.InitialAmount, true) : null;
    }
}
