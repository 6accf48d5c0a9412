/*
 * Slides a UI panel along X, Y or both between set visible and hidden anchored positions with
 * DOTween, swapping a button sprite and raising a static event when each tween finishes.
 * ActionMoveInOut picks a direction from IsVisible, which changes only in those completion
 * callbacks, so a toggle during a tween repeats the last direction. While hidden, the button
 * shakes on a self-repeating Invoke timer that showing cancels. In the tutorial, Start and
 * OnEnable schedule neither the auto-show nor the shake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UITweenFrame : MonoBehaviour {

    [SerializeField]
    Image inOutImage;

    [SerializeField]
    Sprite spriteButtonOut;

    [SerializeField]
    Sprite spriteButtonIn;

    [SerializeField]
    RectTransform rectTransform;

    [SerializeField]
    bool HasShake;

    [SerializeField]
    Ease easeType = Ease.InOutBack;

    [SerializeField]
    float ShakeDuration = 0.5f;

    [SerializeField]
    float ShakeStrength = 15;

    [SerializeField]
    float ShakeRepeatTime = 10;

    [SerializeField]
    bool AutoIn = false;

    [SerializeField]
    float autoInTime = 4;

    [SerializeField]
    bool MoveX = false;

    [SerializeField]
    float XVisible;

    [SerializeField]
    float xInvisible;

    [SerializeField]
    bool MoveY = false;

    [SerializeField]
    float yVisible;

    [SerializeField]
    float yInvisible;


    /// <summary>
    /// Lags the animation: it flips only once a 0.85 s tween completes or the object is disabled.
    /// </summary>
    public bool IsVisible;

    public delegate void OnUITweenFrameVisibilityChangedHandler(bool isVisible);

    /// <summary>
    /// Static, so subscribers hear visibility changes from every instance.
    /// </summary>
    public static event OnUITweenFrameVisibilityChangedHandler OnUITweenFrameVisibilityChanged;

    public void ActionMoveInOut() {
        if (!IsVisible)
            MoveVisible();
        else
            MoveInvisible();
    }

    void Start() {
        if (TutorialController.Instance.IsInTutorial) {
            return;
        }
        if (AutoIn) {
            // Invoke looks the method up by name, so this string must keep matching MoveVisible.
            Invoke("MoveVisible", autoInTime);
        }
    }

    void OnEnable() {
        if (TutorialController.Instance.IsInTutorial) {
            return;
        }
        if (HasShake) {
            Invoke("Shake", ShakeRepeatTime);
        }
    }

    void OnDisable() {
        if (MoveX) {
            // Snaps hidden without tweening, so a re-enabled panel starts out of view; the event
            // fires once per enabled axis.
            rectTransform.anchoredPosition = new Vector2(xInvisible, rectTransform.anchoredPosition.y);
            SetIsInVisible();
        }
        if (MoveY) {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, yInvisible);
            SetIsInVisible();
        }
        ResetChatButton();
    }

    void ResetChatButton() {
        CancelInvoke("Shake");
        // Kills any running shake, then zeroes the rotation that the interrupted shake left
        // behind.
        inOutImage.transform.DOKill();
        inOutImage.transform.localEulerAngles = Vector3.zero;
    }

    void MoveVisible() {
        // Showing stops the shake cycle; MoveInvisible restarts it.
        CancelInvoke("Shake");
        if (MoveX) {
            // Passing true snaps the tweened position to whole units.
            rectTransform.DOAnchorPosX(XVisible, 0.85f, true)
                .SetEase(easeType)
                .OnComplete(SetIsVisible);
        }
        if (MoveY) {
            rectTransform.DOAnchorPosY(yVisible, 0.85f, true)
                .SetEase(easeType)
                .OnComplete(SetIsVisible);
        }

        PlaySwooshSound();
    }

    void MoveInvisible() {
        if (HasShake) {
            Invoke("Shake", ShakeRepeatTime);
        }
        if (MoveX) {
            rectTransform.DOAnchorPosX(xInvisible, 0.85f, true)
                .SetEase(easeType)
                .OnComplete(SetIsInVisible);
        }
        if (MoveY) {
            rectTransform.DOAnchorPosY(yInvisible, 0.85f, true)
                .SetEase(easeType)
                .OnComplete(SetIsInVisible);
        }

        PlaySwooshSound();
    }

    void SetIsVisible() {
        IsVisible = true;
        inOutImage.sprite = spriteButtonIn;
        if(OnUITweenFrameVisibilityChanged != null)
            OnUITweenFrameVisibilityChanged(IsVisible);
    }

    void SetIsInVisible() {
        IsVisible = false;
        inOutImage.sprite = spriteButtonOut;
        if (OnUITweenFrameVisibilityChanged != null)
            OnUITweenFrameVisibilityChanged(IsVisible);
    }

    void Shake() {
        // Shake reschedules itself, so with ShakeRepeatTime 10 it runs every 10 s until
        // CancelInvoke stops it.
        inOutImage.transform.DOShakeRotation(ShakeDuration, ShakeStrength, 10, 90f);
        Invoke("Shake", ShakeRepeatTime);
    }

    private void PlaySwooshSound() {
        var audioManager = AudioLocator.GetAudio();
        audioManager.PlaySound(SoundId.Swoosh, -1f);
    }

}
