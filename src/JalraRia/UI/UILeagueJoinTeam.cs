/*
 * Confirmation panel: joining sends the team update to the server, shows the waiting spinner and
 * closes, while declining only closes.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace JalraRia.UI
{
    
    public class UILeagueJoinTeam : UIFeedbackPanelBase
    {
        public void ActionJoinTeam()
        {
            ServerCommunicationController.Instance.UpdateLeagueTeam();
            MainUIController.Instance.ShowWaitingSpinner();
            ActionClose();
        }

        public void ActionDecline()
        {
            ActionClose();
        }
    }
}
