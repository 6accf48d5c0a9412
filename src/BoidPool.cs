using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's pool of units: soldiers of the three upgrade stages (in the order of
/// SwarmGroupController.SoldierUpgrade), the five heroes and the special units. GetPooledObject
/// hands out a switched-off unit; FreePooledObject takes a boid back.
/// </summary>
public class BoidPool : MonoBehaviour
{
    public enum PoolType
    {
        Soldier1,
        Soldier2,
        Soldier3,
        Hero1,
        Hero2,
        Hero3,
        Hero4,
        Hero5,
        Goat,
        Dragon,
        Ballista,
        Catapult,
    }

    [Serializable]
    public class PoolEntry
    {
        public PoolType Type;
        public GameObject Prefab;
        public int InitialAmount = 50;
    }

    public static BoidPool Instance;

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
    /// A switched-off unit of the type, or null when the scene has no prefab for it.
    /// </summary>
    public GameObject GetPooledObject(PoolType type)
    {
        GameObjectPool pool = pools.Get(type);
        if (pool == null)
        {
            Debug.LogWarning("BoidPool has no prefab for " + type);
            return null;
        }

        return pool.Get();
    }

    /// <summary>
    /// Switches the boid off and returns it to its pool; a boid of no pool is switched off.
    /// </summary>
    public void FreePooledObject(Boid boid)
    {
        if (boid == null)
        {
            return;
        }

        boid.IsCurrentlyInBoidPool = false;
        pools.Free(boid.gameObject);
    }

    private GameObjectPool CreatePool(PoolType type)
    {
        PoolEntry entry = Pools.Find(anEntry => anEntry.Type == type && anEntry.Prefab != null);
        return entry != null ? new GameObjectPool(entry.Prefab, transform, entry.InitialAmount, false) : null;
    }
}
