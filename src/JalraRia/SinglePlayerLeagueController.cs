using UnityEngine;
using JalraRia.SwarmLogic;
using JalraRia.LiveMission;

namespace JalraRia
{
	/// <summary>
	/// The script that handles if a SinglePlayerLeague is active and what needs to be counted.
	/// </summary>
	public class SinglePlayerLeagueController : MonoBehaviour
	{
		#region Events

		/// <summary>
		/// Subscribing here and removing the same handlers in OnDisable keeps a disabled or
		/// destroyed controller from still receiving static events and scoring twice after being
		/// re-enabled.
		/// </summary>
		private void OnEnable()
		{
			SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
			LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
		}
		private void OnDisable()
		{
			SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
			LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Only counts if the local player won a LiveMission that matches the active SinglePlayerLeague.
		/// </summary>
		/// <param name="winnername">The name of the winner.</param>
		/// <param name="winnerid">The id of the winner.</param>
		private void HandleOnLiveMissionFinished (string winnername, int winnerid)
		{
			// Return if local player is not winner.
			if (winnerid != PhotonNetwork.player.ID)
				return;

			// The league type is looked up on every event rather than cached, so a league that
			// starts or ends mid-match takes effect from the next event.
			SinglePlayerLeagueType leagueType = LeagueController.GetSinglePlayerLeagueType ();

			// Return if there is no active SinglePlayerLeague.
			if (leagueType == SinglePlayerLeagueType.None)
				return;

			// Check if the SinglePlayerLeagueType is the same as the current LiveMission.
			LiveMissionType missionType = LiveMissionController.Instance.GetCurrentLiveMissionType ();
			// Each league type matches at most one mission type, so at most one of these branches
			// adds a point per finished mission.
			if (leagueType == SinglePlayerLeagueType.MissionGoldRush && missionType == LiveMissionType.GoldRush) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.MissionGoldenGoat && missionType == LiveMissionType.GoldenGoat) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.MissionKillerKing && missionType == LiveMissionType.KillerKing) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.MissionCampRace && missionType == LiveMissionType.CampRace) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.MissionLastManStanding && missionType == LiveMissionType.LastManStanding) {
				AddScore (1);
			}
		}

		/// <summary>
		/// Only counts if the player got the kill.
		/// </summary>
		/// <param name="victimId">The id of the victim.</param>
		/// <param name="killerId">The id of the killer.</param>
		/// <param name="victimWasPlayer">If set to <c>true</c> [victim was player].</param>
		/// <param name="hitByType">The type of the attack (<see cref="SwarmController.HitByType"/>).</param>
		private void HandleOnPlayerKilled (int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType)
		{
			// Return if it was an environment kill.
			if (victimId == killerId)
				return;

			// Return if the local player was not the killer.
			if (killerId != PhotonNetwork.player.ID)
				return;

			// This lookup runs only after the killer check, so kills by other players never query
			// the league.
			SinglePlayerLeagueType leagueType = LeagueController.GetSinglePlayerLeagueType ();

			// Return if there is no active SinglePlayerLeague.
			if (leagueType == SinglePlayerLeagueType.None)
				return;

			// Check if the SinglePlayerLeagueType is of KillModus and the hitByType is the right return.
			if (leagueType == SinglePlayerLeagueType.KillWithBomb && hitByType == SwarmController.HitByType.Bomb) {
				// Only kills whose hit type matches the league count; any other attack type scores
				// nothing even when the league is active.
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.KillWithDragon && hitByType == SwarmController.HitByType.Dragon) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.KillWithRangeAttack && hitByType == SwarmController.HitByType.RangeAttack) {
				AddScore (1);
			}
			if (leagueType == SinglePlayerLeagueType.KillWithTerrorGoat && hitByType == SwarmController.HitByType.TerrorGoat) {
				AddScore (1);
			}
		}

		/// <summary>
		/// Increase SinglePlayerLeague_Score.
		/// </summary>
		/// <param name="scoreToAdd">Score to add.</param>
		private void AddScore (int scoreToAdd)
		{
			// All three gates are checked here rather than in the handlers, so every scoring path
			// obeys the balancing switch, the playing state and team membership before anything is
			// sent to the server.
			if (!Balancing.Instance.IsSinglePlayerLeagueActive)
				return;

			// Return if not in Playing State or Player not in a LeagueTeam
			if (!LeagueController.IsLeagueInPlayingState () || !LeagueController.IsPlayerInLeagueTeam ())
				return;
			
			// The score is reported as a delta, and the server applies it; nothing is totalled
			// locally.
			ServerCommunicationController.Instance.UpdateSinglePlayerLeagueScore (scoreToAdd);
		}

		#endregion
	}
}
