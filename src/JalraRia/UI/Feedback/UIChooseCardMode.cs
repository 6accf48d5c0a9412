namespace JalraRia.UI.Feedback
{
	/// <summary>
	/// Asked once before the treasure room's first card: single or double cards. The slot action
	/// that asked is then carried on.
	/// </summary>
	public class UIChooseCardMode : UIFeedbackPanelBase
	{
		public void ActionChooseCardMode(bool isDoubleCardMode)
		{
			TreasureRoomController.UserHasSeenDoubleCardRequest = true;
			TreasureRoomController.SetDoubleCardMode(isDoubleCardMode);
			// Closed first, so a panel that the action opens (not enough gold) stays the current one.
			ActionClose();
			TreasureRoomController.ContinueLastStartedSkillCardSlotAction();
		}
	}
}
