/*
 * Animates a text label each time its object is enabled: the label is reset, then one tween
 * sequence fades it in red, grows and shakes it, and fades it out again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class GuiLostGambleFx : MonoBehaviour
    {
        [SerializeField] Text lostText;

        public void OnEnable()
        {
            // Undoes the 1.5 scale left by the previous run, so every enable starts at normal
            // size.
            lostText.transform.localScale = Vector3.one;
            lostText.color                = new Color(1, 1, 1, 0.0f);
            // Insert times count after the 0.25 s prepended delay: fade-in and growth start at 0,
            // the final growth and fade start at 1.25, and the shake ends at 1.75. With the 0.25 s
            // trailing interval, the whole sequence lasts 2.25 s.
            DOTween.Sequence()
                   .Insert(0,    lostText.transform.DOLocalMoveZ(10,                                            0.01f))
                   .Insert(0,    lostText.DOColor(new Color(1,    0,    0, 1), 0.25f))
                   .Insert(0,    lostText.transform.DOScale(Vector3.one * 1.2f, 1).SetEase(Ease.OutQuint))
                   .Insert(0,    lostText.transform.DOShakeRotation(1.75f, new Vector3(0, 0, 5), 10, 90))
                   .Insert(1.25f, lostText.transform.DOScale(Vector3.one * 1.5f, 0.25f).SetEase(Ease.OutQuint))
                   .Insert(1.25f, lostText.DOColor(new Color(1,    0,    0, 0), 0.5f))
                   .Insert(0,    lostText.transform.DOLocalMoveZ(0,                                             0.01f))
                   .PrependInterval(0.25f)
                   .AppendInterval(0.25f)
                   .Play();
        }
    }
}
