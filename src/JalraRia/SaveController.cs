/*
 * Collects every game subsystem's state into a SaveGame and restores it, acting as the scene-wide
 * coordinator reached through the static Instance set in Awake. Start schedules the first
 * LoadSave, which feeds each subsystem's LoadValues, marks the save as loaded and raises
 * OnSaveGameLoaded. Save only runs after that and is triggered again whenever the app pauses. Play
 * time is tracked as stored ticks plus the time elapsed since the last load, and that total
 * decides whether a cloud save is newer and should be offered as an override. After loading, the
 * class also starts server registration once a device id exists.
 */
using System;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using SA.Common.Pattern;
using JalraRia.ActiveSkills;
using JalraRia.Hero;
using JalraRia.Inapp_Billing;
using JalraRia.AlvaRia.Sound;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using JalraRia.UI;
using UnityEngine;

namespace JalraRia
{
	public class SaveController : MonoBehaviour
	{
		public delegate void SaveGameLoadedHandler();

		/// <summary>
		/// Set in Awake; the last instance to wake wins, with no duplicate check.
		/// </summary>
		public static SaveController Instance;

		private Audio audioSystem;

		/// <summary>
		/// Set true by the successful registration callback; the failure handler only writes it
		/// while it is still false.
		/// </summary>
		private bool isPlayerRegisteredOrInOfflineMode;

		/// <summary>
		/// Moment the last load finished; elapsed time since then is added to
		/// ticksTimePlayedInSaveGame to get total play time.
		/// </summary>
		private DateTime timeWhenSaveGameWasLoaded;

		/// <summary>
		/// Play time in ticks accumulated before the current load, read from the "PlayedTime" pref
		/// or taken from an overriding cloud save.
		/// </summary>
		private long ticksTimePlayedInSaveGame;

		private SaveGame currentSaveGame;

		/// <summary>
		/// Cloud save found to have more play time than the local state, kept until
		/// OverrideLocalSaveWithCloud accepts or discards it.
		/// </summary>
		private SaveGame saveFromCloud;

		/// <summary>
		/// Set when a newer cloud save arrives away from the main screen, so the override prompt
		/// can be shown once the player returns there.
		/// </summary>
		private bool showOverrideFeedback;

		/// <summary>
		/// Snapshot from the TestSave context-menu action, reloaded by TestLoadFromCloud in the
		/// Windows editor.
		/// </summary>
		private SaveGame testCloudSaveGame;

		/// <summary>
		/// Becomes true at the end of LoadSave and gates both Save and the reload on resume.
		/// </summary>
		public bool SavegameLoaded { get; private set; }

		/// <summary>
		/// Raised after a normal or override load but not after a resume refresh.
		/// </summary>
		public static event SaveGameLoadedHandler OnSaveGameLoaded;

		public bool IsCloudSaveEnabled()
		{
			// Stored as an int flag in ObscuredPrefs; anything other than 1, including the missing
			// default 0, counts as disabled.
			return ObscuredPrefs.GetInt("CloudSave", 0) == 1;
		}

		public void EnableCloudSave(bool active)
		{
			ObscuredPrefs.SetInt("CloudSave", (!active) ? 0 : 1);
		}

		public void SyncCloudSave()
		{
		}

