using DG.Tweening;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// Base of the feedback panels (the pop-ups over menus and battle): when the panel is enabled
    /// its window pops in over DelayOpen seconds, and ActionClose closes the panel through the
    /// UIFeedbackController, which then counts no feedback screen as open.
    /// </summary>
    public class UIFeedbackPanelBase : MonoBehaviour
    {
        /// <summary>
        /// The panel's window, scaled in when the panel opens; a panel without one just appears.
        /// </summary>
        [SerializeField]
        protected GameObject goWindow;

        [SerializeField]
        private float delayOpen = 0.3f;

        private Tweener openTween;

        /// <summary>
        /// Seconds the window takes to open.
        /// </summary>
        public float DelayOpen
        {
            get { return delayOpen; }
        }

        protected virtual void OnEnable()
        {
            if (goWindow == null)
            {
                return;
            }

            KillOpenTween();
            goWindow.transform.localScale = Vector3.zero;
            openTween = goWindow.transform.DOScale(Vector3.one, delayOpen).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// A panel closed while opening keeps a window of full size for the next time.
        /// </summary>
        protected virtual void OnDisable()
        {
            KillOpenTween();
            if (goWindow != null)
            {
                goWindow.transform.localScale = Vector3.one;
            }
        }

        public virtual void ActionClose()
        {
            if (UIFeedbackController.Instance != null)
            {
                UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void KillOpenTween()
        {
            if (openTween != null)
            {
                openTween.Kill();
                openTween = null;
            }
        }
    }
}
