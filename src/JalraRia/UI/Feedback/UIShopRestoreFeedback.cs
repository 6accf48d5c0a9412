/*
 * A restore confirmation screen whose only action closes itself through the feedback controller.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
    public class UIShopRestoreFeedback : MonoBehaviour
    {
        
        public void ActionClose()
        {
            UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
        }

    }
}
