/*
 * Runs an elimination mode in which a score of 0 marks a living group and -1 marks one that is
 * out. The mission ends when exactly one entry is still non-negative. Kill events mark victims
 * out, while room updates mark absent or dead players out and drop departed ones, and both paths
 * then call Evaluate. While the local player is out the client spectates, with the camera
 * following the killer or another living group. Destroy undoes this by respawning groups and
 * returning the camera to the local swarm.
 */
using System.Collections.Generic;
using JalraRia.SwarmLogic;
using JalraRia.UI;

namespace JalraRia.LiveMission
{
	public class LiveMissionLastManStanding : LiveMission
	{
		/// <summary>
		/// Set once the local player is out or joined without an end time; it decides whether kills
		/// move the spectator camera and whether Destroy respawns the local swarm.
		/// </summary>
		private bool isPlayerDead;

		/// <summary>
		/// The group the spectator camera follows; it stays null until one is first chosen.
		/// </summary>
		private SwarmGroupController followThisSwarm;

		public override void StartLiveMission(bool setEndTime)
		{
			SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
			LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
			NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
			base.StartLiveMission(setEndTime);
			// Without an end time the local player starts as a spectator and the scores are left
			// untouched.
			if (!setEndTime)
			{
				isPlayerDead = true;
				return;
			}
			// A missing local swarm counts as dead.
			isPlayerDead = SwarmGroupController.Instance == null || !SwarmGroupController.Instance.IsAlive();
			List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
			foreach (SwarmGroupController swarmGroup in allSwarmGroups)
			{
				if (swarmGroup.IsAlive())
				{
					LiveMissionScore.InitScore(swarmGroup.GetGroupId(), 0);
				}
				else
				{
					LiveMissionScore.InitScore(swarmGroup.GetGroupId(), -1);
				}
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
			LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
			NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
			// Non-player groups are respawned by the master client alone.
			if (PhotonNetwork.isMasterClient)
			{
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController swarmGroup in allSwarmGroups)
				{
					if (!swarmGroup.IsPlayerGroup())
					{
						swarmGroup.Respawn(true, true);
					}
				}
			}
			if (GuiGame.Instance != null)
			{
				GuiGame.Instance.SetLiveMissionLastManStandingActive(false);
			}
			if (SwarmGroupController.Instance == null)
			{
				return;
			}
			// Also respawns the local swarm if it died after the flag was last set.
			if (isPlayerDead || !SwarmGroupController.Instance.IsAlive())
			{
				SwarmGroupController.Instance.Respawn(false, true);
			}
			if (CameraController.Instance != null)
			{
				CameraController.Instance.FollowSwarm(SwarmGroupController.Instance, false);
			}
			if (SwarmIndicatorController.Instance != null)
			{
				SwarmIndicatorController.Instance.ShowAllIndicators(false);
			}
		}

		private void HandleOnMatchCountdownEnded(bool afterRespawn)
		{
			isPlayerDead = true;
			if (afterRespawn)
			{
				// After a respawn, the fresh local swarm is deactivated so the player stays a
				// spectator.
				SwarmGroupController.Instance.DeactivateRespawnedSwarm();
			}
			// A new target is only searched when none is set yet; the last living group that is not
			// the local player's is used.
			if (followThisSwarm == null)
			{
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController swarmGroup in allSwarmGroups)
				{
					if (swarmGroup.IsAlive() && swarmGroup.GetGroupId() != PhotonNetwork.player.ID)
					{
						followThisSwarm = swarmGroup;
					}
				}
			}
			CameraController.Instance.FollowSwarm(followThisSwarm, false);
			GuiGame.Instance.SetLiveMissionLastManStandingActive(true);
			GUIController.Instance.ShowPlayerFeedbackText(I2.Loc.ScriptLocalization.Get("LiveMissionLastManStanding.SpectatorMode"));
		}

		protected override void FinishMission(int winnerID)
		{
			base.FinishMission(winnerID);
		}

