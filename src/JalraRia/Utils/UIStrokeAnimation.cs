using DG.Tweening;
using UnityEngine;

namespace JalraRia.Utils
{
    /// <summary>
    /// The hide animation of a card overlay (price, gift or video stroke): it shrinks away and is
    /// then switched off, ready at full size for the next time it is shown.
    /// </summary>
    public class UIStrokeAnimation : MonoBehaviour
    {
        [SerializeField]
        private float hideDuration = 0.2f;

        private Tweener hideTweener;

        public void PlayHideAnimation()
        {
            if (hideTweener != null)
            {
                hideTweener.Kill(false);
            }
            hideTweener = transform.DOScale(Vector3.zero, hideDuration).SetEase(Ease.InBack).OnComplete(() =>
            {
                hideTweener = null;
                gameObject.SetActive(false);
                transform.localScale = Vector3.one;
            });
        }
    }
}
