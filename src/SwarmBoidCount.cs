/*
 * Drives an Image's fill amount toward a boid ratio; Awake caches the Image, and each SetBoidCount
 * call kills the running tween and starts a new one from the current fill.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SwarmBoidCount : MonoBehaviour
{
    Image boidCountFillSprite;
    Tweener boidCountTweener;
    float tempFillAmount;

    public void SetBoidCount(int boidCount, int maxBoidCount)
    {
        KillTween();

        if(boidCountFillSprite != null)
        {
            tempFillAmount = boidCountFillSprite.fillAmount;
        }

        // Example: 30 of 60 boids tweens the fill from its current value to 0.5 over one second.
        boidCountTweener = DOTween.To(() => tempFillAmount, SetBoidCountSprite, Mathf.Clamp((float)boidCount / maxBoidCount, 0, 1), 1);
    }

    void Awake()
    {
        boidCountFillSprite = GetComponent<Image>();
    }

    void SetBoidCountSprite(float fillAmount)
    {
        boidCountFillSprite.fillAmount = fillAmount;
    }

    void KillTween()
    {
        if (boidCountTweener != null)
        {
            boidCountTweener.Kill();
        }
    }
}
