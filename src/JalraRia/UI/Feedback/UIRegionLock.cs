/*
 * Region-lock panel whose okay action opens a web page and then quits the game.
 */
using UnityEngine;

namespace JalraRia.UI.Feedback
{
	public class UIRegionLock : UIFeedbackPanelBase
	{
		public void ActionOkay()
		{
			Application.OpenURL("https://www.facebook.com/examplegamepage/");

			ExitController.Instance.QuitGame();
		}
	}
}
