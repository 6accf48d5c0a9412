/*
 * Dialog for a player who is not fully equipped: start the battle anyway, go to an equip screen
 * chosen from the current screen, or store a don't-ask-again choice. InitFeedbackPanel sets the
 * target screen that ActionEquip passes on.
 */
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalraRia.UI
{
	public class UINotFullyEquiped : UIFeedbackPanelBase
	{
		private GameScreen goToScreen;

		public void ActionPlay()
		{
			ActionClose();
			Invoke("StartBattle", base.DelayOpen);
		}

		public void ActionEquip()
		{
			switch (MainUIController.Instance.CurrentGameScreen)
			{
			case GameScreen.Potions:
			case GameScreen.Hero:
			case GameScreen.TreasureChamber:
			case GameScreen.SkillCardMenu:
				MainUIController.Instance.OpenScreen(MainUIController.Instance.CurrentGameScreen, goToScreen);
				break;
			default:
				MainUIController.Instance.OpenScreen(GameScreen.Upgrades, goToScreen);
				break;
			}
			ActionClose();
		}

		public void DontAskAgainToogle(bool isChecked)
		{
			// The stored flag is the inverse of the toggle, so checking it turns the equip check
			// off.
			ObscuredPrefs.SetBool("EquipCheckEnabled", !isChecked);
		}

		public void InitFeedbackPanel(GameScreen screen)
		{
			goToScreen = screen;
		}

		private void StartBattle()
		{
			NetworkController.Instance.JoinLobbyAndStartBattle(null, null);
		}
	}
}
