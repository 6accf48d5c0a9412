using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of one prefab, made with Instantiate and kept switched off under a holder until they are
/// handed out. An object handed out comes back through Free; with reclaimSwitchedOff also by being
/// switched off by its user (effects that end by themselves) once the frame it was handed out in
/// is over. Destroyed copies are dropped. When every copy is in use a new one is made.
/// </summary>
public class GameObjectPool
{
    private readonly GameObject prefab;
    private readonly Transform holder;
    private readonly bool reclaimSwitchedOff;
    private readonly List<GameObject> free = new List<GameObject>();
    private readonly Dictionary<GameObject, int> inUse = new Dictionary<GameObject, int>();

    public GameObjectPool(GameObject prefab, Transform holder, int initialAmount, bool reclaimSwitchedOff)
    {
        this.prefab = prefab;
        this.holder = holder;
        this.reclaimSwitchedOff = reclaimSwitchedOff;
        for (int i = 0; i < initialAmount; i++)
        {
            free.Add(CreateCopy());
        }
    }

    public bool Contains(GameObject pooledObject)
    {
        return inUse.ContainsKey(pooledObject) || free.Contains(pooledObject);
    }

    /// <summary>
    /// A switched-off copy for the caller to place and switch on.
    /// </summary>
    public GameObject Get()
    {
        if (reclaimSwitchedOff)
        {
            ReclaimSwitchedOff();
        }

        GameObject pooledObject = null;
        while (free.Count > 0 && pooledObject == null)
        {
            pooledObject = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
        }

        if (pooledObject == null)
        {
            pooledObject = CreateCopy();
        }

        inUse[pooledObject] = Time.frameCount;
        return pooledObject;
    }

    /// <summary>
    /// Switches the copy off and puts it back under the holder, ready to be handed out again.
    /// </summary>
    public void Free(GameObject pooledObject)
    {
        if (pooledObject == null)
        {
            return;
        }

        inUse.Remove(pooledObject);
        pooledObject.SetActive(false);
        pooledObject.transform.SetParent(holder, false);
        if (!free.Contains(pooledObject))
        {
            free.Add(pooledObject);
        }
    }

    private void ReclaimSwitchedOff()
    {
        List<GameObject> done = null;
        foreach (KeyValuePair<GameObject, int> entry in inUse)
        {
            bool destroyed = entry.Key == null;
            if (destroyed || (!entry.Key.activeSelf && entry.Value < Time.frameCount))
            {
                if (done == null)
                {
                    done = new List<GameObject>();
                }
                done.Add(entry.Key);
            }
        }

        if (done == null)
        {
            return;
        }

        foreach (GameObject pooledObject in done)
        {
            inUse.Remove(pooledObject);
            if (pooledObject != null)
            {
                Free(pooledObject);
            }
        }
    }

    private GameObject CreateCopy()
    {
        GameObject copy = Object.Instantiate(prefab);
        copy.name = prefab.name;
        copy.transform.SetParent(holder, false);
        copy.SetActive(false);
        return copy;
    }
}

/// <summary>
/// A scene pool's GameObjectPools, one per type, each made by createPool when first asked for (none
/// while createPool makes none). An object is freed into the pool that holds it.
/// </summary>
public class GameObjectPools<TType>
{
    private readonly Dictionary<TType, GameObjectPool> pools = new Dictionary<TType, GameObjectPool>();
    private readonly System.Func<TType, GameObjectPool> createPool;

    public GameObjectPools(System.Func<TType, GameObjectPool> createPool)
    {
        this.createPool = createPool;
    }

    public GameObjectPool Get(TType type)
    {
        GameObjectPool pool;
        if (!pools.TryGetValue(type, out pool))
        {
            pool = createPool(type);
            if (pool != null)
            {
                pools.Add(type, pool);
            }
        }
        return pool;
    }

    /// <summary>
    /// Returns the object to the pool that holds it; an object of no pool is switched off.
    /// </summary>
    public void Free(GameObject pooledObject)
    {
        foreach (GameObjectPool pool in pools.Values)
        {
            if (pool.Contains(pooledObject))
            {
                pool.Free(pooledObject);
                return;
            }
        }

        pooledObject.SetActive(false);
    }
}
