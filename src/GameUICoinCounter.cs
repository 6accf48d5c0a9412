using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI element that displays the player coins, it can change with and without an animation.
/// </summary>
public class GameUICoinCounter : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// The text object that displays the total game coins
    /// </summary>
    [SerializeField]
    private Text TextGoldValue;

    /// <summary>
    /// The text object that displays the coins we add
    /// </summary>
    [SerializeField]
    private Text TextGoldAdd;


    private int lastCoins = 0;
    private float duration = 0.5f;
    private float delay = 0.25f;


    private void Awake()
    {
        // set our initial gold
        this.lastCoins = (int)Player.Instance.CurrentNation.Gold;

        // update our UI with the gold
        TextGoldValue.text = lastCoins.ToString("D");

        // disable the animator because it's slow and causes our FPS to suffer
        this.animator.enabled = false;

    }

    private void OnEnable()
    {
        // listen for gold changes
        Nation.OnPlayerGoldChanged += HandleOnGameCoinsChanged;
    }

    private void OnDisable()
    {
        // stop listening for gold changes
        Nation.OnPlayerGoldChanged -= HandleOnGameCoinsChanged;
    }

    /// <summary>
    /// Handler for the event on game coins changed.
    /// </summary>
    /// <param name="coins">New coin value.</param>
    /// <param name="increase">True if we increase the coins, false otherwise.</param>
    private void HandleOnGameCoinsChanged(int coins, bool increase)
    {
        int diff = coins - this.lastCoins;

        // cancel any pending animations
        DOTween.Kill("AnimateCoin", false);

        // calculate gold and animate it
        DOTween.To(this.AnimateText, (float)lastCoins, (float)coins, this.duration)
            .SetId("AnimateCoin")
            .SetEase(Ease.InOutSine)
            .SetDelay(this.delay);

        // The total still animates when either of these is missing or the gold went down; only the "+" text
        // and collect animation are skipped.
        if (animator == null || TextGoldAdd == null || !increase)
            return;

        TextGoldAdd.text = "+" + diff.ToString("D");
        if (!animator.enabled)
            animator.enabled = true;

        // delay the method otherwise UGUI might give us a "Trying not to fire events during layout elements
        CancelInvoke();
        // CancelInvoke also drops a pending DisableAnimator, so a change arriving within the 2
        // seconds keeps the animator on and the collect restarts.
        Invoke("DoStartCollect", 0.1f);

    }

    private void DisableAnimator()
    {
        this.animator.enabled = false;
    }

    private void DoStartCollect()
    {
        this.animator.SetTrigger("StartCollect");
        // Switches the animator off again after the collect animation has had time to play.
        Invoke("DisableAnimator", 2f);
    }

    /// <summary>
    /// Animates a text component with the specified value.
    /// </summary>
    /// <param name="coins">Coins ammount.</param>
    private void AnimateText(float coins)
    {
        this.TextGoldValue.text = ((int)coins).ToString("D");
        // lastCoins follows every tween step, so a change that interrupts a count starts from the
        // value on screen. The next diff then counts from that value too: shown 120 of a 100 to
        // 200 count, new total 250 gives "+130".
        this.lastCoins = (int)coins;
    }
}
