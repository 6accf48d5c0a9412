/*
 * Runs a mode in which one group id holds the golden goat. Killing the holder passes the goat to
 * the killer, and Evaluate keeps the holder's score at 1 while every other scored id is held at 0.
 * Kill and room-update handlers are subscribed in StartLiveMission and removed in Destroy or
 * FinishMission. Only the master client announces a new holder, and NewGoldenGoatPlayerAnounced
 * then moves the point and raises OnPlayerBecomeGoldenGoat. Serialization carries the end time,
 * the score and the holder, so the state can be restored from a byte array.
 */
using System.Collections.Generic;
using System.IO;
using JalraRia.SwarmLogic;

namespace JalraRia.LiveMission
{
	public class LiveMissionGoldenGoat : LiveMission
	{
		public delegate void OnPlayerBecomeGoldenGoatHandler(int playerId);

		/// <summary>
		/// Read when the instance is created, so the master client at that moment becomes the first
		/// holder; DeserializeLiveMission can overwrite it.
		/// </summary>
		public int CurrentGoldGoatPlayerId = PhotonNetwork.masterClient.ID;

		public static event OnPlayerBecomeGoldenGoatHandler OnPlayerBecomeGoldenGoat;

		public override void StartLiveMission(bool setEndTime)
		{
			SwarmGroupController.OnPlayerKilled += OnPlayerKilled;
			NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
			base.StartLiveMission(setEndTime);
			if (OnPlayerBecomeGoldenGoat != null)
			{
				OnPlayerBecomeGoldenGoat(CurrentGoldGoatPlayerId);
			}
			// Gives the starting holder its single point; later changes of holder move it with a
			// -1/+1 pair.
			LiveMissionScore.AddScore(CurrentGoldGoatPlayerId, 1);
		}

		public override void Destroy()
		{
			SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;
			NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
			base.Destroy();
		}

		protected override void FinishMission(int winnerID)
		{
			SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;
			NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
			// The winner is whoever holds the goat when the mission ends, so the incoming winnerID
			// is not forwarded.
			base.FinishMission(CurrentGoldGoatPlayerId);
		}

		protected override void Evaluate()
		{
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			// Runs only when the holder has an entry. For example, {4:2, 9:1} with holder 9
			// becomes {4:0, 9:1}. The writes go straight into the shared dictionary, so no
			// score-changed event fires.
			if (currentScore.ContainsKey(CurrentGoldGoatPlayerId))
			{
				// The keys are copied first because assigning into the dictionary while
				// enumerating its Keys would invalidate the enumeration.
				List<int> scoredGroupIds = new List<int>(currentScore.Keys);
				foreach (int scoredGroupId in scoredGroupIds)
				{
					currentScore[scoredGroupId] = 0;
				}
				currentScore[CurrentGoldGoatPlayerId] = 1;
			}
		}

		private void OnPlayerKilled(int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType)
		{
			string victimName = LeaderboardController.Instance.GetPlayerName(victimId);
			string killerName = LeaderboardController.Instance.GetPlayerName(killerId);
			// Kills of any other group only produce a log line.
			if (victimId != CurrentGoldGoatPlayerId)
			{
				DebugController.Log("Player '" + victimName + "' was killed by '" + killerName + "'");
				return;
			}
			// A self-kill leaves no killer to inherit the goat, so a replacement holder is picked.
			if (killerId == victimId)
			{
				DebugController.LogWarning("Goat '" + victimName + "' killed itself. MasterClient will announce a new Golden Goat-Player!");
				killerId = GetNextPlayerForGoat(victimId);
			}
			// Every client runs this handler, but only the master client sends the announcement,
			// so the new holder id comes from one place.
			if (PhotonNetwork.isMasterClient)
			{
				liveMissionController.SendAnounceNewGoldenGoatPlayer(killerId);
			}
		}

