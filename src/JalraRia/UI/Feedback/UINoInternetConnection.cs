/*
 * Feedback panel whose close action asks the feedback controller to close this panel's own game
 * object.
 */
using UnityEngine;

namespace JalraRia.UI.Feedback
{
    public class UINoInternetConnection : MonoBehaviour
    {
        public void ActionClose()
        {
            UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
        }
    }
}
