/*
 * Tracks app-of-the-day offers the player has opened so a later reward can be matched to them, and
 * stores that list between sessions. OpenAppOfTheDay validates an offer, opens its URL, queues it
 * in pendingCallbacks and logs an analytics event. The queue skips duplicates by AdvertID plus
 * OfferID and skips offline devices. RemoveAppOfTheDayRequest later drops the first queued entry
 * whose RewardValue matches. SaveValues writes the list as a JSON array to ObscuredPrefs under
 * AppOfDay and LoadValues rebuilds it from there; SerializeValues and DeserializeValues move that
 * stored text, URL-escaped, into or out of another JSON object. Awake must run before the other
 * methods because it sets Instance and creates the list.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using JalraRia;

public class AppOfTheDayController : MonoBehaviour
{
	//################ Events ####################
	public delegate void AppOfTheDayRewardAction(List<Reward> rewards);
	public static event AppOfTheDayRewardAction OnAppOfTheDayRewardOccured;
	
	//#################### Variables ############################
	public static AppOfTheDayController Instance = null;
	public AppOfTheDayData Data;
	public bool Initialized = false;
	
	/// <summary>
	/// Offers opened but not yet rewarded, in the order they were added.
	/// </summary>
	private List<AppOfTheDayData> pendingCallbacks = null;
	
	public bool AppOfTheDayAvailable = false;
	/// <summary>
	/// Saved as 1 or 0 by SaveValues under its own pref key.
	/// </summary>
	private bool isAppWasDownloaded = false;

	//################# Built-In Methods #####################
	
	private void Awake()
	{
		Instance = this;
		pendingCallbacks = new List<AppOfTheDayData>();
	}
	
	//#################### Other Methods #######################
	public void Refresh()
	{
		// Clears all three flags but leaves pendingCallbacks untouched, so queued offers survive a
		// refresh.
		Initialized = false;
		AppOfTheDayAvailable = false;
		isAppWasDownloaded = false;
	}
	
	
	/// <summary>
	/// An invalid offer is ignored: no URL opens, nothing is queued and nothing is logged. The URL
	/// opens before queuing, so an offline device still opens the link but keeps no pending entry.
	/// </summary>
	public void OpenAppOfTheDay(AppOfTheDayData currentData)
	{
		if (ValidateCurrentAppOfTheDay(currentData))
		{
			Application.OpenURL(currentData.URL);
			
			AddCurrentAppAsCallback(currentData);
			// RewardValue is logged as its string form.
			AnalyticsController.Instance.LogEvent("AppOfTheDaySelected", "OfferTitle", currentData.Title, "Rubies", currentData.RewardValue.ToString());
		}
	}
	
	/// <summary>
	/// Changes no state when the device reports no reachability or the same AdvertID and OfferID
	/// pair is already queued. Otherwise it queues the offer, marks it downloaded, hides the offer
	/// and sets Initialized.
	/// </summary>
	public void AddCurrentAppAsCallback(AppOfTheDayData currentData)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;
		
		if (!CurrentAppOfTheDayRequestAlreadyAdded(currentData))
		{
			pendingCallbacks.Add(currentData);
			isAppWasDownloaded = true;
			
			AppOfTheDayAvailable = false;
			Initialized = true;
		}
	}
	
	/// <summary>
	/// Two offers that share an AdvertID but differ in OfferID count as different entries.
	/// </summary>
	public bool CurrentAppOfTheDayRequestAlreadyAdded(AppOfTheDayData currentData)
	{
		bool alreadyExist = false;
		for (int i = 0; i < pendingCallbacks.Count; i++)
		{
			AppOfTheDayData tempPendingCallbackItem = pendingCallbacks[i];
			
			if (tempPendingCallbackItem.AdvertID == currentData.AdvertID && tempPendingCallbackItem.OfferID == currentData.OfferID)
			{
				alreadyExist = true;
			}
		}
		
		return alreadyExist;
	}
	
	/// <summary>
	/// Matches on RewardValue alone, so any queued offer with the same amount answers true; for
	/// example, two different offers both worth 50 match a value of 50.
	/// </summary>
	public bool CurrentAppOfTheDayRequestFromFyberAlreadyAdded(int rewardValue)
	{
		bool alreadyExist = false;
		for (int i = 0; i < pendingCallbacks.Count; i++)
		{
			AppOfTheDayData tempPendingCallbackItem = pendingCallbacks[i];
			
			if (tempPendingCallbackItem.RewardValue == rewardValue)
			{
				alreadyExist = true;
			}
		}
		
		return alreadyExist;
	}
	
	/// <summary>
	/// Removes only the first entry whose RewardValue equals rewardValue and returns true;
	/// otherwise it returns false and leaves the list unchanged. Example: queued values [20, 50,
	/// 50] with rewardValue 50 remove index 1 and leave [20, 50].
	/// </summary>
	public bool RemoveAppOfTheDayRequest(int rewardValue)
	{
		if (pendingCallbacks.Count > 0)
		{
			bool alreadyExist = false;
			// This initial pick is never removed by itself, because Remove runs only after a match
			// has overwritten it.
			AppOfTheDayData toBeRemoved = pendingCallbacks[0];
			for (int i = 0; i < pendingCallbacks.Count; i++)
			{
				AppOfTheDayData tempPendingCallbackItem = pendingCallbacks[i];
				
				if (tempPendingCallbackItem.RewardValue == rewardValue)
				{
					toBeRemoved = tempPendingCallbackItem;
					alreadyExist = true;
					break;
				}
			}
			
			if (alreadyExist)
			{
				pendingCallbacks.Remove(toBeRemoved);
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Valid only when Title, URL, IconURL, OfferID and AdvertID are all non-empty and neither
	/// RewardType nor RewardValue is -1. Zero and other negative numbers pass. A null currentData
	/// throws at the first check.
	/// </summary>
	public bool ValidateCurrentAppOfTheDay(AppOfTheDayData currentData)
	{
		if (string.IsNullOrEmpty(currentData.Title))
		{
			return false;
		}
		
		if (string.IsNullOrEmpty(currentData.URL))
		{
			return false;
		}
		
		if (string.IsNullOrEmpty(currentData.IconURL))
		{
			return false;
		}
		
		if (string.IsNullOrEmpty(currentData.OfferID))
		{
			return false;
		}
		
		if (string.IsNullOrEmpty(currentData.AdvertID))
		{
			return false;
		}
		
		if (currentData.RewardType == -1)
		{
			return false;
		}
		
		if (currentData.RewardValue == -1)
		{
			return false;
		}
		
		return true;
	}
	
	public void PrintOffer(AppOfTheDayData currentData)
	{
		DebugController.Log("Offer");
		DebugController.Log("Title: " + currentData.Title + " URL: " + currentData.URL + " IconURL: " + currentData.IconURL + " OfferID: " + currentData.OfferID + " AdvertID: " + currentData.AdvertID + " RewardType: " + currentData.RewardType + " RewardValue: " + currentData.RewardValue);
	}
	
	/// <summary>
	/// Each pending offer becomes one JSON object. Description is not written, and the payout goes
	/// under sponsorPayPayout; these key names must match the ones LoadValues reads.
	/// </summary>
	public JSONObject SaveValues()
	{
		JSONObject jsonArray = new JSONObject(JSONObject.Type.ARRAY);
		foreach (AppOfTheDayData currentItem in pendingCallbacks)
		{
			JSONObject jsonObj = new JSONObject(JSONObject.Type.OBJECT);
			jsonObj.AddField("advertID", currentItem.AdvertID);
			jsonObj.AddField("offerID", currentItem.OfferID);
			jsonObj.AddField("iconUrl", currentItem.IconURL);
			jsonObj.AddField("url", currentItem.URL);
			jsonObj.AddField("title", currentItem.Title);
			jsonObj.AddField("showReward", currentItem.ShowReward);
			jsonObj.AddField("rewardType", currentItem.RewardType);
			jsonObj.AddField("rewardValue", currentItem.RewardValue);
			jsonObj.AddField("sponsorPayPayout", currentItem.FyberPayout);
			
			jsonArray.Add(jsonObj);
		}
		
		ObscuredPrefs.SetString("AppOfDay", jsonArray.ToString());
		
		ObscuredPrefs.SetInt("isAppWasDownloaded", (isAppWasDownloaded) ? 1 : 0);
		
		return jsonArray;
	}
	
	public void LoadValues(JSONObject jsonData)
	{
		// Clears anything under the separate key AppOfTheDay; the offers themselves are read from
		// AppOfDay below.
		string oldValue = ObscuredPrefs.GetString("AppOfTheDay");
		if (!string.IsNullOrEmpty(oldValue))
		{
			ObscuredPrefs.DeleteKey("AppOfTheDay");
		}
		
		string loadedJsonData = ObscuredPrefs.GetString("AppOfDay", string.Empty);
		
		// When nothing is stored, the current list is kept; otherwise it is replaced, discarding
		// entries queued before the load.
		if (!string.IsNullOrEmpty(loadedJsonData))
		{
			pendingCallbacks = new List<AppOfTheDayData>();
			
			JSONObject jsonData_TEMP = new JSONObject(loadedJsonData);
			
			// A missing field leaves that member at its default (null, false or 0), so a record
			// without rewardValue loads with RewardValue 0, which ValidateCurrentAppOfTheDay
			// accepts.
			for (int i = 0; i < jsonData_TEMP.list.Count; i++)
			{
				JSONObject tempJSONObj = jsonData_TEMP.list[i] as JSONObject;
				AppOfTheDayData tempData = new AppOfTheDayData();
				
				JSONObject advertIDObj = tempJSONObj.GetField("advertID");
				if (advertIDObj != null)
					tempData.AdvertID = advertIDObj.str;
				
				JSONObject offerIDObj = tempJSONObj.GetField("offerID");
				if (offerIDObj != null)
					tempData.OfferID = offerIDObj.str;
				
				
				JSONObject iconUrlObj = tempJSONObj.GetField("iconUrl");
				if (iconUrlObj != null)
					tempData.IconURL = iconUrlObj.str;
				
				
				JSONObject urlObj = tempJSONObj.GetField("url");
				if (urlObj != null)
					tempData.URL = urlObj.str;
				
				
				JSONObject titleObj = tempJSONObj.GetField("title");
				if (titleObj != null)
					tempData.Title = titleObj.str;
				
				JSONObject showRewardObj = tempJSONObj.GetField("showReward");
				if (showRewardObj != null)
					tempData.ShowReward = showRewardObj.b;
				
				
				JSONObject rewardTypeObj = tempJSONObj.GetField("rewardType");
				// The int cast truncates toward zero, so 12.9 becomes 12.
				if (rewardTypeObj != null)
					tempData.RewardType = (int)rewardTypeObj.n;
				
				JSONObject rewardValueObj = tempJSONObj.GetField("rewardValue");
				if (rewardValueObj != null)
					tempData.RewardValue = (int)rewardValueObj.n;
				
				JSONObject fyberPayOutObj = tempJSONObj.GetField("sponsorPayPayout");
				if (fyberPayOutObj != null)
					tempData.FyberPayout = (int)fyberPayOutObj.n;
				
				pendingCallbacks.Add(tempData);
			}
		}
		
		if (ObscuredPrefs.GetInt("isAppWasDownloaded", 0) == 1)
			isAppWasDownloaded = true;
		
		Refresh();
	}
	
	/// <summary>
	/// Reads the stored pref, not the live list, so SaveValues must run first for recent changes to
	/// be included. Escaping keeps the nested JSON text intact as a string field.
	/// </summary>
	public void SerializeValues(ref JSONObject json)
	{
		json.AddField("AppOfDay", WWW.EscapeURL(ObscuredPrefs.GetString("AppOfDay", string.Empty)));
	}
	
	/// <summary>
	/// Only rewrites the pref; the in-memory list changes when LoadValues runs afterwards. A json
	/// without AppOfDay leaves the stored value as it is.
	/// </summary>
	public void DeserializeValues(JSONObject json)
	{
		if (json.HasField("AppOfDay"))
		{
			ObscuredPrefs.SetString("AppOfDay", WWW.UnEscapeURL(json.GetField("AppOfDay").str));
		}
	}
}
