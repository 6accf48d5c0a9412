/*
 * Draws the ground marker under a swarm: it turns with the swarm, takes the swarm's color, scales
 * with its radius, and flickers while the swarm is Invincible or PowerStar. SetSwarmBottomSprite
 * passes the radius to UpdateColliderSize, which kills running scale tweens, resets the arrows
 * and, through Invoke, starts ScaleToTargetSize 0.1 s later; that method tweens the transform and
 * shows growing or shrinking arrows, and CompleteScaleTween snaps to the target when the time is
 * up. Alpha and color setters all call SetSubSwarmState again, so the last stored state is
 * reapplied. Flicker and Normal alpha wait until SetSwarmBottomColor has been called once.
 */
using UnityEngine;
using DG.Tweening;

public class SwarmBottom : MonoBehaviour
{
    [SerializeField]
    SwarmController parentSwarm = null;

    [SerializeField]
    SpriteRenderer directionSprite = null;

    [SerializeField]
    SpriteRenderer circleSprite = null;

    [SerializeField]
    GameObject scaleUpArrowParent = null;

    [SerializeField]
    SpriteRenderer[] scaleUpSpriteRenderers = null;

    [SerializeField]
    GameObject scaleDownArrowParent = null;

    [SerializeField]
    SpriteRenderer[] scaleDownSpriteRenderers = null;

    [SerializeField]
    float flickerEndAlpha = 0.2f;

    [SerializeField]
    float flickerSpeed = 0.3f;

    Tweener scaleTween;
    Tweener scaleUpTween;
    Tweener scaleUpAlphaTween;
    Tweener scaleDownTween;
    Tweener scaleDownAlphaTween;

    /// <summary>
    /// Holds either the short fade-in or the yoyo loop that follows it, so SetSubSwarmState can
    /// kill whichever is running.
    /// </summary>
    public Tweener invincibleTween;
    float flickerTweenTempAlpha;
    /// <summary>
    /// Set from the start of a flicker until ResetAlpha; OnEnable also clears it.
    /// </summary>
    bool flickerTweenIsActive;

    Vector3 newRotation;
    float swarmAlpha = 1;
    Color swarmColor;
    bool isInitColor;
    SwarmController.SubSwarmState subSwarmState;

    bool scaleUp;
    float currentScale;
    float targetScale;
    float lastRadius;
    float arrowUpParentInitScale;
    float arrowDownParentInitScale;
    bool showScaleDownArrows;

    float scaleTweenTime = 0.8f;

    public void SetSwarmAlpha(float alpha)
    {
        swarmAlpha = alpha;
        SetSubSwarmState(subSwarmState);
    }

    public void HideSwarm()
    {
        swarmAlpha = 0.2f;
        SetSubSwarmState(subSwarmState);
    }

    public void ShowSwarm()
    {
        swarmAlpha = 1;
        SetSubSwarmState(subSwarmState);
    }

    public void SetSubSwarmState(SwarmController.SubSwarmState currentSubSwarmState)
    {
        subSwarmState = currentSubSwarmState;

        if (currentSubSwarmState == SwarmController.SubSwarmState.Invincible || currentSubSwarmState == SwarmController.SubSwarmState.PowerStar)
        {
            // Before the first color call no flicker starts; SetSwarmBottomColor re-enters this
            // method and starts it then.
            if (isInitColor == false)
            {
                return;
            }

            // A running flicker is not restarted, so repeated invincible calls keep a single tween
            // chain.
            if (flickerTweenIsActive == true)
            {
                return;
            }

            flickerTweenIsActive = true;
            flickerTweenTempAlpha = swarmAlpha;
            // Fades from the stored swarm alpha up to 1 over 0.1 s before LoopTargetAlpha takes
            // over.
            invincibleTween = DOTween.To(() => flickerTweenTempAlpha, SetTargetAlpha, 1.0f, 0.1f).OnComplete(LoopTargetAlpha);
        }
        else
        {
            // Leaving the flicker states kills the tween and, if a flicker had started, lets
            // ResetAlpha restore alpha based on whether the swarm is hidden in trees.
            if (invincibleTween != null)
            {
                invincibleTween.Kill();

                if (flickerTweenIsActive == true)
                {
                    ResetAlpha();
                }
            }

            // Plain alpha is applied only in Normal state; other states without flicker leave the
            // sprites as they are.
            if (flickerTweenIsActive == false && isInitColor == true && currentSubSwarmState == SwarmController.SubSwarmState.Normal)
            {
                SetTargetAlpha(swarmAlpha);
            }
        }
    }

