namespace JalraRia.UI.Feedback
{
	/// <summary>
	/// Asks the player to allow notifications; allowing switches them on as the options do.
	/// </summary>
	public class UIAllowNotifications : UIFeedbackPanelBase
	{
		public void ActionAllow()
		{
			RemoteNotificationController.Instance.ChangedNotificationSettings(true);
			ActionClose();
		}
	}
}
