/*
 * Draws an on-screen marker for a swarm. It shows a strength value, sets stronger or weaker
 * animator flags, points an arrow toward the target and moves to a screen position.
 * SetScreenPosition stores the target, and Update keeps easing toward it while the controller
 * singleton enables lerping; otherwise the marker snaps.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwarmIndicator : MonoBehaviour
{
    [SerializeField]
    Text streinghtText = null;

    [SerializeField]
    GameObject directionIndicatorCenter = null;

    [SerializeField]
    Image background = null;

    [SerializeField]
    Animator animator = null;
    
    SwarmStrength swarmStrength;
    Vector3 localEulerAngles;
    Vector2 targetPos;


    void Awake()
    {
        swarmStrength = GetComponent<SwarmStrength>();
        // Starts at the current local position so Update does not pull the marker away before the
        // first SetScreenPosition.
        targetPos = transform.localPosition;
    }


    public void UpdateIndicatorStrength(int newBoidCount, bool isBigger)
    {
        if(swarmStrength != null)
        {
            // The strength component is optional; without one, only the animator flags change.
            swarmStrength.SetSwarmStrength(newBoidCount, newBoidCount, SwarmStrength.SwarmStrengthChangeType.None);
        }

        if(animator && animator.isInitialized)
        {
            // The two flags are always opposite, so exactly one of IsStronger and IsWeaker is
            // true.
            animator.SetBool("IsStronger", isBigger);
            animator.SetBool("IsWeaker", !isBigger);
        }
    }

    public void UpdateIndicatorDirection(SwarmIndicatorController.TargetDirection targetDirection)
    {
        if(targetDirection == SwarmIndicatorController.TargetDirection.None)
        {
            directionIndicatorCenter.SetActive(false);
            return;
        }

        directionIndicatorCenter.SetActive(true);
        // The direction's numeric value, negated, becomes the arrow's z rotation in degrees.
        SetIndicatorDirection(-(int)targetDirection);
    }

    void SetIndicatorDirection(int angle)
    {
        if(directionIndicatorCenter != null)
        {
            localEulerAngles = directionIndicatorCenter.transform.localEulerAngles;
            localEulerAngles.z = angle;
            directionIndicatorCenter.transform.localEulerAngles = localEulerAngles;
        }
    }

    public void SetScreenPosition(Vector2 screenPosition, bool instant = false)
    {
        targetPos = screenPosition;
        LerpPosition(instant);
    }

    void Update()
    {
        if(SwarmIndicatorController.Instance.LerpIndicatorPosition)
        {
            LerpPosition();
        }
    }

    void LerpPosition(bool instant = false)
    {
        if (instant || !SwarmIndicatorController.Instance.LerpIndicatorPosition)
        {
            transform.localPosition = targetPos;
            return;
        }

        if(SwarmIndicatorController.Instance != null)
        {
            // Covers LerpSpeed × deltaTime of the remaining distance each frame; for example speed
            // 10 at 0.016 s covers 16%.
            transform.localPosition = Vector2.Lerp(transform.localPosition, targetPos, SwarmIndicatorController.Instance.LerpSpeed * Time.deltaTime);
        }
    }
}
