using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes the camera it sits on: ImpactShake moves it by random offsets that fade out over the
/// duration, then puts it back where it was.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance;

    [SerializeField]
    private float impactDuration = 0.4f;

    [SerializeField]
    private float impactAmplitude = 1.5f;

    private Coroutine shakeRoutine;
    private Vector3 restPosition;

    void Awake()
    {
        Instance = this;
    }

    public void ImpactShake()
    {
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            transform.localPosition = restPosition;
        }
        shakeRoutine = StartCoroutine(Shake(impactDuration, impactAmplitude));
    }

    private IEnumerator Shake(float duration, float amplitude)
    {
        restPosition = transform.localPosition;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            float strength = amplitude * (1f - elapsed / duration);
            transform.localPosition = restPosition + Random.insideUnitSphere * strength;
            yield return null;
            elapsed += Time.deltaTime;
        }

        transform.localPosition = restPosition;
        shakeRoutine = null;
    }
}
