/*
 * Shows a confirmation for a bought in-app item. InitBoughtFeedback stores the item and sets the
 * title from the localization key made of its product ID plus ".Title". Closing notifies the
 * billing controller, then closes this screen.
 */
using JalraRia.Inapp_Billing;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
    public class UIShopBoughtFeedback : MonoBehaviour
    {
        [SerializeField]
        private Text textInAppItemTitle;

        private IABItem iabItem;

        public void InitBoughtFeedback(IABItem iabItem)
        {
            this.iabItem = iabItem;

            // title
            textInAppItemTitle.text = ScriptLocalization.Get(iabItem.ProductID + ".Title");
        }

        public void ActionClose()
        {
            IABController.Instance.IABFeedbackGuiClosed();

            // The hero unlock animation plays only for a hero package, while the hero screen is
            // showing and its menu exists.
            if(IABController.Instance != null && IABController.Instance.IsHeroPackage(iabItem) && MainUIController.Instance.CurrentGameScreen == GameScreen.Hero && GuiHeroMenu.Instance != null)
            {
                GuiHeroMenu.Instance.PlayHeroUnlockAnimation();
            }

            UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
        }

        void OnDisable()
        {
            // Drops the stored item, so a disabled screen keeps no item.
            iabItem = null;
        }
    }
}