		public void Save()
		{
			// A pause before the first load finishes returns here, so subsystem state that was
			// never loaded is not written.
			if (!SavegameLoaded)
			{
				return;
			}
			// A new SaveGame is built on every call; LegionData, GameStateData, WorldData and
			// MysteryChestData are never assigned here and stay null.
			currentSaveGame = new SaveGame();
			currentSaveGame.PlayerData = Player.Instance.SaveValues();
			currentSaveGame.UpgradeData = UpgradeController.Instance.SaveValues();
			currentSaveGame.HeroSkillData = HeroSkillController.Instance.SaveValues();
			currentSaveGame.IabData = IABController.Instance.SaveValues();
			currentSaveGame.BuffData = BuffController.Instance.SaveValues();
			currentSaveGame.MissionData = MissionController.Instance.SaveValues();
			currentSaveGame.PlayerStatsData = PlayerStats.Instance.SaveValues();
			currentSaveGame.TutorialData = TutorialController.Instance.SaveValues();
			currentSaveGame.OptionData = OptionController.Instance.SaveValues();
			currentSaveGame.AppOfTheDayData = AppOfTheDayController.Instance.SaveValues();
			currentSaveGame.ServerCommunicationData = ServerCommunicationController.Instance.SaveValues();
			currentSaveGame.PlayerOffers = PlayerOfferController.Instance().SaveValues();
			currentSaveGame.ShareData = ShareController.Instance.SaveValues();
			currentSaveGame.PreOfferwallData = PreOfferwallController.Instance.SaveValues();
			currentSaveGame.RemoteNotficationData = RemoteNotificationController.Instance.SaveValues();
			currentSaveGame.TreasureChamberData = TreasureChestController.Instance.SaveValues();
			currentSaveGame.SkillCardsData = SkillCardController.Instance.SaveValues();
			currentSaveGame.SpecialOfferData = SpecialOfferController.SaveValues();
			currentSaveGame.LeagueData = LeagueController.SaveValues();
			currentSaveGame.TrackingStatsData = AnalyticsController.Instance.SaveValues();
			currentSaveGame.CompetitionData = CompetitionController.Instance.SaveValues();
			currentSaveGame.GoldSessionData = GameController.Instance.SaveValues();
			// These save calls put nothing into currentSaveGame.
			GameState.Instance.SaveValues();
			FriendsController.Instance.SaveValues();
			// audioSystem is only set in Start, so a Save before Start skips audio.
			if (audioSystem != null)
			{
				audioSystem.SaveValues();
			}
			// Example: 36,000,000,000 stored ticks (one hour) plus 5 minutes since load
			// (3,000,000,000 ticks) gives 39,000,000,000.
			currentSaveGame.PlayedTime = DateTime.Now.Subtract(timeWhenSaveGameWasLoaded).Ticks + ticksTimePlayedInSaveGame;
			// The total is written as a decimal string, which LoadSave later parses with
			// long.Parse as the new baseline.
			ObscuredPrefs.SetString("PlayedTime", currentSaveGame.PlayedTime.ToString());
			// Flushes ObscuredPrefs after all subsystems and the play time have been written.
			ObscuredPrefs.Save();
			DebugController.Log("Game saved local!");
			SaveToCloud(currentSaveGame);
		}

		public void LoadCloudSave(SaveGame saveGame)
		{
			// Flagging the save as cloud routes it through the play-time comparison in LoadSave
			// instead of applying it directly.
			saveGame.IsCloudSave = true;
			LoadSave(saveGame);
		}

		[ContextMenu("TestSave")]
		private void TestSave()
		{
			Save();
			testCloudSaveGame = currentSaveGame;
		}

		[ContextMenu("TestLoadFromCloud")]
		private void TestLoadFromCloud()
		{
			// Only the Windows editor reloads the stored test snapshot, as an override; Android
			// opens the Google Play saved-games picker and iOS does nothing.
			switch (Application.platform)
			{
			case RuntimePlatform.WindowsEditor:
				if (testCloudSaveGame != null)
				{
					LoadSave(testCloudSaveGame, true);
				}
				break;
			case RuntimePlatform.Android:
				DebugController.Log("Show load cloud save");
				Singleton<GooglePlaySavedGamesManager>.Instance.ShowSavedGamesUI("JalraRia Saves", 2, true, true);
				break;
			case RuntimePlatform.IPhonePlayer:
				break;
			default:
				DebugController.LogWarning("No Sync for '" + Application.platform + "' integrated!");
				break;
			}
		}

		public void OverrideLocalSaveWithCloud(bool doOverride)
		{
			// The pending prompt flag is cleared whichever answer is given.
			showOverrideFeedback = false;
			if (doOverride)
			{
				if (saveFromCloud != null)
				{
					// Loading as an override skips the cloud comparison and adopts the cloud
					// save's play time.
					LoadSave(saveFromCloud, true);
				}
			}
			else
			{
				// Declining drops the held cloud save.
				saveFromCloud = null;
			}
		}

		private void Awake()
		{
			Instance = this;
		}

		private void OnEnable()
		{
			// Each subscription is paired with a removal in OnDisable, so a disabled controller
			// receives no callbacks.
			ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
			ServerCommunicationController.OnPlayerRegisteredFailed += HandleOnPlayerRegisteredFailed;
			GameState.OnDeviceIdFetched += HandleOnDeviceIdFetched;
			MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
		}

		private void OnDisable()
		{
			ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
			ServerCommunicationController.OnPlayerRegisteredFailed -= HandleOnPlayerRegisteredFailed;
			GameState.OnDeviceIdFetched -= HandleOnDeviceIdFetched;
			MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
		}

