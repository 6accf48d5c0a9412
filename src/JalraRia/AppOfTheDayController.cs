/*
 * Tracks offers the player has opened from an app-of-the-day promotion so that their rewards can
 * be matched later, and keeps that list across sessions. OpenAppOfTheDay validates an offer, opens
 * its URL and queues it in pendingCallbacks; reward handling elsewhere can then look for a queued
 * offer by reward value and remove it. SaveValues writes the queue as a JSON array to
 * ObscuredPrefs under "AppOfDay", and LoadValues rebuilds the queue from that key. SerializeValues
 * and DeserializeValues move the same string into and out of a larger JSON object. Awake must run
 * before any other member is used, since it creates the list they all read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace JalraRia
{
	public class AppOfTheDayController : MonoBehaviour
	{
		/// <summary>
		/// Static event whose handlers take a list of Reward; subscriptions live in the static
		/// appOfTheDayRewardOccured field, so every instance shares them.
		/// </summary>
		public static event AppOfTheDayController.AppOfTheDayRewardAction OnAppOfTheDayRewardOccured
		{
			add
			{
				AppOfTheDayController.AppOfTheDayRewardAction appOfTheDayRewardAction = AppOfTheDayController.appOfTheDayRewardOccured;
				AppOfTheDayController.AppOfTheDayRewardAction appOfTheDayRewardAction2;
				// This is a lock-free update: it reads the current delegate, builds the combined
				// one, and swaps it in only if the field still holds what was read. If another
				// thread changed the field in the meantime, CompareExchange returns the newer
				// value and the loop retries with it.
				do
				{
					appOfTheDayRewardAction2 = appOfTheDayRewardAction;
					appOfTheDayRewardAction = Interlocked.CompareExchange<AppOfTheDayController.AppOfTheDayRewardAction>(ref AppOfTheDayController.appOfTheDayRewardOccured, (AppOfTheDayController.AppOfTheDayRewardAction)Delegate.Combine(appOfTheDayRewardAction2, value), appOfTheDayRewardAction);
				}
				while (appOfTheDayRewardAction != appOfTheDayRewardAction2);
			}
			remove
			{
				AppOfTheDayController.AppOfTheDayRewardAction appOfTheDayRewardAction = AppOfTheDayController.appOfTheDayRewardOccured;
				AppOfTheDayController.AppOfTheDayRewardAction appOfTheDayRewardAction2;
				// Same compare-and-retry loop as add, but using Delegate.Remove, so removing a
				// handler that was never added leaves the field unchanged.
				do
				{
					appOfTheDayRewardAction2 = appOfTheDayRewardAction;
					appOfTheDayRewardAction = Interlocked.CompareExchange<AppOfTheDayController.AppOfTheDayRewardAction>(ref AppOfTheDayController.appOfTheDayRewardOccured, (AppOfTheDayController.AppOfTheDayRewardAction)Delegate.Remove(appOfTheDayRewardAction2, value), appOfTheDayRewardAction);
				}
				while (appOfTheDayRewardAction != appOfTheDayRewardAction2);
			}
		}

		private void Awake()
		{
			AppOfTheDayController.Instance = this;
			this.pendingCallbacks = new List<AppOfTheDayData>();
		}

		/// <summary>
		/// Clears the availability and downloaded flags and marks the controller uninitialized; the
		/// pending queue is left untouched.
		/// </summary>
		public void Refresh()
		{
			this.Initialized = false;
			this.AppOfTheDayAvailable = false;
			this.isAppWasDownloaded = false;
			this.AppOfTheDayAvailable = false;
			this.isAppWasDownloaded = false;
		}

		/// <summary>
		/// An offer that fails validation is ignored entirely: no URL is opened and nothing is
		/// queued.
		/// </summary>
		public void OpenAppOfTheDay(AppOfTheDayData currentData)
		{
			if (!this.ValidateCurrentAppOfTheDay(currentData))
			{
				return;
			}
			Application.OpenURL(currentData.URL);
			this.AddCurrentAppAsCallback(currentData);
		}

		/// <summary>
		/// When the device reports no network, the offer is not queued. A duplicate (the same
		/// AdvertID and OfferID as a queued entry) is also skipped and leaves the flags untouched.
		/// Otherwise the flags record that an app was sent for download and that no offer is
		/// available now.
		/// </summary>
		public void AddCurrentAppAsCallback(AppOfTheDayData currentData)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return;
			}
			if (!this.CurrentAppOfTheDayRequestAlreadyAdded(currentData))
			{
				this.pendingCallbacks.Add(currentData);
				this.isAppWasDownloaded = true;
				this.AppOfTheDayAvailable = false;
				this.Initialized = true;
			}
		}

		/// <summary>
		/// Matches on the AdvertID and OfferID pair using ordinal string equality; the loop keeps
		/// going after a hit, but the result only says whether any entry matched.
		/// </summary>
		public bool CurrentAppOfTheDayRequestAlreadyAdded(AppOfTheDayData currentData)
		{
			bool result = false;
			for (int i = 0; i < this.pendingCallbacks.Count; i++)
			{
				AppOfTheDayData appOfTheDayData = this.pendingCallbacks[i];
				if (appOfTheDayData.AdvertID == currentData.AdvertID && appOfTheDayData.OfferID == currentData.OfferID)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Compares RewardValue alone, so two different offers with the same reward value count as
		/// the same request.
		/// </summary>
		public bool CurrentAppOfTheDayRequestFromFyberAlreadyAdded(int rewardValue)
		{
			bool result = false;
			for (int i = 0; i < this.pendingCallbacks.Count; i++)
			{
				AppOfTheDayData appOfTheDayData = this.pendingCallbacks[i];
				if (appOfTheDayData.RewardValue == rewardValue)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Removes only the first queued entry whose RewardValue equals rewardValue; item starts as
		/// entry 0 only as a placeholder and is used only once flag confirms a match. Example: for
		/// a queue with rewards [50, 100, 100], a rewardValue of 100 removes the second entry and
		/// leaves [50, 100], while a rewardValue of 20 returns false and leaves the queue
		/// unchanged.
		/// </summary>
		public bool RemoveAppOfTheDayRequest(int rewardValue)
		{
			if (this.pendingCallbacks.Count <= 0)
			{
				return false;
			}
			bool flag = false;
			AppOfTheDayData item = this.pendingCallbacks[0];
			for (int i = 0; i < this.pendingCallbacks.Count; i++)
			{
				AppOfTheDayData appOfTheDayData = this.pendingCallbacks[i];
				if (appOfTheDayData.RewardValue == rewardValue)
				{
					item = appOfTheDayData;
					flag = true;
					break;
				}
			}
			if (flag)
			{
				// List.Remove finds the entry through Equals, and AppOfTheDayData does not
				// override it, so this removes that exact object.
				this.pendingCallbacks.Remove(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// All five strings must be non-null and non-empty, and a value of -1 in RewardType or
		/// RewardValue marks the offer as invalid; every other value passes, including 0.
		/// </summary>
		public bool ValidateCurrentAppOfTheDay(AppOfTheDayData currentData)
		{
			return !string.IsNullOrEmpty(currentData.Title) && !string.IsNullOrEmpty(currentData.URL) && !string.IsNullOrEmpty(currentData.IconURL) && !string.IsNullOrEmpty(currentData.OfferID) && !string.IsNullOrEmpty(currentData.AdvertID) && currentData.RewardType != -1 && currentData.RewardValue != -1;
		}

		public void PrintOffer(AppOfTheDayData currentData)
		{
			DebugController.Log("Offer");
			DebugController.Log(string.Concat(new object[]
			{
				"Title: ",
				currentData.Title,
				" URL: ",
				currentData.URL,
				" IconURL: ",
				currentData.IconURL,
				" OfferID: ",
				currentData.OfferID,
				" AdvertID: ",
				currentData.AdvertID,
				" RewardType: ",
				currentData.RewardType,
				" RewardValue: ",
				currentData.RewardValue
			}));
		}

		/// <summary>
		/// Serializes every queued offer into a JSON array, stores it along with the downloaded
		/// flag, and returns that array. The keys written here are the ones LoadValues reads back,
		/// with FyberPayout stored under "sponsorPayPayout".
		/// </summary>
		public JSONObject SaveValues()
		{
			JSONObject jsonobject = new JSONObject(JSONObject.Type.ARRAY);
			foreach (AppOfTheDayData appOfTheDayData in this.pendingCallbacks)
			{
				JSONObject jsonobject2 = new JSONObject(JSONObject.Type.OBJECT);
				jsonobject2.AddField("advertID", appOfTheDayData.AdvertID);
				jsonobject2.AddField("offerID", appOfTheDayData.OfferID);
				jsonobject2.AddField("iconUrl", appOfTheDayData.IconURL);
				jsonobject2.AddField("url", appOfTheDayData.URL);
				jsonobject2.AddField("title", appOfTheDayData.Title);
				jsonobject2.AddField("showReward", appOfTheDayData.ShowReward);
				jsonobject2.AddField("rewardType", appOfTheDayData.RewardType);
				jsonobject2.AddField("rewardValue", appOfTheDayData.RewardValue);
				jsonobject2.AddField("sponsorPayPayout", appOfTheDayData.FyberPayout);
				jsonobject.Add(jsonobject2);
			}
			ObscuredPrefs.SetString("AppOfDay", jsonobject.ToString());
			// Prefs hold ints, so true is stored as 1 and false as 0.
			ObscuredPrefs.SetInt("isAppWasDownloaded", (!this.isAppWasDownloaded) ? 0 : 1);
			return jsonobject;
		}

		/// <summary>
		/// Rebuilds the queue from the "AppOfDay" prefs string, then calls Refresh at the end.
		/// </summary>
		public void LoadValues(JSONObject jsonData)
		{
			// Any value under the separate "AppOfTheDay" key is deleted without being parsed.
			string @string = ObscuredPrefs.GetString("AppOfTheDay");
			if (!string.IsNullOrEmpty(@string))
			{
				ObscuredPrefs.DeleteKey("AppOfTheDay");
			}
			string string2 = ObscuredPrefs.GetString("AppOfDay", string.Empty);
			if (!string.IsNullOrEmpty(string2))
			{
				// The queue is replaced only when a saved string exists; with no saved data, the
				// list built in Awake stays.
				this.pendingCallbacks = new List<AppOfTheDayData>();
				JSONObject jsonobject = new JSONObject(string2, -2, false, false);
				for (int i = 0; i < jsonobject.list.Count; i++)
				{
					JSONObject jsonobject2 = jsonobject.list[i];
					// Each field is copied only if it is present, so missing keys leave the
					// defaults: null strings, false, and 0 for the ints.
					AppOfTheDayData appOfTheDayData = new AppOfTheDayData();
					JSONObject field = jsonobject2.GetField("advertID");
					if (field != null)
					{
						appOfTheDayData.AdvertID = field.str;
					}
					JSONObject field2 = jsonobject2.GetField("offerID");
					if (field2 != null)
					{
						appOfTheDayData.OfferID = field2.str;
					}
					JSONObject field3 = jsonobject2.GetField("iconUrl");
					if (field3 != null)
					{
						appOfTheDayData.IconURL = field3.str;
					}
					JSONObject field4 = jsonobject2.GetField("url");
					if (field4 != null)
					{
						appOfTheDayData.URL = field4.str;
					}
					JSONObject field5 = jsonobject2.GetField("title");
					if (field5 != null)
					{
						appOfTheDayData.Title = field5.str;
					}
					JSONObject field6 = jsonobject2.GetField("showReward");
					if (field6 != null)
					{
						appOfTheDayData.ShowReward = field6.b;
					}
					JSONObject field7 = jsonobject2.GetField("rewardType");
					if (field7 != null)
					{
						// JSON numbers are cast to int, which drops any fraction: a stored 12.7
						// becomes 12.
						appOfTheDayData.RewardType = (int)field7.n;
					}
					JSONObject field8 = jsonobject2.GetField("rewardValue");
					if (field8 != null)
					{
						appOfTheDayData.RewardValue = (int)field8.n;
					}
					JSONObject field9 = jsonobject2.GetField("sponsorPayPayout");
					if (field9 != null)
					{
						appOfTheDayData.FyberPayout = (int)field9.n;
					}
					this.pendingCallbacks.Add(appOfTheDayData);
				}
			}
			if (ObscuredPrefs.GetInt("isAppWasDownloaded", 0) == 1)
			{
				this.isAppWasDownloaded = true;
			}
			this.Refresh();
		}

		/// <summary>
		/// Copies the stored prefs string rather than the live list, so only what the last
		/// SaveValues wrote is included. URL-escaping keeps the nested JSON text a plain string
		/// value.
		/// </summary>
		public void SerializeValues(ref JSONObject json)
		{
			json.AddField("AppOfDay", WWW.EscapeURL(ObscuredPrefs.GetString("AppOfDay", string.Empty)));
		}

		/// <summary>
		/// Only writes the unescaped string back to prefs; the queue itself changes only when
		/// LoadValues runs afterwards.
		/// </summary>
		public void DeserializeValues(JSONObject json)
		{
			if (json.HasField("AppOfDay"))
			{
				ObscuredPrefs.SetString("AppOfDay", WWW.UnEscapeURL(json.GetField("AppOfDay").str));
			}
		}

		private static AppOfTheDayController.AppOfTheDayRewardAction appOfTheDayRewardOccured;

		/// <summary>
		/// Holds whichever instance ran Awake last.
		/// </summary>
		public static AppOfTheDayController Instance;

		public AppOfTheDayData Data;

		public bool Initialized;

		/// <summary>
		/// Offers that were opened and are waiting for their reward to be matched;
		/// AddCurrentAppAsCallback keeps the list free of duplicate AdvertID/OfferID pairs.
		/// </summary>
		private List<AppOfTheDayData> pendingCallbacks;

		public bool AppOfTheDayAvailable;

		private bool isAppWasDownloaded;

		public delegate void AppOfTheDayRewardAction(List<Reward> rewards);
	}
}