    public void SetSwarmBottomSprite(float radius)
    {
        UpdateColliderSize(radius);
    }

    public void SetSwarmBottomRotation(Vector3 targetRotation)
    {
        // Lays the sprite flat and maps the swarm's yaw to a z spin; for example yaw 30 gives z =
        // 360 − 210 = 150.
        newRotation.x = 90;
        newRotation.y = 0;
        newRotation.z = 360 - (targetRotation.y + 180);
        transform.localEulerAngles = newRotation;
    }

    public void SetSwarmBottomColor(Color color)
    {
        swarmColor = color;
        directionSprite.color = swarmColor;
        circleSprite.color = swarmColor;
        // Both the flicker path and the Normal alpha path in SetSubSwarmState wait for this flag.
        isInitColor = true;
        SetSubSwarmState(subSwarmState);
    }

    void Awake()
    {
        // Keeps the arrows' starting scale so ResetArrows can restore it after each animation.
        arrowUpParentInitScale = scaleUpArrowParent.transform.localScale.x;
        arrowDownParentInitScale = scaleDownArrowParent.transform.localScale.x;
        scaleUpSpriteRenderers = scaleUpArrowParent.GetComponentsInChildren<SpriteRenderer>();
        scaleDownSpriteRenderers = scaleDownArrowParent.GetComponentsInChildren<SpriteRenderer>();
    }

    void OnEnable()
    {
        // -1 marks that no radius has arrived yet, so the first radius differs from it and shows
        // no shrink arrows.
        lastRadius = -1;
        flickerTweenIsActive = false;
    }

    void UpdateColliderSize(float radius)
    {
        // An unchanged radius returns early, so the running animation continues.
        if (lastRadius == radius)
        {
            return;
        }

        showScaleDownArrows = lastRadius != -1;
        lastRadius = radius;
        // Cancels pending Invoke calls and kills all five tweens so an older animation cannot
        // overwrite the new target.
        CancelInvoke("ScaleToTargetSize");
        CancelInvoke("CompleteScaleTween");

        if (scaleTween != null)
        {
            scaleTween.Kill();
        }

        if (scaleUpTween != null)
        {
            scaleUpTween.Kill();
        }

        if (scaleUpAlphaTween != null)
        {
            scaleUpAlphaTween.Kill();
        }

        if (scaleDownTween != null)
        {
            scaleDownTween.Kill();
        }

        if (scaleDownAlphaTween != null)
        {
            scaleDownAlphaTween.Kill();
        }

        ResetArrows();
        currentScale = transform.localScale.x;
        // Scale is 0.04 per unit of radius, with the radius floored at 0.1: radius 25 gives 1.0,
        // and radius 0 gives 0.004.
        targetScale = Mathf.Max(0.1f, radius) * 0.04f;
        scaleUp = currentScale < targetScale;
        Invoke("ScaleToTargetSize", 0.1f);
    }

