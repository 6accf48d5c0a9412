using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia.UI.Feedback
{
	/// <summary>
	/// An owned card tapped in the skill card menu, with its stars; using it puts it into the
	/// selection, and the skill card menu flies it to its slot.
	/// </summary>
	public class UIGambleOrUseSkillCard : UIFeedbackPanelBase
	{
		[SerializeField]
		private UIGambleSkillCard gambleSkillCard;

		private ActiveSkillData skillData;

		public void InitScreen(ActiveSkillData data)
		{
			skillData = data;
			gambleSkillCard.InitSkillCard(data, true);
		}

		public void ActionUseSkillCard()
		{
			ActionClose();
			SkillCardController.Instance.AddSkillToSelection(skillData.ID);
		}
	}
}
