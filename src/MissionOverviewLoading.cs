/*
 * Calls the tween frame's ActionMoveInOut when enabled, and again four seconds after each
 * OnMatchCountdownStarted that arrives while this object is enabled.
 */
using UnityEngine;
using DG.Tweening;

public class MissionOverviewLoading : MonoBehaviour
{
    [SerializeField]
    private UITweenFrame uITweenFrame;

    private void OnEnable()
    {
        LogoAnimationCanvas.OnMatchCountdownStarted += HandleOnMatchCountdownStarted;

        uITweenFrame.ActionMoveInOut();
    }

    private void OnDisable()
    {
        LogoAnimationCanvas.OnMatchCountdownStarted -= HandleOnMatchCountdownStarted;

    }

    private void HandleOnMatchCountdownStarted()
    {
        Invoke("TogglePanel", 4);
    }

    private void TogglePanel()
    {
        uITweenFrame.ActionMoveInOut();
    }
}