    void ScaleToTargetSize()
    {
        float scaleTime = scaleTweenTime;
        Ease ease = Ease.OutBack;
        SwarmController.SwarmState swarmState = parentSwarm.CurrentSwarmState;

        // Growing takes 0.8 s with OutBack overshoot; shrinking is linear and takes 2 s while the
        // parent swarm is Split, 3 s otherwise.
        if (scaleUp == false)
        {
            if (swarmState == SwarmController.SwarmState.Split)
            {
                scaleTime = 2;
            }
            else
            {
                scaleTime = 3;
            }

            ease = Ease.Linear;
        }

        scaleTween = DOTween.To(SetTargetSize, currentScale, targetScale, scaleTime).SetId("SetTargetSize").SetEase(ease);

        if (scaleUp == true)
        {
            scaleUpArrowParent.SetActive(true);
            // Up arrows grow to scale 12 while fading to alpha 0 over the same time as the body.
            scaleUpTween = DOTween.To(SetTargetUpScale, scaleUpArrowParent.transform.localScale.x, 12, scaleTime);
            // The start alpha is read from the first renderer only, so the array needs at least
            // one entry; all renderers then receive the same value.
            scaleUpAlphaTween = DOTween.To(SetTargetUpAlpha, scaleUpSpriteRenderers[0].color.a, 0, scaleTime);
        }
        else
        {
            if (showScaleDownArrows == true)
            {
                scaleDownArrowParent.SetActive(true);
            }

            // Each loop takes half the scale time, so two loops span the whole shrink; on the
            // first radius the parent stays inactive and the arrows are not seen.
            scaleDownTween = DOTween.To(SetTargetDownScale, scaleDownArrowParent.transform.localScale.x, 9, scaleTime / 2f).SetEase(ease).SetLoops(2);
            scaleDownAlphaTween = DOTween.To(SetTargetDownAlpha, scaleDownSpriteRenderers[0].color.a, 0, scaleTime / 2f).SetEase(ease).SetLoops(2).OnComplete(ResetArrows);
        }

        // Runs apart from the tweens and sets the exact target scale, then hides the arrows after
        // scaleTime.
        Invoke("CompleteScaleTween", scaleTime);
    }

    void SetTargetSize(float scale)
    {
        transform.localScale = Vector3.one * scale;
    }

    void CompleteScaleTween()
    {
        transform.localScale = Vector3.one * targetScale;
        ResetArrows();
    }

    void SetTargetUpScale(float scale)
    {
        scaleUpArrowParent.transform.localScale = Vector3.one * scale;
    }

    void SetTargetUpAlpha(float alpha)
    {
        for (int i = 0; i < scaleUpSpriteRenderers.Length; i++)
        {
            Color tempSpriteColor = scaleUpSpriteRenderers[i].color;
            tempSpriteColor.a = alpha;
            scaleUpSpriteRenderers[i].color = tempSpriteColor;
        }
    }

    void SetTargetDownScale(float scale)
    {
        scaleDownArrowParent.transform.localScale = Vector3.one * scale;
    }

    void SetTargetDownAlpha(float alpha)
    {
        for (int i = 0; i < scaleDownSpriteRenderers.Length; i++)
        {
            Color tempSpriteColor = scaleDownSpriteRenderers[i].color;
            tempSpriteColor.a = alpha;
            scaleDownSpriteRenderers[i].color = tempSpriteColor;
        }
    }

    void ResetArrows()
    {
        scaleUpArrowParent.SetActive(false);
        scaleDownArrowParent.SetActive(false);

        SetTargetUpScale(arrowUpParentInitScale);
        SetTargetDownScale(arrowDownParentInitScale);

        SetTargetUpAlpha(1);
        SetTargetDownAlpha(1);
    }

    void SetTargetAlpha(float newAlpha)
    {
        // White is used unless the state is Invincible, which keeps the current sprite color, or
        // Normal, which uses the stored swarm color; PowerStar and any other state draw white.
        Color newColor = Color.white;

        if (subSwarmState == SwarmController.SubSwarmState.Invincible)
        {
            newColor = directionSprite.color;
        }

        if (subSwarmState == SwarmController.SubSwarmState.Normal)
        {
            newColor = swarmColor;
        }

        newColor.a = newAlpha;
        directionSprite.color = newColor;
        circleSprite.color = newColor;
    }

    void LoopTargetAlpha()
    {
        // Follows the finished fade-in tween with five yoyo passes between full alpha and
        // flickerEndAlpha.
        invincibleTween = DOTween.To(SetTargetAlpha, 1.0f, flickerEndAlpha, flickerSpeed).SetLoops(5, LoopType.Yoyo);
    }

    void ResetAlpha()
    {
        // A swarm hidden in trees returns to alpha 0, not the 0.2 that HideSwarm uses.
        if (parentSwarm.IsHiddenInTrees == true)
        {
            swarmAlpha = 0;
        }
        else
        {
            swarmAlpha = 1;
        }

        SetTargetAlpha(swarmAlpha);
        flickerTweenIsActive = false;
    }
}
