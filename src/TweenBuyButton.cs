/*
 * Pulses up to three optional child transforms of a button using looping iTween scale tweens, and
 * can stop and reset that pulse. StartBuyButtonTween begins an endless ping-pong, and
 * StopBuyButtonTween halts it, including on disable. ResetBuyButtonScale restores unit scale. A
 * dialog resetting its buttons calls stop and then reset.
 */
using UnityEngine;

public class TweenBuyButton : MonoBehaviour
{
    public Transform BuyButtonBackground;
    public Transform BuyButtonLabel;
    public Transform BuyButtonCoin;

    /// <summary>
    /// This is a multiplier for ScaleBy, not an absolute scale. Width shrinks by 5% and height
    /// grows by 5%, which gives a squash-and-stretch pulse.
    /// </summary>
    Vector3 buyButtonBigScale = new Vector3(0.95f, 1.05f, 1f);
    float timeForTweening = 0.8f;

    void Awake()
    {
    }

    void OnEnable()
    {
        // Only objects whose name contains one of these substrings are reset to unit scale on
        // enable. Other objects keep whatever scale they had when they were last disabled.
        if (gameObject.name.Contains("Buy") || gameObject.name.Contains("Unlock") || gameObject.name.Contains("Use") ||
            gameObject.name.Contains("Remove") || gameObject.name.Contains("GoToFB") || gameObject.name.Contains("GoToShop"))
        {
            ResetBuyButtonScale();
        }
    }

    void OnDisable()
    {
        StopBuyButtonTween();
    }

    public void StartBuyButtonTween()
    {
        ScaleBuyButtonToBig();
    }

    public void StopBuyButtonTween()
    {
        if (BuyButtonBackground)
        {
            // Stopping a tween leaves the scale wherever the pulse happened to be.
            // ResetBuyButtonScale is needed to return it to 1.
            iTween.Stop(BuyButtonBackground.gameObject);
        }
        if (BuyButtonLabel)
        {
            iTween.Stop(BuyButtonLabel.gameObject);
        }
        if (BuyButtonCoin)
        {
            iTween.Stop(BuyButtonCoin.gameObject);
        }
    }

    public void ResetBuyButtonScale()
    {
        if (BuyButtonBackground)
        {
            BuyButtonBackground.localScale = Vector3.one;
        }
        if (BuyButtonLabel)
        {
            BuyButtonLabel.localScale = Vector3.one;
        }
        if (BuyButtonCoin)
        {
            BuyButtonCoin.localScale = Vector3.one;
        }
    }

    void ScaleBuyButtonToBig()
    {
        if (BuyButtonBackground)
        {
            // ScaleBy works relative to the current local scale, so starting the pulse again
            // without a reset shifts its base. The pingPong loop never ends on its own, and each
            // leg lasts 0.8 s.
            iTween.ScaleBy(BuyButtonBackground.gameObject, iTween.Hash(
                "amount", buyButtonBigScale,
                "isLocal", true,
                "easetype", iTween.EaseType.linear,
                "looptype", iTween.LoopType.pingPong,
                "time", timeForTweening));
        }
        if (BuyButtonLabel)
        {
            iTween.ScaleBy(BuyButtonLabel.gameObject, iTween.Hash(
                "amount", buyButtonBigScale,
                "isLocal", true,
                "easetype", iTween.EaseType.linear,
                "looptype", iTween.LoopType.pingPong,
                "time", timeForTweening));
        }
        if (BuyButtonCoin)
        {
            iTween.ScaleBy(BuyButtonCoin.gameObject, iTween.Hash(
                "amount", buyButtonBigScale,
                "isLocal", true,
                "easetype", iTween.EaseType.linear,
                "looptype", iTween.LoopType.pingPong,
                "time", timeForTweening));
        }
    }
}
