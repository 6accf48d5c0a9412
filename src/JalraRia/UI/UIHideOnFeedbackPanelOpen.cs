/*
 * Hides its GameObject while a feedback screen is open and restores it when the screen closes. It
 * subscribes in Start and unsubscribes in OnDestroy rather than OnEnable/OnDisable, so it keeps
 * listening while inactive and can reactivate itself.
 */
using UnityEngine;

namespace JalraRia.UI
{
    public class UIHideOnFeedbackPanelOpen : MonoBehaviour
    {
        private bool isHidden;

        private void Start()
        {
            UIFeedbackController.OnFeedbackScreenOpened += HandleOnFeedbackScreenOpened;
            UIFeedbackController.OnFeedbackScreenClosed += HandleOnFeedbackScreenClosed;
        }

        private void OnDestroy()
        {
            UIFeedbackController.OnFeedbackScreenOpened -= HandleOnFeedbackScreenOpened;
            UIFeedbackController.OnFeedbackScreenClosed -= HandleOnFeedbackScreenClosed;
        }

        /// <summary>
        /// Only an object active at opening time is marked hidden, so an object that was already
        /// inactive stays inactive after the screen closes.
        /// </summary>
        private void HandleOnFeedbackScreenOpened()
        {
            if (gameObject.activeInHierarchy)
            {
                isHidden = true;
                gameObject.SetActive(false);
            }
        }

        private void HandleOnFeedbackScreenClosed()
        {
            if (isHidden)
            {
                gameObject.SetActive(true);
                isHidden = false;
            }
        }
    }
}
