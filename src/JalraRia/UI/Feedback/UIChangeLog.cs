using CodeStage.AntiCheat.ObscuredTypes;

namespace JalraRia.UI.Feedback
{
	/// <summary>
	/// The change log of this version: closed, it is marked as seen, so it shows again only for a
	/// newer UIFeedbackController.ChangeLogVersion.
	/// </summary>
	public class UIChangeLog : UIFeedbackPanelBase
	{
		public override void ActionClose()
		{
			ObscuredPrefs.SetInt("ChangeLogSeen", UIFeedbackController.ChangeLogVersion);
			base.ActionClose();
		}
	}
}
