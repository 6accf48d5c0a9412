/*
 * Fades two canvas groups together by driving one alpha value through iTween. FadeInUI first
 * forces the alpha to zero and then tweens it up to one. FadeOutUI tweens it from one to zero and
 * schedules the object's own destruction. Each tween frame calls FadeAlpha by name, which writes
 * the value to both groups.
 */
using UnityEngine;

public class SetAlphaUI : MonoBehaviour
{
    [SerializeField] CanvasGroup canvasGroupTop;
    [SerializeField] CanvasGroup canvasGroupBottom;

    public void FadeOutUI()
    {
        // Tweens from 1 to 0 over one second with an ease-out curve, and iTween calls FadeAlpha by
        // name on this object with each interpolated value.
        iTween.ValueTo(gameObject, iTween.Hash("name", "fadeOut", "from", 1, "to", 0,
                                               "easetype", iTween.EaseType.easeOutQuint, "time", 1f,
                                               "onupdatetarget", gameObject, "onupdate", "FadeAlpha"));
        // The object is destroyed three seconds after the call, well after the one-second fade has
        // finished.
        Invoke("DestroyUI", 3f);
    }
    public void FadeInUI()
    {
        // The alpha is forced to zero first so the UI does not show at full opacity before the
        // tween's first update.
        FadeAlpha(0f);
        iTween.ValueTo(gameObject, iTween.Hash("name", "fadeOut", "from", 0, "to", 1,
                                               "easetype", iTween.EaseType.easeOutQuint, "time", 1f,
                                               "onupdatetarget", gameObject, "onupdate", "FadeAlpha"));
    }

    private void DestroyUI()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Both groups always get the same value, so top and bottom stay in step.
    /// </summary>
    private void FadeAlpha(float alpha)
    {
        canvasGroupTop.alpha = alpha;
        canvasGroupBottom.alpha = alpha;
    }
}
