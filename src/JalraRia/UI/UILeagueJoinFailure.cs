/*
 * Feedback panel whose OK button only closes it through the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace JalraRia.UI {

	public class UILeagueJoinFailure : UIFeedbackPanelBase
    {
		public void ActionOnOk()
		{
			ActionClose ();
		}
    }
}
