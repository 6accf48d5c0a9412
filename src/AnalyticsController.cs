/*
 * Collects gameplay, screen, purchase and currency events, tags most of them with the nation level
 * and the Adjust network, and sends them to Flurry with a delay. Each Log method first checks the
 * build and the device id, then adds an eventData entry to eventQueue instead of calling Flurry
 * directly. A coroutine started in Awake removes one entry from the front of the queue every five
 * seconds and passes it to the Flurry call that matches its type. When the app pauses, the queue
 * is drained at once, and the coroutine restarts on resume. On quit it is drained until empty.
 * Handlers registered in OnEnable turn game events into log calls and Google Play event
 * submissions, and TrackingStats is saved and loaded through SaveValues and LoadValues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Analytics;
using com.adjust.sdk;
using JalraRia;

using CodeStage.AntiCheat.ObscuredTypes;

public class AnalyticsController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake to the last instance that woke; the other game systems reach the logger through
	/// this field.
	/// </summary>
	public static AnalyticsController Instance;

	/// <summary>
	/// Events from any device whose GameState.DeviceId is in this list are not queued. Awake adds
	/// its ids to whatever entries the inspector already set.
	/// </summary>
	public List<string> TestDeviceIds = new List<string>();

	public readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

	/// <summary>
	/// Which one-time tracking events were already sent; kept in the save game.
	/// </summary>
	public TrackingState TrackingStats = new TrackingState();

	public int SplitAttackCount = 0;

	public int RangeAttackCount = 0;

	public int HeroAbilityCount = 0;

	public int PowerUpCount = 0;

	#region FLURRY
	
	/// <summary>
	/// Chooses the Flurry call PushNextEventToFlurry makes: a plain event, the start of a timed
	/// event, or its end.
	/// </summary>
	public enum FlurryEventType 
	{
		Event = 0,
		BeginLogEvent = 1,
		EndLogEvent = 2,
	}
	
	/// <summary>
	/// One queued Flurry call. The data dictionary may be the caller's own object, as in the
	/// dictionary overload of LogEvent.
	/// </summary>
	private struct eventData 
	{
		public string eventName;
		public Dictionary<string, string> data;
		public FlurryEventType type;
	}
	
	[Header("Flurry Settings")]
	[SerializeField] private string _iosApiKey = string.Empty;
	[SerializeField] private string _androidApiKey = string.Empty;
	
	/// <summary>
	/// First in, first out: the Log methods append, and PushNextEventToFlurry removes index 0.
	/// </summary>
	private List<eventData> eventQueue = new List<eventData>();

	#endregion //FLURRY
	
	/// <summary>
	/// Tags the screen event with only the Adjust network, with no nation level. Without
	/// GameState.Instance nothing is queued, because the device id can't be checked.
	/// </summary>
	public void LogScreen(string screen) 
	{
		string adjustNetwork;
		if (AdjustIoController.Instance != null) 
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		// Only builds that are neither editor nor debug, on devices not in TestDeviceIds, queue
		// events; this same test appears in every queuing method.
		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			// TRAINING SCREEN ALIAS
			if (screen.Equals(GameScreen.Battle.ToString()) && GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
			{
				// So a Battle screen in training mode is queued as "ScreenTraining" and never as
				// "ScreenBattle".
				screen = "Training";
			}

			eventQueue.Add(new eventData() 
			               {
				eventName = "Screen" + screen,
				data = new Dictionary<string, string>() 
				             		{
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});
		}
	}
	
	/// <summary>
	/// Each LogEvent overload reads the nation level and the Adjust network, falling back to
	/// "unknown" for each and logging the gap, and then applies the same GameState and build checks
	/// before queuing.
	/// </summary>
	public void LogEvent(string eventID) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}
				
		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventQueue.Add(new eventData() 
				{
				eventName = eventID,
				data = new Dictionary<string, string>() 
					{	
					{"NationLevel", nationLevel},
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});
		}
	}
	
	/// <summary>
	/// The extra pair goes into the same dictionary as the fixed keys, so an extraDataKey of
	/// "NationLevel" or "AdjustTracker" makes the collection initializer throw a duplicate-key
	/// ArgumentException.
	/// </summary>
	public void LogEvent(string eventID, string extraDataKey, string extraDataValue, bool logWithGameAnalytics = true) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}

		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}
		
		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{

			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>() 
				             		{
					{extraDataKey, extraDataValue},
					{"NationLevel", nationLevel},
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});

		}
	}
	
	/// <summary>
	/// Same as the one-pair overload with two pairs; equal keys among the pairs also throw when the
	/// dictionary is built.
	/// </summary>
	public void LogEvent(string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2, string extraDataValue2) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}

		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}
		
		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{

			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>() 
				             		{
					{extraDataKey1, extraDataValue1},
					{extraDataKey2, extraDataValue2},
					{"NationLevel", nationLevel},
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});
		}
	}
	
	public void LogEvent(string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2, string extraDataValue2, string extraDataKey3, string extraDataValue3) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}

		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>() 
				             		{
					{extraDataKey1, extraDataValue1},
					{extraDataKey2, extraDataValue2},
					{extraDataKey3, extraDataValue3},
					{"NationLevel", nationLevel},
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});
		}
	}
	
	public void LogEvent(string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2, string extraDataValue2, string extraDataKey3, string extraDataValue3, string extraDataKey4, string extraDataValue4) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}

		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}

		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>() 
				             		{
					{extraDataKey1, extraDataValue1},
					{extraDataKey2, extraDataValue2},
					{extraDataKey3, extraDataValue3},
					{extraDataKey4, extraDataValue4},
					{"NationLevel", nationLevel},
					{"AdjustTracker", adjustNetwork},
				},
				type = FlurryEventType.Event,
			});
		}
	}
	
	/// <summary>
	/// Adds "NationLevel" and "AdjustTracker" to the caller's dictionary itself and queues that
	/// same object, so a caller must not reuse the dictionary or pass one that already holds these
	/// keys.
	/// </summary>
	public void LogEvent(string eventID, Dictionary<string, string> eventData) 
	{
		string nationLevel;
		if (Player.Instance != null && Player.Instance.CurrentNation != null)
		{
			nationLevel = Player.Instance.CurrentNation.Level.ToString();
		}
		else
		{
			nationLevel = "unknown";
			DebugController.Log("Player.Instance.CurrentNation is null!");
		}
		
		string adjustNetwork;
		if (AdjustIoController.Instance != null)
		{
			adjustNetwork = AdjustIoController.Instance.CurrentNetwork;
		}
		else
		{
			adjustNetwork = "unknown";
			DebugController.Log("AdjustIoController.Instance is null!");
		}
		
		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		// The limit is checked before the two fixed keys are added, so up to 10 entries can reach
		// Flurry. The check comes before the build filter, so it also throws in the editor.
		if (eventData.Count > 8) 
		{
			throw new Exception("Only 8 parameters allowed!");
		}
		
		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventData.Add("NationLevel", nationLevel);
			eventData.Add("AdjustTracker", adjustNetwork);
			eventQueue.Add(new eventData
			               {
				eventName = eventID,
				data = eventData,
				type = FlurryEventType.Event,
			});
		}
	}
	
	/// <summary>
	/// Starts a Flurry timed event with no parameters; LogEndTimedEvent with the same name closes
	/// it.
	/// </summary>
	public void LogTimedEvent(string eventID) 
	{
		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>(),
				type = FlurryEventType.BeginLogEvent,
			});
		}
	}

	public void LogEndTimedEvent(string eventID) 
	{
		if (GameState.Instance == null)
		{
			DebugController.Log("GameState.Instance is null!");
			return;
		}

		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			eventQueue.Add(new eventData() 
			               {
				eventName = eventID,
				data = new Dictionary<string, string>(),
				type = FlurryEventType.EndLogEvent,
			});
		}
	}
	
	public void LogException(string exception) 
	{
		// This is sent straight to Flurry rather than queued. Without GameState.Instance the
		// device id is unknown, so the report is sent.
		if (!Application.isEditor && !Debug.isDebugBuild && (GameState.Instance == null || !TestDeviceIds.Contains(GameState.Instance.DeviceId)))
		{
			MonoSingleton<Flurry>.Instance.LogError("ExceptionEvent", exception, null);
		}
	}

	/// <summary>
	/// Builds a purchase report from the player's state as it is now, which the code takes to
	/// already include the bought currency. For example, 120 rubies after a 100-ruby pack gives
	/// "RubiesBeforePurchase" 20 and "RubiesAfterPurchase" 120.
	/// </summary>
	public void LogIAP(string productID, IabResult iabResult)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>() {{"Product", productID}};
		if (iabResult.Rubies > 0)
		{
			ObscuredInt newRubyCount = Player.Instance.Rubies;
			dict.Add("RubiesBeforePurchase", ((int)newRubyCount - iabResult.Rubies).ToString());
			dict.Add("RubiesAfterPurchase", newRubyCount.ToString());
		}
		if (iabResult.Gold > 0)
		{
			ObscuredInt newGoldCount = Player.Instance.CurrentNation.Gold;
			dict.Add("GoldBeforePurchase", ((int)newGoldCount - iabResult.Gold).ToString());
			dict.Add("GoldAfterPurchase", newGoldCount.ToString());
		}

		// Defeats are clamped to at least 1, so the ratio never divides by zero. For example, 10
		// wins and 0 defeats give "WinLostRatio" 10 and "TotalMatchCount" 11.
		uint wins = PlayerStats.Instance.BattleVictories;
		float loses = (float)Mathf.Max(PlayerStats.Instance.BattleDefeats, 1);
		dict.Add("WinLostRatio", ((float)wins / loses).ToString());
		dict.Add("TotalMatchCount", ((float)wins + loses).ToString());

		int[] stats = UpgradeController.Instance.GetUpgradeStats(false);
		// Reported as owned/available, with owned taken from element 0 of GetUpgradeStats(false)
		// and available from the current nation level.
		dict.Add("OwnendUpgrades", stats[0] + "/" + UpgradeController.Instance.GetAvailableUpgrades(Player.Instance.CurrentNation.Level));

		// The "PayingUser" key marks the first purchase on this device, so "ShopFirstIAPFinished"
		// is sent once. It gets a copy because LogEvent adds the fixed keys to the dictionary it
		// receives, and reusing dict would make the second call's Add throw.
		if (!ObscuredPrefs.HasKey("PayingUser"))
		{
			ObscuredPrefs.SetInt("PayingUser", 1);
			LogEvent("ShopFirstIAPFinished", new Dictionary<string, string>(dict));
		}
		LogEvent("ShopIAPFinished", dict);
	}
	
	/// <summary>
	/// Logs spending only outside the tutorial and only for gold or rubies, as event "SinkGold" or
	/// "SinkRubies".
	/// </summary>
	public void LogCurrencySink(RewardType type, int value, SinkType sinkReason)
	{
		if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) return;
		if (type != RewardType.Gold && type != RewardType.Rubies) return;
		Dictionary<string, string> dict = new Dictionary<string, string>() {
			{ "reason", sinkReason.ToString() },
			{ sinkReason.ToString(), value.ToString() },
		};
		LogEvent("Sink" + type.ToString(), dict);
	}

	/// <summary>
	/// Properties of the current user that the analytics reports group by. A later call replaces
	/// the value.
	/// </summary>
	public void SetUserProperty(string propertyName, string value)
	{
		UserProperties[propertyName] = value;
	}

	/// <summary>
	/// Like SetUserProperty, but the first value set stays: later calls for the same property are
	/// ignored.
	/// </summary>
	public void SetOnceUserProperty(string propertyName, string value)
	{
		if (!UserProperties.ContainsKey(propertyName))
		{
			UserProperties[propertyName] = value;
		}
	}

	/// <summary>
	/// Null reads the state saved under "TrackingStats" in ObscuredPrefs, as older saves have no
	/// tracking data.
	/// </summary>
	public void LoadValues(JSONObject json = null)
	{
		TrackingStats = TrackingState.Parse(json);
	}

	/// <summary>
	/// Writes the state to ObscuredPrefs as well, so a later LoadValues(null) finds it.
	/// </summary>
	public JSONObject SaveValues()
	{
		JSONObject json = TrackingStats.Serialize();
		ObscuredPrefs.SetString("TrackingStats", json.ToString());
		return json;
	}

	/// <summary>
	/// Sends straight to Flurry rather than through the queue, and has no null check on
	/// GameState.Instance, unlike the Log methods.
	/// </summary>
	public void SetUser(string userID) 
	{
		if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
		{
			MonoSingleton<Flurry>.Instance.LogUserID(userID);
		}
	}

	/// <summary>
	/// Groups a count into ranges for reporting. For example, 7 gives "6-8" and 21 or more gives
	/// "21+"; a negative count passes the first test that fits, "&lt;= 2", and gives "1-2".
	/// </summary>
	public string GetPowerCountRange(int powerCount)
	{
		if (powerCount == 0) return "0";
		if (powerCount <= 2) return "1-2";
		if (powerCount <= 5) return "3-5";
		if (powerCount <= 8) return "6-8";
		if (powerCount <= 14) return "9-14";
		if (powerCount <= 20) return "15-20";
		return "21+";
	}
	
	#region UNITY_MONOBEHAVIOUR_METHODS
	
	/// <summary>
	/// Flurry is configured and its session started before the queue coroutine runs, so the first
	/// push, five seconds later, has a session.
	/// </summary>
	private void Awake() 
	{
		Instance = this;

		#region FLURRY
		
		// Turn Flurry logging on or off
		FlurryAndroid.SetLogEnabled(false);
		FlurryIOS.SetDebugLogEnabled(false);
		
		// Both platform SDKs get the same version string from TrackedBundleVersion, so events from
		// both platforms can be compared by version.
		FlurryAndroid.SetVersionName(TrackedBundleVersion.Instance.current.version);
		FlurryIOS.SetAppVersion(TrackedBundleVersion.Instance.current.version);
		
		// Start session
		MonoSingleton<Flurry>.Instance.StartSession(_iosApiKey, _androidApiKey);
		#endregion //FLURRY

		// Set Google Play events
		SA.Pattern.Singleton<GooglePlayEvents>.Instance.LoadEvents();

		// Device ids that are kept out of the analytics filter.
		TestDeviceIds.Add("03dd55ad-d601-415c-9f63-3901ba6d7772");
		TestDeviceIds.Add("746d0d7a-3531-41fd-b7de-6460fefd5070");
		TestDeviceIds.Add("7ae482b0-fa02-407a-bc8a-3c743b78ed98");
		TestDeviceIds.Add("ffd300ce-2800-4c42-a0c2-c5ae5fa627e1");
		TestDeviceIds.Add("2c342125-126c-426e-8caf-6ae23a243f89");

		TestDeviceIds.Add("eb5837ce-0a9c-42a4-aadd-def367803539");
		TestDeviceIds.Add("e3198dae-8acf-4304-ab7a-390c9e657e41");
		TestDeviceIds.Add("68559cab-707f-3d35-8f07-931951a9b729");
		TestDeviceIds.Add("240fe32e-3ff7-438a-91e5-83b964aa9727");
		TestDeviceIds.Add("260c9589-8ae6-4a56-aeac-8112347ec018");

		TestDeviceIds.Add("dcfa241f-2339-40c6-84c4-928dac1f3e91");
		TestDeviceIds.Add("67592bf4-3257-462b-a920-3772e2164a6f");
		TestDeviceIds.Add("ad02dbef-4e7a-492e-bb99-20e9b5339139");
		TestDeviceIds.Add("7019a2cd-b784-4a42-93c0-22da1b6fda2c");
		TestDeviceIds.Add("a85a199f-d1fd-4f35-8e1c-b4ac8d39e5b2");

		TestDeviceIds.Add("7c7e6236-4c01-47b5-a408-80e788b74ad9");
		TestDeviceIds.Add("dac53aa7-d110-49d2-8161-8c4b54cac3db");
		TestDeviceIds.Add("10d36faa-9ae2-477f-90ee-7df7fc1c84dd");
		TestDeviceIds.Add("7d8ad66a-b4b8-4770-8257-594690593743");
		TestDeviceIds.Add("c4bc7545-fb40-4e68-8465-cb83a03705a5");
		TestDeviceIds.Add("7786933e-a7d7-4628-b8d4-c385d730bcb9");

		TestDeviceIds.Add("06E4308C-880A-4B1B-B3B3-F386BE055AF7");
		TestDeviceIds.Add("898DB89B-4396-45BD-B2AC-01ABC18016BD");
		TestDeviceIds.Add("8F5A5DE9-5604-4BCE-8D49-A18150AE317A");
		
		// Stopping first ensures that only one push loop runs on this component.
		StopAllCoroutines();
		StartCoroutine(PushEventsToFlurryTask());
	}
	
	/// <summary>
	/// Closes the "UserInactiveTime" timed event when the component starts. Like every queued call,
	/// it is only sent in builds that pass the device and build filter.
	/// </summary>
	private void Start() 
	{
		LogEndTimedEvent("UserInactiveTime");
	}
	
	/// <summary>
	/// Every subscription here is removed in OnDisable, so a disabled controller receives no
	/// events.
	/// </summary>
	private void OnEnable() 
	{
		Nation.OnNationLevelUp += HandleOnNationLevelUp;
		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
		TutorialController.OnCurrentTutorialStepChanged += HandleOnCurrentTutorialStepChanged;

		GUIController.OnHeroLevelUpScreenShown += HandleOnHeroLevelUpScreenShown;
		GUIController.OnNationLevelUpScreenShown += HandleOnNationLevelUpScreenShown;

		SA.Pattern.Singleton<GooglePlayEvents>.Instance.OnEventsLoaded += HandleOnGooglePlayEventsLoaded;

		Player.OnPlayerNotEnoughRubies += HandleOnPlayerNotEnoughRubies;
		Player.OnPlayerRubiesChanged += HandleOnPlayerRubiesChanged;
		LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
	}
	
	private void OnDisable() 
	{
		Nation.OnNationLevelUp -= HandleOnNationLevelUp;
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
		TutorialController.OnCurrentTutorialStepChanged -= HandleOnCurrentTutorialStepChanged;

		GUIController.OnHeroLevelUpScreenShown -= HandleOnHeroLevelUpScreenShown;
		GUIController.OnNationLevelUpScreenShown -= HandleOnNationLevelUpScreenShown;

		Player.OnPlayerNotEnoughRubies -= HandleOnPlayerNotEnoughRubies;
		Player.OnPlayerRubiesChanged -= HandleOnPlayerRubiesChanged;
		LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
		
		// The Google Play singleton is checked first because it may already be gone when this
		// component is disabled during teardown.
		if (null != SA.Pattern.Singleton<GooglePlayEvents>.Instance)
		{
			SA.Pattern.Singleton<GooglePlayEvents>.Instance.OnEventsLoaded -= HandleOnGooglePlayEventsLoaded;
		}
	}

	/// <summary>
	/// Only writes the loaded Google Play event descriptions and ids to the debug log.
	/// </summary>
	private void HandleOnGooglePlayEventsLoaded (GooglePlayResult obj)
	{
		DebugController.Log("### HandleOnGooglePlayEventsLoaded");
		foreach (GP_Event e in SA.Pattern.Singleton<GooglePlayEvents>.Instance.Events)
		{
			DebugController.Log("### Event: " + e.Description + " id: " + e.Id);
		}
	}

	/// <summary>
	/// Stopping the coroutines before the drain ensures that the timed loop doesn't push at the
	/// same time. On resume a new loop starts.
	/// </summary>
	private void OnApplicationPause(bool isPause)
	{
		if (isPause) 
		{
			TrackRubies();
			TrackGold();
			// Stop all coroutines and send events so we don't lose them
			StopAllCoroutines();
			// The count is read once, after the session-end rubies and gold events are queued, so
			// each pending entry gets one push attempt. If Flurry is missing, the entries stay in
			// the queue.
			int count = eventQueue.Count;
			for (int i = 0; i < count; i++) 
			{
				PushNextEventToFlurry();
			}
		}
		else 
		{
			StartCoroutine(PushEventsToFlurryTask());
		}
	}
	
	private void OnApplicationQuit()
	{
		// Quit drains until the queue is empty. The rubies and gold snapshots are queued before
		// this loop, so they are pushed here too.
		TrackRubies();
		TrackGold();
		while (eventQueue.Count > 0) 
		{
			PushNextEventToFlurry();
		}
	}
	
	#endregion //UNITY_MONOBEHAVIOUR_METHODS
	
	#region CALLBACK_HANDLERS

	/// <summary>
	/// Reads the current hero's level for the event; these handlers assume the tutorial, player and
	/// nation singletons exist.
	/// </summary>
	private void HandleOnHeroLevelUpScreenShown()
	{
		if (!TutorialController.Instance.IsInTutorial)
		{
			LogEvent("HeroLevelUpScreenShown", "HeroLevel", Player.Instance.CurrentNation.GetCurrentHero().Level.ToString());
		}
	}

	private void HandleOnNationLevelUpScreenShown()
	{
		if (!TutorialController.Instance.IsInTutorial)
		{
			LogEvent("NationLevelUpScreenShown");
		}
	}

	/// <summary>
	/// Each level-up goes to Flurry as "LevelUp"; levels 3, 4, 5, 8, 10, 15, 20 and 30 also pick
	/// their own Adjust event token.
	/// </summary>
	private void HandleOnNationLevelUp(int lv)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>() { {"Level", lv.ToString()} };
		LogEvent("LevelUp", dict);

		// A level not in the switch keeps this event, built with an empty token, and it is what
		// gets tracked below.
		AdjustEvent adjustEvent = new AdjustEvent(string.Empty);
		switch (lv)
		{
		case 3:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_3");
			break;
		case 4:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_4");
			break;
		case 5:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_5");
			break;
		case 8:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_8");
			break;
		case 10:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_10");
			break;
		case 15:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_15");
			break;
        case 20:
            adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_20");
            break;
		case 30:
			adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_LEVEL_30");
			break;
		}
		Adjust.trackEvent(adjustEvent);
	}

	/// <summary>
	/// The event name carries the step number; for example, step 4 gives "TutorialStep4Finished".
	/// </summary>
	private void HandleOnCurrentTutorialStepChanged(int currentTutorialStep)
	{
		LogEvent("TutorialStep" + currentTutorialStep + "Finished");
	}
	
	/// <summary>
	/// During the tutorial the Forge screen is not logged to Flurry or to Google Play; other
	/// screens go to both.
	/// </summary>
	private void HandleOnGameScreenChanged(GameScreen gameScreen)
	{
		if (TutorialController.Instance != null && 
            TutorialController.Instance.IsInTutorial &&
            gameScreen == GameScreen.Forge)
		{
			return;
		}
		LogScreen(gameScreen.ToString());
		SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent(GetGoogleIdForGameScreen(gameScreen));
	}

	private void HandleOnPlayerNotEnoughRubies()
	{
		SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_NOT_ENOUGH_RUBIES");
	}

	/// <summary>
	/// Only decreases count. After spending, a balance of 30 submits the below-50 event, 75 the
	/// below-100 event, and 100 or more submits nothing.
	/// </summary>
	private void HandleOnPlayerRubiesChanged(int rubies, bool increase)
	{
		if (increase) return;

		if (rubies < 50)
		{
			SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_RUBIES_BELOW_50");
		}
		else if (rubies < 100)
		{
			SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_RUBIES_BELOW_100");
		}
	}

	/// <summary>
	/// Compares the local Photon player's user id with the winner's to choose between "WonBattle"
	/// and "LostBattle"; tutorial rounds are skipped.
	/// </summary>
	private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
	{
		if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) return;

		if (PhotonNetwork.player.userId == playerWhoWon.userId) LogEvent("WonBattle");
		else LogEvent("LostBattle");
	}

	/// <summary>
	/// Sent at session end, but only for nation level 5 and above, and bucketed by
	/// GetRubiesBucketByValue.
	/// </summary>
	private void TrackRubies()
	{
		if (Player.Instance != null && Player.Instance.CurrentNation != null && (int)Player.Instance.CurrentNation.Level > 4)
		{
			LogEvent("RubiesAfterSession", "Rubies", GetRubiesBucketByValue((int)Player.Instance.Rubies));
		}
	}

	/// <summary>
	/// Same level gate as TrackRubies, bucketed by GetGoldBucketByValue.
	/// </summary>
	private void TrackGold()
	{
		if (Player.Instance != null && Player.Instance.CurrentNation != null && (int)Player.Instance.CurrentNation.Level > 4)
		{
			LogEvent("GoldAfterSession", "Gold", GetGoldBucketByValue((int)Player.Instance.CurrentNation.Gold));
		}
	}

	/// <summary>
	/// Upper bounds are inclusive. For example, 150 gives "101-200", 50 gives "0-50", and anything
	/// over 5000 gives "5000+"; negative values fall into "0-50".
	/// </summary>
	private string GetRubiesBucketByValue(int rubies)
	{
		string valueString = "0";

		if (rubies <= 50) valueString = "0-50";
		else if (rubies <= 100) valueString = "51-100";
		else if (rubies <= 200) valueString = "101-200";
		else if (rubies <= 300) valueString = "201-300";
		else if (rubies <= 500) valueString = "301-500";
		else if (rubies <= 1000) valueString = "501-1000";
		else if (rubies <= 2000) valueString = "1001-2000";
		else if (rubies <= 3000) valueString = "2001-3000";
		else if (rubies <= 5000) valueString = "3001-5000";
		else valueString = "5000+";

		return valueString;
	}

	/// <summary>
	/// Upper bounds are inclusive. For example, 4500 gives "4001-6000", and anything over 100000
	/// gives "100001+".
	/// </summary>
	private string GetGoldBucketByValue(int gold)
	{
		string valueString = "0";
		
		if (gold <= 1000) valueString = "0-1000";
		else if (gold <= 2000) valueString = "1001-2000";
		else if (gold <= 4000) valueString = "2001-4000";
		else if (gold <= 6000) valueString = "4001-6000";
		else if (gold <= 10000) valueString = "6001-10000";
		else if (gold <= 20000) valueString = "10001-20000";
		else if (gold <= 30000) valueString = "20001-30000";
		else if (gold <= 50000) valueString = "30001-50000";
		else if (gold <= 100000) valueString = "50001-100000";
		else valueString = "100001+";

		return valueString;
	}

	/// <summary>
	/// Maps each game screen to its Google Play event id string.
	/// </summary>
	private string GetGoogleIdForGameScreen(GameScreen gameScreen)
	{
		string sumbitId = string.Empty;
		switch(gameScreen)
		{
		case GameScreen.Lobby:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_LOBBY";
			break;
		case GameScreen.Hero:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_HERO";
			break;
		case GameScreen.Forge:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_FORGE";
			break;
		case GameScreen.Shop:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_SHOP";
			break;
		case GameScreen.Tavern:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_TAVERN";
			break;
		case GameScreen.Options:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_OPTIONS";
			break;
		case GameScreen.Battle:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_BATTLE";
			break;
		case GameScreen.Loading:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_LOADING";
			break;
		case GameScreen.Waiting:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_WAITING";
			break;
		case GameScreen.Leaderboard:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_LEADERBOARD";
			break;
		case GameScreen.ForgeVideoMiniGame:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_FORGE_VIDEO_MINI_GAME";
			break;
		case GameScreen.Offerwall:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_OFFERWALL";
			break;
		// Screens not listed share a single "other" id, so every screen change submits some id.
		default:
			sumbitId = "GOOGLE_PLAY_EVENT_ID_SCREEN_OTHER";
			break;
		}
		return sumbitId;
	}

	#endregion //CALLBACK_HANDLERS
	
	#region PRIVATE_METHODS
	
	/// <summary>
	/// Sends at most one event every five seconds, 12 a minute, so a burst of 30 events takes about
	/// two and a half minutes to go out unless a pause or quit drains it.
	/// </summary>
	private IEnumerator PushEventsToFlurryTask() 
	{
		while (true) 
		{
			yield return new WaitForSeconds(5);

			PushNextEventToFlurry();
		}
    }
    
    /// <summary>
    /// Sends the oldest queued entry through the Flurry call that matches its type, and uses the
    /// overload without parameters when its dictionary is empty.
    /// </summary>
    private void PushNextEventToFlurry()
    {
		// Returning here leaves the entry in the queue, so nothing is lost while the Flurry
		// singleton is missing.
		if (MonoSingleton<Flurry>.Instance == null) 
		{
			return;
		}
		
		if (eventQueue.Count > 0) 
		{
			// The entry is removed before the Flurry call, so if that call throws, the entry is
			// already gone and is not retried.
			eventData data = eventQueue[0];
			eventQueue.RemoveAt(0);
			
			switch (data.type) 
			{
			case FlurryEventType.Event:
                if (data.data.Count == 0) 
				{
					MonoSingleton<Flurry>.Instance.LogEvent(data.eventName);
				} 
				else 
				{
					MonoSingleton<Flurry>.Instance.LogEvent(data.eventName, data.data);
				}
				break;
			case FlurryEventType.BeginLogEvent:
				if (data.data.Count == 0) 
				{
					MonoSingleton<Flurry>.Instance.BeginLogEvent(data.eventName);
				} 
				else 
				{
					MonoSingleton<Flurry>.Instance.BeginLogEvent(data.eventName, data.data);
				}
				break;
			case FlurryEventType.EndLogEvent:
				if (data.data.Count == 0) 
				{
					MonoSingleton<Flurry>.Instance.EndLogEvent(data.eventName);
				} 
				else 
				{
					MonoSingleton<Flurry>.Instance.EndLogEvent(data.eventName, data.data);
				}
				break;
			}
		}
	}
	
	#endregion //PRIVATE_METHODS
}
