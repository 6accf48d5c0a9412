using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The forge screen: the army upgrade tiles (GuiUpgradeSelector), the selected upgrade shown in
/// GuiUpgradeDetails through OnSelectUpgrade with its buy (rubies) and rent (gold and video)
/// buttons, and after a match the offer to keep the upgrades rented last round.
/// </summary>
public class GuiForgeMenu : MonoBehaviour
{
	public delegate void OnSelectUpgradeHandler(Upgrade upgrade);
	public static event OnSelectUpgradeHandler OnSelectUpgrade;

	public delegate void OnForgeMenuOpenedHandler();
	public static event OnForgeMenuOpenedHandler OnForgeMenuOpened;

	public static GuiForgeMenu Instance;

	public bool IsResultFlow;

	/// <summary>
	/// Set once the rented-upgrades offer was answered, so reopening the forge in the same result
	/// flow (e.g. back from the video mini game) does not show it again. Cleared when the player
	/// leaves the forge.
	/// </summary>
	public bool OfferWasSeen;

	[SerializeField]
	private Button buttonClose;

	[SerializeField]
	private GameObject buttonContinue;

	private Upgrade selectedUpgrade;

	/// <summary>
	/// An upgrade passed in comes back from the video mini game and is rented now, as the hero
	/// menu does with a skill; it is then the selected one. Otherwise the next available Combat
	/// upgrade is selected.
	/// </summary>
	public void Init(bool isResultFlow, Upgrade upgrade)
	{
		IsResultFlow = isResultFlow;

		if (buttonContinue != null)
		{
			buttonContinue.SetActive(isResultFlow);
		}

		if (upgrade != null)
		{
			UpgradeController.Instance.RentUpgrade(upgrade);
		}
		else
		{
			upgrade = UpgradeController.Instance.GetNextAvailableUpgrade(ArmyUpgradeCategory.Combat);
		}

		// The tiles show the army upgrades in the order of their IDs.
		GuiUpgradeSelector[] tiles = GetComponentsInChildren<GuiUpgradeSelector>(true);
		System.Collections.Generic.List<ArmyUpgrade> upgrades = UpgradeController.Instance.GetListOfUpgradesByType(ArmyUpgradeCategory.Combat);
		for (int i = 0; i < tiles.Length && i < upgrades.Count; i++)
		{
			tiles[i].InitUpgradeSelector(upgrades[i], upgrades[i] == upgrade);
		}

		if (upgrade != null)
		{
			ActionSelectedUpgrade(upgrade);
		}

		if (OnForgeMenuOpened != null)
		{
			OnForgeMenuOpened();
		}

		// The offer to keep last round's rentals is made once per result flow.
		if (isResultFlow && !OfferWasSeen && UpgradeController.Instance.RentedUpgradesLastRound.Count > 0)
		{
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ForgeOfferRentedSkills);
		}
	}

	public void ActionSelectedUpgrade(Upgrade upgrade)
	{
		selectedUpgrade = upgrade;
		if (OnSelectUpgrade != null)
		{
			OnSelectUpgrade(upgrade);
		}
	}

	/// <summary>
	/// The details' buy button: buys the selected upgrade's stage for rubies, or skips its running
	/// upgrade (UpgradeController.SkipUpgrade picks the price).
	/// </summary>
	public void ActionBuyAndSkipUpgrade()
	{
		if (selectedUpgrade != null)
		{
			UpgradeController.Instance.SkipUpgrade(selectedUpgrade.ID);
		}
	}

	/// <summary>
	/// The details' rent button, as on the hero screen: gold is taken before the video mini game
	/// opens; it returns here with the upgrade, and Init then rents it.
	/// </summary>
	public void ActionRentWithVideo()
	{
		if (selectedUpgrade == null)
		{
			return;
		}
		int price = selectedUpgrade.GetUpgradePrice();
		if (!Player.Instance.CurrentNation.HasEnoughGold(price))
		{
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new JalraRia.Reward(RewardType.Gold, price));
			return;
		}
		Player.Instance.CurrentNation.RemoveGold(price);
		MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, IsResultFlow, selectedUpgrade, GameScreen.Forge);
	}

	public void ActionClose()
	{
		OfferWasSeen = false;
		MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
	}

	/// <summary>
	/// After a cancelled game this only closes; otherwise training opens a new training room and
	/// other modes rejoin matchmaking.
	/// </summary>
	public void ActionContinue()
	{
		OfferWasSeen = false;
		if (GameController.Instance.GameCanceled)
		{
			ActionClose();
			return;
		}
		if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
		{
			NetworkController.Instance.CreateTrainingRoom();
		}
		else
		{
			NetworkController.Instance.JoinLobbyAndStartBattle(null, null);
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		if (buttonClose != null)
		{
			// The close button stays disabled during the early tutorial, as on the hero screen.
			buttonClose.interactable = TutorialController.Instance.CurrentTutorialStep >= 5;
		}
	}
}