		protected override void Evaluate()
		{
			int survivorCount = 0;
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			foreach (KeyValuePair<int, int> scoreEntry in currentScore)
			{
				// Entries at 0 or above count as survivors; -1 marks a group that is out.
				if (scoreEntry.Value >= 0)
				{
					survivorCount++;
				}
			}
			// Once the survivor count drops to the balancing threshold, indicators for all groups
			// are shown.
			if (survivorCount <= Balancing.Instance.LiveMissionLastManStandingScannerGroupCount && SwarmIndicatorController.Instance != null)
			{
				SwarmIndicatorController.Instance.ShowAllIndicators(true);
			}
			if (survivorCount != 1)
			{
				return;
			}
			// For example, {3:0, 8:-1, 12:-1} has one survivor, so group 3 wins.
			foreach (KeyValuePair<int, int> scoreEntry in currentScore)
			{
				if (scoreEntry.Value == 0)
				{
					FinishMission(scoreEntry.Key);
					break;
				}
			}
		}

		private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
		{
			List<int> playerGroupIds = new List<int>();
			foreach (PhotonPlayer photonPlayer in players)
			{
				foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
				{
					if (swarmGroup.IsPlayerGroup() && swarmGroup.photonView.ownerId == photonPlayer.ID)
					{
						playerGroupIds.Add(swarmGroup.GetGroupId());
						break;
					}
				}
			}
			foreach (int playerGroupId in playerGroupIds)
			{
				// A present player that already has a score keeps it unless its group is dead. A
				// player without an entry gets -1, so it cannot count as a survivor.
				if (LiveMissionScore.GetCurrentScore().ContainsKey(playerGroupId))
				{
					foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
					{
						if (swarmGroup.GetGroupId() == playerGroupId)
						{
							if (!swarmGroup.IsAlive())
							{
								LiveMissionScore.InitScore(playerGroupId, -1);
							}
							break;
						}
					}
				}
				else
				{
					LiveMissionScore.InitScore(playerGroupId, -1);
				}
			}
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			List<int> scoredGroupIds = new List<int>(currentScore.Keys);
			// Entries for ids that are not present players are removed unless they belong to an AI
			// group, so departed players stop counting as survivors.
			foreach (int scoredGroupId in scoredGroupIds)
			{
				if (playerGroupIds.Contains(scoredGroupId))
				{
					continue;
				}
				bool isAiGroup = false;
				foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
				{
					if (swarmGroup.GetGroupId() == scoredGroupId && !swarmGroup.IsPlayerGroup())
					{
						isAiGroup = true;
						break;
					}
				}
				if (!isAiGroup)
				{
					LiveMissionScore.Remove(scoredGroupId);
				}
			}
			Evaluate();
		}

		private void HandleOnPlayerKilled(int victimid, int killerid, bool victimwasplayer, SwarmController.HitByType hitByType)
		{
			// The victim is marked out on every client, whatever the camera state.
			LiveMissionScore.InitScore(victimid, -1);
			// Camera work runs only while the local player is out, including the kill in which its
			// own group is the victim.
			if ((SwarmGroupController.Instance != null && victimid == SwarmGroupController.Instance.GetGroupId()) || isPlayerDead)
			{
				isPlayerDead = true;
				int previousFollowedGroupId = -1;
				if (followThisSwarm != null)
				{
					previousFollowedGroupId = followThisSwarm.GetGroupId();
				}
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController swarmGroup in allSwarmGroups)
				{
					// By default the camera follows the killer's group.
					if (killerid == swarmGroup.GetGroupId())
					{
						followThisSwarm = swarmGroup;
					}
				}
				// Falls back to the last living group in the list when the kill was a self-kill,
				// the killer group was not found or is dead, or the followed group is the victim.
				if (killerid == victimid || followThisSwarm == null || !followThisSwarm.IsAlive() || victimid == followThisSwarm.GetGroupId())
				{
					foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
					{
						if (swarmGroup.IsAlive())
						{
							followThisSwarm = swarmGroup;
						}
					}
				}
				// The camera is re-targeted only when the followed group actually changed.
				if (previousFollowedGroupId != followThisSwarm.GetGroupId())
				{
					CameraController.Instance.FollowSwarm(followThisSwarm, false);
				}
			}
			Evaluate();
		}
	}
}
