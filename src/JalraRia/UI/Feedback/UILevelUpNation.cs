/*
 * A nation level-up screen is filled each time it is enabled. It writes the player's level into
 * the localized title and description, and it shows the upgrade unlocked at that level, or hides
 * the upgrade block when there is none. Closing works as on the hero screen: an idle animation, a
 * 0.5-second delayed Close called by name, a static closed event, and then deactivation.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
	public class UILevelUpNation : MonoBehaviour
	{
		public delegate void LevelUpNationHandler();

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private Text TextTitle;

		[SerializeField]
		private Text TextDesc;

		[SerializeField]
		private GameObject goReward;

		[SerializeField]
		private Text TextRewardName;

		[SerializeField]
		private Text TextRewardDesc;

		[SerializeField]
		private Image ImageReward;

		[SerializeField]
		private GameObject GoUpgrade;

		[SerializeField]
		private Image ImageUpgrade_1;

		[SerializeField]
		private Text TextUpgradeRibbonTitle_1;

		[SerializeField]
		private Text TextUpgradeName_1;

		[SerializeField]
		private Text TextUpgradeDesc_1;

		[SerializeField]
		private Sprite SpriteRubies;

		[SerializeField]
		private Sprite SpriteGold;

		[SerializeField]
		private Sprite SpriteXp;

		[SerializeField]
		private Sprite SpriteLegion;

		/// <summary>
		/// Static, so any listener is told when any instance closes, and it stays subscribed until
		/// it removes itself.
		/// </summary>
		public static event LevelUpNationHandler OnLevelUpNationClosed;

		public void ActionClose()
		{
			if (animator != null)
			{
				animator.SetTrigger("StartIdle");
			}
			// The string name must match the Close method; the delay leaves time for the StartIdle
			// animation.
			Invoke("Close", 0.5f);
		}

		private void Close()
		{
			if (UILevelUpNation.OnLevelUpNationClosed != null)
			{
				UILevelUpNation.OnLevelUpNationClosed();
			}
			base.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			InitLevelUpScreen();
			if (animator != null)
			{
				animator.SetTrigger("StartShow");
			}
		}

		private void InitLevelUpScreen()
		{
			Nation currentNation = Player.Instance.CurrentNation;
			// The "D" format writes the level as a plain integer, so at level 12 "[LV]" in both
			// texts becomes "12".
			TextTitle.text = ScriptLocalization.Get("LevelUp.Nation.Title").Replace("[LV]", Level.PlayerLevel.ToString("D"));
			TextDesc.text = ScriptLocalization.Get("LevelUp.Nation.Desc").Replace("[LV]", Level.PlayerLevel.ToString("D"));
			Upgrade upgradeByLevel = UpgradeController.Instance.GetUpgradeByLevel(Level.PlayerLevel);
			// GoUpgrade is set explicitly on both paths, so a screen reused at a level without an
			// upgrade does not keep showing the previous upgrade.
			if (upgradeByLevel != null)
			{
				SetUpgrade(upgradeByLevel, ImageUpgrade_1, TextUpgradeRibbonTitle_1, TextUpgradeName_1, TextUpgradeDesc_1);
				GoUpgrade.SetActive(true);
			}
			else
			{
				GoUpgrade.SetActive(false);
			}
		}

		private void SetUpgrade(Upgrade upgrade, Image imageUpgrade, Text ribbonText, Text textName, Text textDesc)
		{
			// The icon is loaded from the UpgradeIcons resources folder. Title and Description are
			// localization keys, not display text.
			imageUpgrade.sprite = Resources.Load<Sprite>("UpgradeIcons/" + upgrade.Icon);
			textName.text = ScriptLocalization.Get(upgrade.Title);
			textDesc.text = ScriptLocalization.Get(upgrade.Description);
			ribbonText.text = ScriptLocalization.Get("LevelUp.Unlocked");
		}
	}
}
