/*
 * Scores only bomb kills, giving one point per kill to the killer, and ends the mission when an id
 * reaches LiveMissionData.TargetValue. The kill subscription is added in StartLiveMission and
 * removed in Destroy or FinishMission.
 */
using System.Collections.Generic;
using JalraRia.SwarmLogic;

namespace JalraRia.LiveMission
{
	public class LiveMissionMineMarathon : LiveMission
	{
		public override void StartLiveMission(bool setEndTime)
		{
			SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
			base.StartLiveMission(setEndTime);
		}

		public override void Destroy()
		{
			SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
			base.Destroy();
		}

		protected override void FinishMission(int winnerID)
		{
			SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
			base.FinishMission(winnerID);
		}

		protected override void Evaluate()
		{
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			foreach (KeyValuePair<int, int> scoreEntry in currentScore)
			{
				// Ties resolve to the first id the dictionary enumerates.
				if (scoreEntry.Value >= LiveMissionData.TargetValue)
				{
					FinishMission(scoreEntry.Key);
					break;
				}
			}
		}

		private void HandleOnPlayerKilled(int victimid, int killerid, bool victimwasplayer, SwarmController.HitByType hitByType)
		{
			if (hitByType == SwarmController.HitByType.Bomb || hitByType == SwarmController.HitByType.BombByRangeAttack)
			{
				// Being hit by one's own bomb earns no point.
				if (victimid == killerid)
				{
					return;
				}
				LiveMissionScore.AddScore(killerid, 1);
				Evaluate();
			}
		}
	}
}