		public void NewGoldenGoatPlayerAnounced(int newGoldenGoatPlayerId)
		{
			string oldGoatName = LeaderboardController.Instance.GetPlayerName(CurrentGoldGoatPlayerId);
			string newGoatName = LeaderboardController.Instance.GetPlayerName(newGoldenGoatPlayerId);
			DebugController.LogWarning("Goat '" + oldGoatName + "' was killed by '" + newGoatName + "', he is now the new Golden Goat!");
			int previousGoldGoatPlayerId = CurrentGoldGoatPlayerId;
			CurrentGoldGoatPlayerId = newGoldenGoatPlayerId;
			if (OnPlayerBecomeGoldenGoat != null)
			{
				OnPlayerBecomeGoldenGoat(CurrentGoldGoatPlayerId);
			}
			// Moves the point from the old holder to the new one; when the self-kill fallback
			// returns the same id, the -1 and +1 cancel out.
			LiveMissionScore.AddScore(previousGoldGoatPlayerId, -1);
			LiveMissionScore.AddScore(newGoldenGoatPlayerId, 1);
		}

		/// <summary>
		/// Prefers the first room player other than the excluded id, then the first living swarm
		/// group with another id. For example, player ids [5, 7] excluding 5 give 7. If nothing
		/// else is found, the excluded id itself is returned.
		/// </summary>
		private int GetNextPlayerForGoat(int notThisPlayerId)
		{
			foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
			{
				if (photonPlayer.ID != notThisPlayerId)
				{
					return photonPlayer.ID;
				}
			}
			List<SwarmGroupController> allSwarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
			foreach (SwarmGroupController swarmGroup in allSwarmGroups)
			{
				if (swarmGroup.IsAlive() && swarmGroup.GetGroupId() != notThisPlayerId)
				{
					return swarmGroup.GetGroupId();
				}
			}
			return notThisPlayerId;
		}

		public override byte[] SerializeLiveMission()
		{
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			// The field order must match DeserializeLiveMission: end time, score byte length,
			// score bytes, holder id.
			binaryWriter.Write(base.EndTimeStamp);
			byte[] scoreBytes = LiveMissionScore.Serialize();
			binaryWriter.Write(scoreBytes.Length);
			binaryWriter.Write(scoreBytes);
			binaryWriter.Write(CurrentGoldGoatPlayerId);
			return memoryStream.GetBuffer();
		}

		public override void DeserializeLiveMission(byte[] data)
		{
			MemoryStream memoryStream = new MemoryStream(data);
			BinaryReader binaryReader = new BinaryReader(memoryStream);
			base.EndTimeStamp = binaryReader.ReadInt32();
			int count = binaryReader.ReadInt32();
			LiveMissionScore.Deserialize(binaryReader.ReadBytes(count));
			CurrentGoldGoatPlayerId = binaryReader.ReadInt32();
			// A holder id of 0 raises no event.
			if (CurrentGoldGoatPlayerId != 0 && OnPlayerBecomeGoldenGoat != null)
			{
				OnPlayerBecomeGoldenGoat(CurrentGoldGoatPlayerId);
			}
		}

		private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
		{
			// Collects one player-group id per room player (the first player group that player
			// owns) and then every non-player group.
			List<int> presentGroupIds = new List<int>();
			foreach (PhotonPlayer photonPlayer in players)
			{
				foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
				{
					if (swarmGroup.IsPlayerGroup() && swarmGroup.photonView.ownerId == photonPlayer.ID)
					{
						presentGroupIds.Add(swarmGroup.GetGroupId());
						break;
					}
				}
			}
			foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
			{
				if (!swarmGroup.IsPlayerGroup())
				{
					presentGroupIds.Add(swarmGroup.GetGroupId());
				}
			}
			Dictionary<int, int> currentScore = LiveMissionScore.GetCurrentScore();
			List<int> scoredGroupIds = new List<int>(currentScore.Keys);
			foreach (int scoredGroupId in scoredGroupIds)
			{
				// Only a holder that has a score entry and whose owner has left is handled. It is
				// treated as a self-kill so the master client names a successor, and its entry is
				// then dropped.
				if (!presentGroupIds.Contains(scoredGroupId) && scoredGroupId == CurrentGoldGoatPlayerId)
				{
					DebugController.Log("GoatPlayer left room -> new Goat");
					OnPlayerKilled(scoredGroupId, scoredGroupId, true, SwarmController.HitByType.None);
					LiveMissionScore.Remove(scoredGroupId);
					break;
				}
			}
			// Restores the 0/1 layout after a possible removal.
			Evaluate();
		}
	}
}