		private void Start()
		{
			// Cached for Save; LoadSave instead asks AudioLocator each time.
			audioSystem = AudioLocator.GetAudio();
			// The first load runs half a second after Start through the parameterless LoadSave,
			// which passes a fresh local SaveGame.
			Invoke("LoadSave", 0.5f);
		}

		private void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				// Pausing always attempts a save; Save itself returns if nothing is loaded yet.
				Save();
				return;
			}
			// Resuming reloads local state only after the first load, from tutorial step 3 on, and
			// not on the main, store, shop or treasure-chamber screens or while a chest preview or
			// result is shown.
			if (!SavegameLoaded)
			{
				return;
			}
			if (TutorialController.Instance.CurrentTutorialStep < 3)
			{
				return;
			}
			if (MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen || MainUIController.Instance.CurrentGameScreen == GameScreen.StoreCurrency || MainUIController.Instance.CurrentGameScreen == GameScreen.StoreHeroes || MainUIController.Instance.CurrentGameScreen == GameScreen.Shop || MainUIController.Instance.CurrentGameScreen == GameScreen.TreasureChamber)
			{
				return;
			}
			FeedbackScreen currentFeedbackScreen = UIFeedbackController.Instance.CurrentFeedbackScreen;
			if (currentFeedbackScreen == FeedbackScreen.ChestPreview || currentFeedbackScreen == FeedbackScreen.ChestResult)
			{
				return;
			}
			// LoadSaveRefresh reloads without raising OnSaveGameLoaded.
			Invoke("LoadSaveRefresh", 0.5f);
		}

		private void SaveToCloud(SaveGame saveGame)
		{
		}

		private void LoadSave()
		{
			// A fresh SaveGame has IsCloudSave false and null data fields, so it goes straight to
			// the per-subsystem load.
			LoadSave(new SaveGame());
		}

		private void LoadSaveRefresh()
		{
			LoadSave(new SaveGame(), false, true);
		}

		public bool ShowCloudSaveOverrideFeedback()
		{
			return showOverrideFeedback;
		}

		private void LoadSave(SaveGame saveGame, bool isOverride = false, bool isRefresh = false)
		{
			// The cloud comparison applies only to cloud saves that are not overrides; builds
			// whose bundle version contains "b" skip it and load the cloud data directly.
			if (!isOverride && !Helpers.GetBundleVersion().Contains("b") && saveGame.IsCloudSave)
			{
				// The "ShowOverrideCloudSave" pref, default 1, must be 1 for the prompt; otherwise
				// the cloud save is ignored.
				if (ObscuredPrefs.GetInt("ShowOverrideCloudSave", 1) == 1)
				{
					Debug.Log("SaveController.LoadSave");
					Debug.Log("ticksTimePlayedInSaveGame " + ticksTimePlayedInSaveGame);
					Debug.Log("saveGame.PlayedTime " + saveGame.PlayedTime);
					Debug.Log("DateTime.Now.Subtract(timeWhenSaveGameWasLoaded).Ticks  " + DateTime.Now.Subtract(timeWhenSaveGameWasLoaded).Ticks);
					Debug.Log("ticksTimePlayedInSaveGame  " + ticksTimePlayedInSaveGame);
					// Example: with 2 hours of local play time, a cloud save holding 3 hours is
					// kept and offered; one holding 1 hour is dropped without a prompt.
					if (saveGame.PlayedTime > DateTime.Now.Subtract(timeWhenSaveGameWasLoaded).Ticks + ticksTimePlayedInSaveGame)
					{
						saveFromCloud = saveGame;
						if (MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen)
						{
							UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.OverrideWithCloudSave);
						}
						else
						{
							showOverrideFeedback = true;
						}
					}
				}
				// A cloud save reaches the load below only through the override path.
				return;
			}
			// Player loads first because the upgrade load reads the current nation from it.
			Player.Instance.LoadValues(saveGame.PlayerData);
			UpgradeController.Instance.LoadValues(Player.Instance.CurrentNation.GetNationType(), saveGame.UpgradeData);
			HeroSkillController.Instance.LoadValues(saveGame.HeroSkillData);
			IABController.Instance.LoadValues(saveGame.IabData);
			BuffController.Instance.LoadValues(saveGame.BuffData);
			MissionController.Instance.LoadValues(saveGame.MissionData);
			GameState.Instance.LoadValues();
			PlayerStats.Instance.LoadValues(saveGame.PlayerStatsData);
			TutorialController.Instance.LoadValues(saveGame.TutorialData);
			OptionController.Instance.LoadValues(saveGame.OptionData);
			AppOfTheDayController.Instance.LoadValues(saveGame.AppOfTheDayData);
			ServerCommunicationController.Instance.LoadValues(saveGame.ServerCommunicationData);
			PlayerOfferController.Instance().LoadValues(saveGame.PlayerOffers);
			ShareController.Instance.LoadValues(saveGame.ShareData);
			PreOfferwallController.Instance.LoadValues(saveGame.PreOfferwallData);
			RemoteNotificationController.Instance.LoadValues(saveGame.RemoteNotficationData);
			TreasureChestController.Instance.LoadValues(saveGame.TreasureChamberData);
			SkillCardController.Instance.LoadValues(saveGame.SkillCardsData);
			SpecialOfferController.LoadValues(saveGame.SpecialOfferData);
			LeagueController.LoadValues(saveGame.LeagueData);
			AudioLocator.GetAudio().LoadValues();
			AnalyticsController.Instance.LoadValues(saveGame.TrackingStatsData);
			CompetitionController.Instance.LoadValues(saveGame.CompetitionData);
			GameController.Instance.LoadValues(saveGame.GoldSessionData);
			FriendsController.Instance.LoadValues();
			// With a known device id, registration starts now outside the tutorial; otherwise the
			// fetched id arrives in HandleOnDeviceIdFetched, which registers.
			if (!string.IsNullOrEmpty(GameState.Instance.DeviceId))
			{
				if (!TutorialController.Instance.IsInTutorial)
				{
					RegisterPlayer();
				}
			}
			else
			{
				GameState.Instance.LoadDeviceID();
			}
			if (isOverride)
			{
				// One tick above the cloud total means that same cloud save no longer compares as
				// newer.
				ticksTimePlayedInSaveGame = saveGame.PlayedTime + 1;
			}
			else
			{
				string @string = ObscuredPrefs.GetString("PlayedTime", "0");
				// long.Parse throws if the stored string is not a number.
				ticksTimePlayedInSaveGame = long.Parse(@string);
			}
			SavegameLoaded = true;
			// Refresh loads stay silent, so listeners only react to the initial or an override
			// load.
			if (!isRefresh && SaveController.OnSaveGameLoaded != null)
			{
				SaveController.OnSaveGameLoaded();
			}
			DebugController.Log("Game Loaded!");
			// Reset last, so time spent inside the load is not counted as played.
			timeWhenSaveGameWasLoaded = DateTime.Now;
		}

		private void HandleOnGameScreenChanged(GameScreen gameScreen)
		{
			// Shows the deferred prompt on the next arrival at the main screen outside the
			// tutorial, then clears the flag so it appears once.
			if (gameScreen == GameScreen.MainScreen && TutorialController.Instance != null && !TutorialController.Instance.IsInTutorial && showOverrideFeedback)
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.OverrideWithCloudSave);
				showOverrideFeedback = false;
			}
		}

		private void HandleOnDeviceIdFetched(string deviceId)
		{
			// The id is stored first; RegisterPlayer still returns early during the tutorial.
			GameState.Instance.DeviceId = deviceId;
			RegisterPlayer();
		}

		private void HandleOnPlayerRegistered(string playerId)
		{
			DebugController.Log("HandleOnPlayerRegistered: " + playerId);
			if (!isPlayerRegisteredOrInOfflineMode)
			{
				isPlayerRegisteredOrInOfflineMode = true;
			}
		}

		private void HandleOnPlayerRegisteredFailed(bool isBackendServerOnline)
		{
			DebugController.Log("HandleOnPlayerRegisteredFailed");
			if (!isPlayerRegisteredOrInOfflineMode)
			{
				GameState.Instance.UserIdFromServer = "-9999";
				isPlayerRegisteredOrInOfflineMode = false;
			}
		}

		private void RegisterPlayer()
		{
			// Registers only outside the tutorial, when not yet registered and the backend is
			// marked online; the server user id is set to "-9999" first.
			if (!TutorialController.Instance.IsInTutorial && !ServerCommunicationController.Instance.IsRegisteredOnServer && Balancing.Instance.isBackendServerOnline)
			{
				GameState.Instance.UserIdFromServer = "-9999";
				// A name equal to the localized "Player.Name" term is not sent; the player is
				// asked for a name instead, if the feedback UI exists.
				if (Player.Instance.PlayerName != ScriptLocalization.Get("Player.Name"))
				{
					ServerCommunicationController.Instance.Register(Player.Instance.PlayerName);
				}
				else if (UIFeedbackController.Instance != null)
				{
					UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.PlayerName);
				}
			}
		}
	}
}
