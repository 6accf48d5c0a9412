/*
 * Pulls finished offer transactions from the server, filters them into a queue and pays them out
 * one at a time. After a save game loads, CheckFinishedOffers asks the server for the list, and
 * ReceivedFinishedOffers takes the parsed response, rebuilds the queue and pays its first entry.
 * Each later entry is paid only when a feedback screen closes while a payout run is active, so
 * rewards appear one after another. Paid entries are kept in finishedOffers so that later
 * responses can skip them.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using UnityEngine;
using DG.Tweening;
using JalraRia.SwarmLogic;

namespace JalraRia {
	public class OfferController : MonoBehaviour {
		#region fields and properties

		public static OfferController Instance;

		ObscuredInt currentCoinReward = 0;

		bool isGivingReward;

		bool isFirstReward;
		
		List<FinishedOfferData> finishedOffers = new List<FinishedOfferData>();
		List<FinishedOfferData> toBeRewardedOffers = new List<FinishedOfferData>();

		#endregion

		#region methods

		public void ReceivedFinishedOffers(JSONObject jsonFinishedOffers) {
			JSONObject offerData = jsonFinishedOffers.GetField("transactions");
			// Any entries still waiting from an earlier response are dropped here, even unpaid
			// ones; they come back only if the server sends them again.
			toBeRewardedOffers.Clear();
			if(offerData != null && offerData.IsArray) {
				DebugController.Log("ReceivedFinishedOffers_Count: " + offerData.list.Count);
				foreach (JSONObject offerDataObj in offerData.list)
				{
					FinishedOfferData finishedOfferData = FinishedOfferData.ParseFinishedOfferData (offerDataObj);
					if (finishedOfferData == null) {
						continue;
					}
					if (finishedOfferData.Amount <= 0) {
						continue;
					}
					if (finishedOfferData.Currency == "none") {
						//invalid currency type
						continue;
					}
					// Contains relies on FinishedOfferData's equality to spot offers already paid
					// during this run.
					if (finishedOffers.Contains (finishedOfferData)) {
						continue;
					}
					switch (finishedOfferData.Type) {
					case "invite":
						LeagueController.IncreaseRewardedLeagueInvites ();
						ShareController.Instance.IncreaseShareRewardCount ();
						// The tag is sent only when the new share reward count equals a configured
						// milestone: with milestones 1, 5 and 10 and a count of 5, it sends "5".
						foreach (int inviteCount in Balancing.Instance.InviteCountsForAchievement) {
							if (OneSignalController.Instance != null && OneSignalController.Instance.IsOneSignalInit && inviteCount == ShareController.Instance.RewardCount) {
								OneSignal.SendTag ("FriendsInvite", inviteCount.ToString ());
							}
						}
						break;
					case "rewarded_push":
						break;
					case "custom":
						break;
					case "league_gold":
						break;
					default:
						DebugController.LogWarning ("Unknown finished offer type '" + finishedOfferData.Type + "'");
						break;
					}
					toBeRewardedOffers.Add (finishedOfferData);
				}
				//reward offers
				if (toBeRewardedOffers.Count > 0) {
					// Only the first payout of a batch gets true; non-invite rewards pass it on to
					// GiveUserReward.
					isFirstReward = true;
					HandUserReward ();
				}
			}
		}

		/// <summary>
		/// Pays the head of the queue and moves it to finishedOffers. After the last payout
		/// isGivingReward stays true, so the next screen close lands in the empty branch and clears
		/// it.
		/// </summary>
		private void HandUserReward() {
			if (toBeRewardedOffers.Count == 0) {
				isGivingReward = false;
				return;
			}
			isGivingReward = true;
			FinishedOfferData currFinishedOfferData = toBeRewardedOffers [0];
			// Any other currency stays None, yet the offer is still paid and recorded.
			RewardType rewardType = RewardType.None;
			switch (currFinishedOfferData.Currency) {
			case "gold":
				rewardType = RewardType.Gold;
				break;
			case "globes":
				rewardType = RewardType.Globes;
				break;
			case "gems":
				rewardType = RewardType.Rubies;
				break;
			}
			if (currFinishedOfferData.Type == "invite") {
				// Once the rewarded invite count, already raised in ReceivedFinishedOffers,
				// exceeds the LeagueInviteRewards count, the offer is dequeued and recorded with
				// no payout.
				if (LeagueController.GetRewardedLeagueInvites () <= Balancing.Instance.LeagueInviteRewards.Count) {
					DailyRewardController.GiveUserReward (rewardType, currFinishedOfferData.Amount, false);
				}
			} else {
				DailyRewardController.GiveUserReward (rewardType, currFinishedOfferData.Amount, isFirstReward);
			}
			toBeRewardedOffers.RemoveAt (0);
			finishedOffers.Add (currFinishedOfferData);
			isFirstReward = false;
		}

		public int GetRewardedCoins() {
			return (int)currentCoinReward;
		}
		
		public void GiveUserRewardedCoins() {
			currentCoinReward = 0;
		}

		public void ReduceUserCoins() {
			currentCoinReward = 0;
		}

		public void CheckFinishedOffers() {
			if (GameState.Instance.UserIdFromServer != "-9999" && ServerCommunicationController.Instance.IsRegisteredOnServer) {
				ServerCommunicationController.Instance.GetFinishedOffers ();
			}
		}

		#endregion

		private void Awake() {
			Instance = this;
		}

		private void OnEnable() {
			SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
			UIFeedbackController.OnFeedbackScreenClosed += HandleOnFeedbackScreenClosed;
		}

		private void OnDisable() {
			SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
			UIFeedbackController.OnFeedbackScreenClosed -= HandleOnFeedbackScreenClosed;
		}

		private void HandleOnSaveGameLoaded ()
		{
			CheckFinishedOffers ();
		}

		void HandleOnFeedbackScreenClosed ()
		{
			// If no payout run is active, closing a screen does nothing; otherwise it moves the
			// queue forward by one.
			if (!isGivingReward) {
				return;
			}
			HandUserReward ();
		}
	}
}
