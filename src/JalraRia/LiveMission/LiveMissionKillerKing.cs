/*
 * Counts kills per killer id and ends the mission for the first scored id whose count reaches
 * LiveMissionData.TargetValue; the kill subscription lasts from StartLiveMission until Destroy or
 * FinishMission.
 */
using System.Collections.Generic;
using JalraRia.SwarmLogic;

namespace JalraRia.LiveMission
{
	public class LiveMissionKillerKing : LiveMission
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
				// If several ids are at the target, the first one the dictionary enumerates wins.
				if (scoreEntry.Value >= LiveMissionData.TargetValue)
				{
					FinishMission(scoreEntry.Key);
					break;
				}
			}
		}

		private void HandleOnPlayerKilled(int victimid, int killerid, bool victimwasplayer, SwarmController.HitByType hitByType)
		{
			// Credits the killer id even when it equals the victim id.
			LiveMissionScore.AddScore(killerid, 1);
			Evaluate();
		}
	}
}
