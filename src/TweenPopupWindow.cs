/*
 * Pops a window open by scaling it to unit scale whenever it is enabled. It closes the window by
 * shrinking it to 0.05 on x and y, then deactivates it after the 0.4 s tween. When removal was
 * requested, it also destroys the window one second later.
 */
using UnityEngine;

public class TweenPopupWindow : MonoBehaviour
{

    bool removeActive = false;

    /// <summary>
    /// z stays at 1, so only width and height shrink.
    /// </summary>
    Vector3 invisibleScale = new Vector3(0.05f, 0.05f, 1f);
    Vector3 normalScale = Vector3.one;

    float timeForTweening = 0.4f;

    public bool HideFrogWhileFadeOutBackground = true;

    void OnEnable()
    {
        ScaleDialogToNormalScale();
    }

    void OnDisable()
    {

    }

    void ScaleDialogToNormalScale()
    {
        // The tween starts from the object's current scale. After a close, the window reopens from
        // the shrunk 0.05 scale and grows back.
        iTween.ScaleTo(gameObject, iTween.Hash(
                        "scale", normalScale,
                        "isLocal", true,
                        "easetype", iTween.EaseType.easeOutBack,
                        "looptype", iTween.LoopType.none,
                        "time", timeForTweening));
    }

    public void ScaleDialogNoInvisibleScale()
    {
        iTween.ScaleTo(gameObject, iTween.Hash(
                        "scale", invisibleScale,
                        "isLocal", true,
                        "easetype", iTween.EaseType.easeInBack,
                        "looptype", iTween.LoopType.none,
                        "time", timeForTweening));

        StartCoroutine(DeactivateDialog());
    }

    public void ScaleDialogToInvisibleAndRemove()
    {
        // Set before the shrink so that DeactivateDialog schedules destruction. Nothing here
        // resets it.
        removeActive = true;
        ScaleDialogNoInvisibleScale();
    }

    System.Collections.IEnumerator DeactivateDialog()
    {
        // Waiting exactly one tween duration lets the shrink finish before the object is
        // deactivated.
        yield return new WaitForSeconds(timeForTweening);
        if (removeActive)
        {
            Invoke("DestroyPanel", 1f);
        }
        gameObject.SetActive(false);
    }

    void DestroyPanel()
    {
        GameObject.DestroyObject(gameObject);
    }
}
