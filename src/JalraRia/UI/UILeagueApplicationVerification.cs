/*
 * Closes this league-application confirmation panel and returns to the main screen, either plainly
 * or with the news page open in the webviewer.
 */
using JalraRia.SwarmLogic;

namespace JalraRia.UI
{
    public class UILeagueApplicationVerification : UIFeedbackPanelBase
    {
        public void ActionOnOk()
        {
            // If notifications are off, the allow-notifications feedback screen is requested
            // before this panel closes.
            if (!OptionController.Instance.IsNotificationActivate)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.AllowNotifications);
            }

            ActionClose();
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }
        
        
        public void ActionOpenNews()
        {
            ActionClose();
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            MainUIController.Instance.OpenWebviewer(Balancing.Instance.UrlNewsPage);
        }
    }
}
