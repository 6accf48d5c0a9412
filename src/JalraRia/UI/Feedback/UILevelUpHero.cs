/*
 * A hero level-up screen is built each time it is enabled. It shows the current hero's big icon
 * and the skill unlocked at the player's level. If there is no such skill, it shows and grants a
 * fixed ruby reward. Closing plays an idle animation, waits half a second, raises a static closed
 * event and deactivates the object.
 */
using I2.Loc;
using JalraRia.Hero;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
	public class UILevelUpHero : MonoBehaviour
	{
		public delegate void LevelUpHeroHandler();

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private Text TextTitle;

		[SerializeField]
		private Text TextDesc;

		[SerializeField]
		private Image ImageHero;

		[SerializeField]
		private Image ImageSkill_1;

		[SerializeField]
		private Text TextSkillRibbonTitle_1;

		[SerializeField]
		private Text TextSkillName_1;

		[SerializeField]
		private Text TextSkillDesc_1;

		[SerializeField]
		private Sprite rewardSprite;

		/// <summary>
		/// Static, so subscribers hear the close of any instance and stay subscribed until they
		/// remove themselves.
		/// </summary>
		public static event LevelUpHeroHandler OnLevelUpHeroClosed;

		public void ActionClose()
		{
			if (animator != null)
			{
				animator.SetTrigger("StartIdle");
			}
			// Close is called by its name as a string, so renaming that method would break the
			// delayed close without any compile error. The 0.5-second delay lets the StartIdle
			// animation play first.
			Invoke("Close", 0.5f);
		}

		private void Close()
		{
			if (UILevelUpHero.OnLevelUpHeroClosed != null)
			{
				UILevelUpHero.OnLevelUpHeroClosed();
			}
			base.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			// The texts are filled before the show animation starts, so the screen never animates
			// with stale content.
			InitLevelUpScreen();
			if (animator != null)
			{
				animator.SetTrigger("StartShow");
			}
		}

		private void InitLevelUpScreen()
		{
			Nation currentNation = Player.Instance.CurrentNation;
			global::Hero currentHero = currentNation.GetCurrentHero();
			// The sprite path is built from the hero's icon name plus "_Big" inside the HeroIcons
			// resources folder.
			ImageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + currentHero.Icon + "_Big");
			HeroSkill heroSkillByLevel = currentHero.GetHeroSkillByLevel(Level.PlayerLevel);
			if (heroSkillByLevel != null)
			{
				SetSkill(heroSkillByLevel, ImageSkill_1, TextSkillRibbonTitle_1, TextSkillName_1, TextSkillDesc_1);
			}
			else
			{
				// If this level unlocks no skill, the same slot shows a reward of 2 rubies
				// instead.
				SetReward(new Reward(RewardType.Rubies, 2, string.Empty), ImageSkill_1, TextSkillRibbonTitle_1, TextSkillName_1, TextSkillDesc_1);
			}
		}

		private void SetSkill(HeroSkill skill, Image imageSkill, Text ribbonText, Text textName, Text textDesc)
		{
			imageSkill.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);
			textName.text = ScriptLocalization.Get(skill.NameKey);
			textDesc.text = ScriptLocalization.Get(skill.DescriptionKey);
			ribbonText.text = ScriptLocalization.Get("LevelUp.Unlocked");
		}

		private void SetReward(Reward reward, Image image, Text ribbonText, Text textName, Text textDesc)
		{
			image.sprite = rewardSprite;
			string rewardTypeName = ScriptLocalization.Get("RewardType." + reward.RewardType);
			textName.text = rewardTypeName;
			string description = ScriptLocalization.Get("LevelUp.Reward.Desc");
			// For the 2-ruby fallback, "[Value]" becomes the reward's value and "[RewardType]"
			// becomes the localized name of "RewardType.Rubies".
			description = description.Replace("[Value]", reward.GetRewardValue().ToString());
			description = description.Replace("[RewardType]", rewardTypeName);
			textDesc.text = description;
			ribbonText.text = ScriptLocalization.Get("LevelUp.Reward.Title");
			// The reward is granted while the screen is being filled, so every time the screen is
			// enabled for a level without a skill, the player receives it again.
			Player.Instance.AddReward(reward);
		}
	}
}
