/*
 * Shows and hides the game's popup panels, each a serialized GameObject turned on by one value of
 * FeedbackScreen. OpenFeedbackScreen records the requested screen, picks the panel through a
 * switch and, for some panels, hands over its object parameter after a type check. If that check
 * fails, the record goes back to None. The recorded screen lives in one field; every write to it
 * raises OnFeedbackScreenChanged, and open and close calls then raise their own static events.
 * Awake publishes the component through the static Instance, so other code reaches it only after
 * that has run.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using JalraRia;
using JalraRia.Inapp_Billing;
using JalraRia.UI.Feedback;

/// <summary>
/// The order of values sets their numbers; None is 0. ChestResult has no panel of its own and
/// reuses the chest preview panel, and None has no case in OpenFeedbackScreen.
/// </summary>
public enum FeedbackScreen
{
	None,
	PlayerName,
	IABPackageInfo,
	ExitGame,
	NotEnoughCurrency,
	NoInternetConnection,
	BuffOverview,
	SwitchHost,
	FacebookConnect,
	FacebookInvite,
	ShopBought,
	ShopError,
	ShopRestore,
	OverrideWithCloudSave,
	ChangeLog,
	ChestPreview,
	ChestResult,
	ForceUpdate,
	ForgeOfferRentedSkills,
	WelcomeGift,
	IABSalePackage,
	DailyRubyChest,
	AllowNotifications,
	DailyReward,
	SpecialOfferAnnouncer,
	ChooseCardMode,
	GambleOrUseSkillCard,
	QuickEquipSkillCard,
	LeagueJoinTeam,
	LeagueJoinFailure,
	LeagueInviteProcessing,
	LeagueApplicationVerification,
	// The lock panel of a refused licence, signature or region: it stays open until the game quits.
	RegionLock,
	// Another name for None ("no feedback screen open"), as DialogController waits for it.
	NONE = None
}

public class UIFeedbackController : MonoBehaviour
{
	/// <summary>
	/// Listeners receive the screen as it is after the write, None included.
	/// </summary>
	public delegate void OnFeedbackScreenChangedHandler(FeedbackScreen feedbackScreen);
	public delegate void OnFeedbackScreenClosedHandler();
	public delegate void OnFeedbackScreenOpenedHandler();

	/// <summary>
	/// Compared with the stored "ChangeLogSeen" value; any stored value below it makes the change
	/// log due again.
	/// </summary>
	public static readonly int ChangeLogVersion = 1600;

	/// <summary>
	/// Set in Awake, so when two controllers exist the one that woke last is the one reached here.
	/// </summary>
	public static UIFeedbackController Instance;

	public static event OnFeedbackScreenChangedHandler OnFeedbackScreenChanged;
	public static event OnFeedbackScreenOpenedHandler OnFeedbackScreenOpened;
	public static event OnFeedbackScreenClosedHandler OnFeedbackScreenClosed;

	[SerializeField] GameObject ExitScreen;
	[SerializeField] GameObject PlayerName;
	[SerializeField] GameObject IABPackageInfo;
	[SerializeField] GameObject NotEnoughCurrency;
	[SerializeField] GameObject NotInternetConnection;
	[SerializeField] GameObject SwitchHost;
	[SerializeField] GameObject FacebookConnect;
	[SerializeField] GameObject FacebookInvite;
	[SerializeField] GameObject ForgeOfferRentedSkills;

	[SerializeField] GameObject BuffOverview;
	[SerializeField] GameObject ShopBought;
	[SerializeField] GameObject ShopError;
	[SerializeField] GameObject ShopRestore;
	[SerializeField] GameObject OverrideSave;
	[SerializeField] GameObject ChangeLog;

	[SerializeField] GameObject ChestPreview;
    [SerializeField] GameObject ForceUpdate;
	[SerializeField] GameObject WelcomeGift;
	[SerializeField] GameObject DailyRubyChest;

	[SerializeField] GameObject InappSale;

	[SerializeField] GameObject AllowNotifications;
	[SerializeField] GameObject SpecialOfferAnnouncer;
	[SerializeField] GameObject QuickEquipSkillCard;

	[SerializeField] GameObject LeagueJoinTeam;
	[SerializeField] GameObject LeagueJoinFailure;
	[SerializeField] GameObject LeagueInviteProcessing;
	[SerializeField] GameObject LeagueApplicationVerification;

	[SerializeField] GameObject RegionLock;

	[SerializeField] GameObject ChooseCardMode;
	[SerializeField] GameObject GambleOrUseSkillCard;

	/// <summary>
	/// Counts as open as soon as OpenFeedbackScreen starts, before the panel is active;
	/// CloseFeedbackScreen and CloseAllFeedbackScreens set it back to None.
	/// </summary>
	FeedbackScreen currentFeedbackScreen;
	public FeedbackScreen CurrentFeedbackScreen
	{
		get
		{
			return currentFeedbackScreen;
		}
		private set
		{
			currentFeedbackScreen = value;
			// Fires on every write, even when the value is unchanged, so a rejected open raises it
			// twice: once with the requested screen and once with None.
			if (OnFeedbackScreenChanged != null)
				OnFeedbackScreenChanged(currentFeedbackScreen);
		}
	}


	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Gives the same value as the CurrentFeedbackScreen getter.
	/// </summary>
	public FeedbackScreen GetCurrentFeedbackScreen()
	{
		return currentFeedbackScreen;
	}

	/// <summary>
	/// Looks at the real panel objects, not at the recorded screen, so a panel switched on
	/// elsewhere also counts; activeInHierarchy is false for every child while this object itself
	/// is inactive.
	/// </summary>
	public bool IsAnyFeedbackScreenOpen()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child != null && child.gameObject.activeInHierarchy)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The parameter must be of the type the chosen panel expects; otherwise most helpers reset the
	/// recorded screen to None and leave the panel hidden.
	/// </summary>
	public void OpenFeedbackScreen(FeedbackScreen feedbackScreen, object param = null)
	{
		// Set before the switch so that a helper can set it back to None when it turns the
		// parameter down.
		CurrentFeedbackScreen = feedbackScreen;

		switch (feedbackScreen)
		{
			case FeedbackScreen.PlayerName:
				OpenPlayerNameScreen();
				break;
			case FeedbackScreen.IABPackageInfo:
				OpenIABPackageInfoScreen(param);
				break;
			case FeedbackScreen.ExitGame:
				OpenExitScreen();
				break;
			case FeedbackScreen.NotEnoughCurrency:
				OpenNotEnoughCurrencyScreen(param);
				break;
			case FeedbackScreen.NoInternetConnection:
				OpenNoInternetConnectionScreen();
				break;
			case FeedbackScreen.BuffOverview:
				OpenBuffOverviewScreen();
				break;
			case FeedbackScreen.SwitchHost:
				OpenSwitchHostScreen();
				break;
			case FeedbackScreen.FacebookConnect:
				OpenFacebookConnectScreen();
				break;
			case FeedbackScreen.FacebookInvite:
				OpenFacebookInviteScreen();
				break;
			case FeedbackScreen.ShopBought:
				OpenShopBoughtScreen(param);
				break;
			case FeedbackScreen.ShopError:
				OpenShopErrorScreen();
				break;
			case FeedbackScreen.ShopRestore:
				OpenShopRestoreScreen();
				break;
			case FeedbackScreen.OverrideWithCloudSave:
				OpenOverrideWithCloudSaveScreen();
				break;
			case FeedbackScreen.ChangeLog:
				OpenChangeLogScreen();
				break;
			case FeedbackScreen.ChestPreview:
				// Both chest cases open the same panel, and the flag tells InitChest whether to
				// show a preview (true) or a result (false).
				OpenChestPreview(param, true);
				break;
			case FeedbackScreen.ChestResult:
				OpenChestPreview(param, false);
				break;
			case FeedbackScreen.ForceUpdate:
				OpenForceUpdate();
				break;
			case FeedbackScreen.ForgeOfferRentedSkills:
				OpenForgeOfferRentedSkills(param);
				break;
			case FeedbackScreen.WelcomeGift:
				OpenWelcomeGift();
				break;
			case FeedbackScreen.IABSalePackage:
				OpenIabSaleOfferScreen(param);
				break;
			case FeedbackScreen.DailyRubyChest:
				OpenDailyRubyChest(param);
				break;
			case FeedbackScreen.AllowNotifications:
				AllowNotifications.SetActive(true);
				break;
			case FeedbackScreen.SpecialOfferAnnouncer:
				SpecialOfferAnnouncer.SetActive(true);
				break;
			case FeedbackScreen.QuickEquipSkillCard:
				OpenQuickEquipSkillCard(param);
				break;
			case FeedbackScreen.LeagueJoinTeam:
				LeagueJoinTeam.SetActive(true);
				break;
			case FeedbackScreen.LeagueJoinFailure:
				LeagueJoinFailure.SetActive(true);
				break;
			case FeedbackScreen.LeagueInviteProcessing:
				LeagueInviteProcessing.SetActive(true);
				break;
			case FeedbackScreen.LeagueApplicationVerification:
				LeagueApplicationVerification.SetActive(true);
				break;
			case FeedbackScreen.RegionLock:
				RegionLock.SetActive(true);
				break;
			case FeedbackScreen.ChooseCardMode:
				ChooseCardMode.SetActive(true);
				break;
			case FeedbackScreen.GambleOrUseSkillCard:
				OpenGambleOrUseSkillCard(param);
				break;
		}

		// Raised after the switch whatever happened inside it, so it also fires when a helper
		// refused to open a panel.
		if (OnFeedbackScreenOpened != null)
			OnFeedbackScreenOpened();
	}

	/// <summary>
	/// The record is reset and the change event raised before the panel is turned off, so change
	/// listeners still see the panel active.
	/// </summary>
	public void CloseFeedbackScreen(GameObject screen)
	{
		CurrentFeedbackScreen = FeedbackScreen.None;
		screen.SetActive(false);
		if (OnFeedbackScreenClosed != null)
			OnFeedbackScreenClosed();
	}

	/// <summary>
	/// Only the objects listed here are deactivated. ForceUpdate, ForgeOfferRentedSkills,
	/// WelcomeGift, DailyRubyChest, InappSale, the announcer, the notifications, quick equip and
	/// league panels keep their current state.
	/// </summary>
	public void CloseAllFeedbackScreens()
	{
		// Reset first, so change listeners run before any panel is hidden.
		CurrentFeedbackScreen = FeedbackScreen.None;

		IABPackageInfo.SetActive(false);
		PlayerName.SetActive(false);
		ExitScreen.SetActive(false);
		NotEnoughCurrency.SetActive(false);
		NotInternetConnection.SetActive(false);

		BuffOverview.SetActive(false);
		SwitchHost.SetActive(false);
		FacebookConnect.SetActive(false);
		FacebookInvite.SetActive(false);
		ShopBought.SetActive(false);
		ShopError.SetActive(false);
		ShopRestore.SetActive(false);
		OverrideSave.SetActive(false);
		ChangeLog.SetActive(false);
		ChestPreview.SetActive(false);

		if (OnFeedbackScreenClosed != null)
			OnFeedbackScreenClosed();

	}

	public bool CheckForOpenChangeLogScreen()
	{
		// Opens only when TutorialController exists and the tutorial is over. With nothing stored,
		// 0 < 1600 and the log opens. The controller does not write the key here.
		if (ObscuredPrefs.GetInt("ChangeLogSeen", 0) < ChangeLogVersion && TutorialController.Instance != null && !TutorialController.Instance.IsInTutorial)
		{
			OpenFeedbackScreen(FeedbackScreen.ChangeLog);
			// True tells the caller a panel was opened in this call.
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the lock panel whose only button quits the game. The start panels wait while it is
	/// the current feedback screen, so no later panel opens over it.
	/// </summary>
	public void OpenRegionLock()
	{
		OpenFeedbackScreen(FeedbackScreen.RegionLock);
	}

    public bool CheckForOpenForceUpdate()
    {
        // Depends on the Balancing flag; with no Balancing instance it returns false and nothing
        // opens.
        if (Balancing.Instance != null && Balancing.Instance.ForceUpdate)
        {
            OpenFeedbackScreen(FeedbackScreen.ForceUpdate);
            return true;
        }
        return false;
    }

    #region Open Screens
    private void OpenExitScreen()
	{
		ExitScreen.SetActive(true);
	}

	void OpenNotEnoughCurrencyScreen(object param)
	{
		// A null parameter fails the is test too, so no panel opens without a Reward.
		if (!(param is Reward))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}

		// The panel is activated before InitScreen, so its component is already active while it
		// fills in.
		NotEnoughCurrency.SetActive(true);
		UINotEnoughCurrency screen = NotEnoughCurrency.GetComponent<UINotEnoughCurrency>();
		screen.InitScreen((Reward)param);
	}

	void OpenNoInternetConnectionScreen()
	{
		NotInternetConnection.SetActive(true);
	}

	void OpenPlayerNameScreen()
	{
		// During the tutorial the name panel is held back until step 4. The recorded screen stays
		// PlayerName while nothing is shown.
		if (TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep < 4)
			return;

		PlayerName.SetActive(true);
	}

	void OpenIABPackageInfoScreen(object param)
	{
		// DailyOffer is tried first, so an object that passes both casts gets the promotion
		// layout; neither type, or null, resets the record to None.
		DailyOffer promoPackage = param as DailyOffer;
		if (promoPackage != null)
		{
			IABPackageInfo.SetActive(true);
			UIInappPackageInfo screen = IABPackageInfo.GetComponent<UIInappPackageInfo>();
			screen.InitPromoPackageInfo(promoPackage);
			return;
		}

		IABItem package = param as IABItem;
		if (package != null)
		{
			IABPackageInfo.SetActive(true);
			UIInappPackageInfo screen = IABPackageInfo.GetComponent<UIInappPackageInfo>();
			screen.InitPackageInfo(package);
			return;
		}

		CurrentFeedbackScreen = FeedbackScreen.None;
	}

	void OpenShopBoughtScreen(object param)
	{
		// Only an IABItem fills the bought panel; anything else clears the recorded screen.
		if (!(param is IABItem))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}

		ShopBought.SetActive(true);
		UIShopBoughtFeedback screen = ShopBought.GetComponent<UIShopBoughtFeedback>();
		screen.InitBoughtFeedback((IABItem)param);
	}

	void OpenShopErrorScreen()
	{
		ShopError.SetActive(true);
	}

	void OpenShopRestoreScreen()
	{
		ShopRestore.SetActive(true);
	}

	void OpenBuffOverviewScreen()
	{
		BuffOverview.SetActive(true);
	}

	void OpenSwitchHostScreen()
	{
		SwitchHost.SetActive(true);
	}

	void OpenFacebookConnectScreen()
	{
		FacebookConnect.SetActive(true);
	}

	void OpenFacebookInviteScreen()
	{
		FacebookInvite.SetActive(true);
	}

	void OpenOverrideWithCloudSaveScreen()
	{
		OverrideSave.SetActive(true);
	}

	void OpenChangeLogScreen()
	{
		ChangeLog.SetActive(true);
	}

	void OpenChestPreview(object param, bool preview)
	{
		// Both the parameter type and the GuiChestPreview component are checked before activation,
		// so the panel is never shown without data.
		if (!(param is ChestOffer))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}
		GuiChestPreview c = ChestPreview.GetComponent<GuiChestPreview>();
		if (c == null)
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}
		ChestPreview.SetActive(true);
		c.InitChest((ChestOffer)param, preview);
		return;
	}

	void OpenForceUpdate()
	{
		ForceUpdate.SetActive(true);
	}


	void OpenForgeOfferRentedSkills(object param)
	{
		// The price is the sum of the instant skip prices of the upgrades rented last round; with
		// no upgrades the sum and both prices are 0.
		List<ArmyUpgrade> upgrades = UpgradeController.Instance.RentedUpgradesLastRound;
		int price = 0;
		foreach (ArmyUpgrade upgrade in upgrades)
		{
			price += upgrade.GetInstantUpgradeSkipPrice();
		}

		// Mathf.RoundToInt rounds the discount to a whole number; a total of 250 with a discount
		// fraction of 0.2 gives a discount of 50 and an actual price of 200.
		int discount = Mathf.RoundToInt((((float)price) * Balancing.Instance.WonMatchSkillOfferDiscount));
		int actualPrice = price - discount;

		DebugController.Log("### total price: " + price + " discount price: " + actualPrice);

		UIForgeOfferRentedSkills screen = ForgeOfferRentedSkills.GetComponent<UIForgeOfferRentedSkills>();
		// Init gets the discounted price first, then the full price, and runs before the panel is
		// activated.
		screen.Init(actualPrice, price);
		ForgeOfferRentedSkills.SetActive(true);
	}

	void OpenWelcomeGift()
	{
		WelcomeGift.SetActive(true);
	}

	void OpenIabSaleOfferScreen(object param)
	{
		string saleProductKey;
		// The default end is the server or local UTC time plus InappSaleDurationInHours whole
		// hours, put in the hours slot of the TimeSpan; for example, 24 gives now plus one day.
		DateTime saleEnd = TimeController.GetServerOrLocalUtcTime() + new TimeSpan(0, Balancing.Instance.InappSaleDurationInHours, 0, 0);

		if (param is string)
		{
			// A plain product key keeps the default end time.
			saleProductKey = (string)param;
		}
		else if(param is ActiveSale)
		{
			var data = (ActiveSale)param;
			saleProductKey = data.SaleProductId;
			// An ActiveSale brings its own end time, which replaces the default.
			saleEnd = data.SaleEnd;
		}
		else
		{
			DebugController.LogWarning("Failed to parse param of OpenIabSaleOfferScreen(), unable to open Sale-Popup!");
			// Returns with the recorded screen still IABSalePackage, and no panel is activated.
			return;
		}
		InappSale.SetActive(true);
		GuiPanelInappSale guiPanelInappSale = InappSale.GetComponent<GuiPanelInappSale>();
		if (guiPanelInappSale != null)
			guiPanelInappSale.Init(saleProductKey, saleEnd);

		// The sale is handed to PlayerOfferController with the same key and end time that the
		// panel shows, but only when that controller exists.
		if (PlayerOfferController.Instance() != null)
		{
			PlayerOfferController.Instance().AddNewSale(saleProductKey, saleEnd);
		}
	}

	void OpenDailyRubyChest(object param)
	{
		// When the reference is missing it logs a warning and shows nothing.
		if(DailyRubyChest == null)
		{
			DebugController.LogWarning("Unable to open DailyRubyChest, reference on UIFeedbackController is null!");
			return;
		}
		DailyRubyChest.SetActive(true);
	}

	void OpenQuickEquipSkillCard(object param)
	{
		// The long-pressed skill button hands over the type of the skill that the chosen card
		// replaces.
		QuickEquipSkillCard.SetActive(true);
		QuickEquipSkillCard.GetComponent<JalraRia.UI.UIQuickEquipActiveSkill>().InitScreen((JalraRia.ActiveSkills.ActiveSkillType)param);
	}

	void OpenGambleOrUseSkillCard(object param)
	{
		// Only ActiveSkillData fills this panel; any other parameter resets the record to None.
		if (!(param is JalraRia.ActiveSkills.ActiveSkillData))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}

		GambleOrUseSkillCard.SetActive(true);
		// Activated first, then the component gets the skill data through InitScreen.
		GambleOrUseSkillCard.GetComponent<UIGambleOrUseSkillCard>().InitScreen((JalraRia.ActiveSkills.ActiveSkillData)param);
	}

	#endregion Open Screens
}
