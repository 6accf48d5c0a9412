/*
 * Keeps at most one tornado effect and one explosion effect, both taken from FXPool. Each effect
 * is parented to this transform at its local origin with a given scale. The tornado appears on
 * activation at scale 1, and the explosion replaces it, scaled by the bomb radius. Effects go back
 * to the pool on enable, on replacement and on DestroyTerrorGoatExplosionFx.
 */
using UnityEngine;

public class TerrorGoatFx : MonoBehaviour
{
    private GameObject tornadoFx;
    private GameObject explosionFx;

    /// <summary>
    /// Returns any effects still held from an earlier use before this object is reused.
    /// </summary>
    private void OnEnable()
    {
        DestroyFx(tornadoFx);
        DestroyFx(explosionFx);
    }

    public void ShowTerrorGoatFx()
    {
        tornadoFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.TerrorGoatFx);

        SetFx(tornadoFx, 1.0f);
    }

    public void ShowTerrorGoatExplosionFx()
    {
        DestroyFx(tornadoFx);

        explosionFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.BombFx);

        SetFx(explosionFx, Balancing.Instance.HeroTerrorGoatBombRadius);
    }

    public void DestroyTerrorGoatExplosionFx()
    {
        DestroyFx(explosionFx);
    }

    private void SetFx(GameObject fxObject, float scaleFactor)
    {
        fxObject.transform.SetParent(transform);
        fxObject.transform.localPosition = Vector3.zero;
        fxObject.transform.localScale = Vector3.one * scaleFactor;
        fxObject.SetActive(true);
    }

    /// <summary>
    /// Clearing the matching field after freeing keeps a later call from returning the same pooled
    /// object twice.
    /// </summary>
    private void DestroyFx(GameObject fxObject)
    {
        if (fxObject != null) {
            FXPool.Instance.FreePooledObject(fxObject);
            if (fxObject == tornadoFx) tornadoFx = null;
            if (fxObject == explosionFx) explosionFx = null;
        }
    }
}
