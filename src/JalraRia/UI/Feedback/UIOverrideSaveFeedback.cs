/*
 * Asks whether the cloud save should replace the local save. Either answer goes to the save
 * controller, and then every open feedback screen is closed.
 */
using UnityEngine;

namespace JalraRia.UI.Feedback
{
    public class UIOverrideSaveFeedback : MonoBehaviour
    {
        public void ActionCancelOverride()
        {
            SaveController.Instance.OverrideLocalSaveWithCloud(false);

            Close();
        }

        public void ActionOverrideSave()
        {
            SaveController.Instance.OverrideLocalSaveWithCloud(true);

            Close();
        }

        private void Close()
        {
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
        }
    }
}
