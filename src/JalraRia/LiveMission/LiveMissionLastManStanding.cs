using System.Collections.Generic;
using JalraRia.SwarmLogic;
using JalraRia.UI;

namespace JalraRia.LiveMission
{
	/// <summary>
	/// Mission where a group scores 0 while alive and -1 once out; it ends when exactly one group
	/// is left with a non-negative score.
	/// </summary>
	public class LiveMissionLastManStanding : LiveMission
	{
		private bool isPlayerDead;

		private SwarmGroupController followThisSwarm;

		public override void StartLiveMission(bool setEndTime)
		{
			SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
			LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
			NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
			base.StartLiveMission(setEndTime);
			// Joining without setting the end time means the mission is already running, so the
			// local player only watches.
			if (!setEndTime)
			{
				isPlayerDead = true;
				return;
			}
			isPlayerDead = SwarmGroupController.Instance == null || !SwarmGroupController.Instance.IsAlive();
			List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
			foreach (SwarmGroupController item in allSwarmGroups)
			{
				if (item.IsAlive())
				{
					LiveMissionScore.InitScore(item.GetGroupId(), 0);
				}
				else
				{
					LiveMissionScore.InitScore(item.GetGroupId(), -1);
				}
			}
		}

		public override void Destroy()
		{
			// Base teardown runs first; the master then respawns every non-player group and the
			// local swarm is revived if it died during the mission.
			base.Destroy();
			SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
			LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
			NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
			if (PhotonNetwork.isMasterClient)
			{
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController item in allSwarmGroups)
				{
					if (!item.IsPlayerGroup())
					{
						item.Respawn(true, true);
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
			// isPlayerDead is also checked because the swarm may be alive yet deactivated as a
			// spectator.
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
				// A swarm respawned during the mission must not take part, so it is turned off
				// again.
				SwarmGroupController.Instance.DeactivateRespawnedSwarm();
			}
			// A new target is only searched when one is already set; the last living group that is
			// not the local player's is used.
			if (followThisSwarm != null)
			{
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController item in allSwarmGroups)
				{
					if (item.IsAlive() && item.GetGroupId() != PhotonNetwork.player.ID)
					{
						followThisSwarm = item;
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
			int num = 0;
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			foreach (KeyValuePair<int, int> item in currentScore)
			{
				if (item.Value >= 0)
				{
					num++;
				}
			}
			// Once few enough groups remain, all indicators are shown so the survivors can find
			// each other.
			if (num <= Balancing.Instance.LiveMissionLastManStandingScannerGroupCount && SwarmIndicatorController.Instance != null)
			{
				SwarmIndicatorController.Instance.ShowAllIndicators(true);
			}
			// Zero survivors or more than one means no winner yet.
			if (num != 1)
			{
				return;
			}
			foreach (KeyValuePair<int, int> item2 in currentScore)
			{
				// The only group at 0 is the survivor; the count above also includes higher
				// scores, but scores here are only ever set to 0 or -1.
				if (item2.Value == 0)
				{
					FinishMission(item2.Key);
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
			// Players already in the table who are dead are marked -1; new players are added as -1
			// so late joiners never count as alive.
			foreach (int playerGroupId in playerGroupIds)
			{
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
			foreach (int scoredGroupId in scoredGroupIds)
			{
				if (playerGroupIds.Contains(scoredGroupId))
				{
					continue;
				}
				// Entries without a player are kept only when they belong to a non-player group,
				// so leavers are dropped and AI groups stay.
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
			// Each death marks the victim out before the spectator camera is moved.
			LiveMissionScore.InitScore(victimid, -1);
			if ((SwarmGroupController.Instance != null && victimid == SwarmGroupController.Instance.GetGroupId()) || isPlayerDead)
			{
				isPlayerDead = true;
				int num = -1;
				if (followThisSwarm != null)
				{
					num = followThisSwarm.GetGroupId();
				}
				List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
				foreach (SwarmGroupController item in allSwarmGroups)
				{
					// The camera moves on to the killer, who is assumed to still be alive.
					if (killerid == item.GetGroupId())
					{
						followThisSwarm = item;
					}
				}
				// When the killer cannot be followed, the last living group in the list is used.
				if (killerid == victimid || !followThisSwarm.IsAlive() || victimid == followThisSwarm.GetGroupId())
				{
					List<SwarmGroupController> allSwarmGroups2 = SwarmsController.Instance.GetAllSwarmGroups();
					foreach (SwarmGroupController item2 in allSwarmGroups2)
					{
						if (item2.IsAlive())
						{
							followThisSwarm = item2;
						}
					}
				}
				// The camera only refollows when the target has changed.
				if (num != followThisSwarm.GetGroupId())
				{
					CameraController.Instance.FollowSwarm(followThisSwarm, false);
				}
			}
			Evaluate();
		}
	}
}
