/*
 * Lets the player swap one selected active skill for another. InitScreen records which skill type
 * to replace, clears the three star containers and fills them with a card for every skill whose
 * type is not None, sorted by star count. Skills already in the current selection appear disabled.
 * ActionQuickEquipSkill receives the chosen skill data, replaces the recorded type in both the
 * swarm group and the skill card selection, and closes the panel. The close button is hidden
 * during the tutorial.
 */
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using UnityEngine;

namespace JalraRia.UI
{
	public class UIQuickEquipActiveSkill : UIFeedbackPanelBase
	{
		[SerializeField]
		private GameObject skillCardsStar1Content;

		[SerializeField]
		private GameObject skillCardsStar2Content;

		[SerializeField]
		private GameObject skillCardsStar3Content;

		[SerializeField]
		private GameObject skillEntryPref;

		[SerializeField]
		private GameObject closeButton;

		private List<ActiveSkillType> activeSkillTypes;

		private ActiveSkillType skillToReplace;

		public void ActionQuickEquipSkill(ActiveSkillData activeSkillData)
		{
			SwarmGroupController.Instance.QuickEquipActiveSkill(activeSkillData.ID, skillToReplace);
			SkillCardController.Instance.ReplaceSkillFromSelection(skillToReplace, activeSkillData.ID);
			ActionClose();
		}

		public void InitScreen(ActiveSkillType skillType)
		{
			skillToReplace = skillType;
			Helpers.ClearSlot(skillCardsStar1Content);
			Helpers.ClearSlot(skillCardsStar2Content);
			Helpers.ClearSlot(skillCardsStar3Content);
			activeSkillTypes = SkillCardController.Instance.GetCurrentSelectedSkillTypes();
			Dictionary<int, ActiveSkillData> allSkillDatas = SkillCardController.Instance.GetAllSkillDatas();
			foreach (KeyValuePair<int, ActiveSkillData> skillEntry in allSkillDatas)
			{
				if (skillEntry.Value.SkillType == ActiveSkillType.None)
				{
					continue;
				}
				// Skills with a star count other than 1, 2 or 3 get no entry.
				switch (skillEntry.Value.Stars)
				{
				case 1:
					CreateSkillEntry(skillEntry.Value, skillCardsStar1Content.transform);
					break;
				case 2:
					CreateSkillEntry(skillEntry.Value, skillCardsStar2Content.transform);
					break;
				case 3:
					CreateSkillEntry(skillEntry.Value, skillCardsStar3Content.transform);
					break;
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			closeButton.SetActive(!TutorialController.Instance.IsInTutorial);
		}

		private void CreateSkillEntry(ActiveSkillData skillData, Transform parentTransform)
		{
			// Created at the origin, then parented with local position and scale reset so the
			// container lays it out.
			GameObject skillEntryObject = Object.Instantiate(skillEntryPref, Vector3.zero, base.gameObject.transform.rotation);
			UISkillCard skillCard = skillEntryObject.GetComponent<UISkillCard>();
			skillCard.InitSkillCard(skillData, true);
			if (activeSkillTypes.Contains(skillData.SkillType))
			{
				skillCard.DisableCard();
			}
			skillEntryObject.transform.SetParent(parentTransform);
			skillEntryObject.transform.localPosition = Vector3.zero;
			skillEntryObject.transform.localScale = Vector3.one;
		}
	}
}
