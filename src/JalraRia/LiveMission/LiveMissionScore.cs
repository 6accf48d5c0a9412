/*
 * Keeps a map from group id to integer score for the live modes and raises a static change event
 * after each add, set or restore. GetCurrentScore hands out the live dictionary itself, so callers
 * that write into it bypass the event. Serialize and Deserialize carry the map as a count followed
 * by key/value Int32 pairs.
 */
using System.IO;
using System.Collections.Generic;

namespace JalraRia.LiveMission
{
	public class LiveMissionScore
	{
		public delegate void OnLiveMissionScoreChangedHandler(Dictionary<int, int> score);

		private Dictionary<int, int> currentScore = new Dictionary<int, int>();

		public static event OnLiveMissionScoreChangedHandler OnLiveMissionScoreChanged;

		public Dictionary<int, int> GetCurrentScore()
		{
			return currentScore;
		}

		public void AddScore(int playerID, int score)
		{
			if (currentScore.ContainsKey(playerID))
			{
				currentScore[playerID] += score;
			}
			else
			{
				currentScore.Add(playerID, score);
			}
			if (OnLiveMissionScoreChanged != null)
			{
				// Subscribers receive the same dictionary instance, not a copy.
				OnLiveMissionScoreChanged(currentScore);
			}
			DebugController.Log("AddScore: " + playerID + " " + currentScore[playerID]);
		}

		public void InitScore(int playerID, int score)
		{
			if (currentScore.ContainsKey(playerID))
			{
				currentScore[playerID] = score;
			}
			else
			{
				currentScore.Add(playerID, score);
			}
			if (OnLiveMissionScoreChanged != null)
			{
				OnLiveMissionScoreChanged(currentScore);
			}
			DebugController.Log("InitScore: " + playerID + " " + currentScore[playerID]);
		}

		public int GetLeader()
		{
			int leaderId = -1;
			// Starting at 0 means only a strictly positive score can lead, and -1 is returned if
			// none does. Ties go to the first id enumerated, so {2:3, 9:3} yields whichever of 2
			// or 9 comes first.
			int highestScore = 0;
			foreach (KeyValuePair<int, int> scoreEntry in currentScore)
			{
				if (scoreEntry.Value > highestScore)
				{
					highestScore = scoreEntry.Value;
					leaderId = scoreEntry.Key;
				}
			}
			return leaderId;
		}

		public void Remove(int swarmGroupID)
		{
			currentScore.Remove(swarmGroupID);
		}

		public byte[] Serialize()
		{
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			binaryWriter.Write(currentScore.Count);
			foreach (KeyValuePair<int, int> scoreEntry in currentScore)
			{
				binaryWriter.Write(scoreEntry.Key);
				binaryWriter.Write(scoreEntry.Value);
			}
			binaryWriter.Flush();
			// ToArray returns only the bytes actually written.
			return memoryStream.ToArray();
		}

		public void Deserialize(byte[] bytes)
		{
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(bytes, 0, bytes.Length);
			memoryStream.Position = 0L;
			BinaryReader binaryReader = new BinaryReader(memoryStream);
			int count = binaryReader.ReadInt32();
			Dictionary<int, int> score = new Dictionary<int, int>();
			for (int i = 0; i < count; i++)
			{
				int key = binaryReader.ReadInt32();
				// A repeated key keeps its last value.
				score[key] = binaryReader.ReadInt32();
			}
			// This replaces the instance, so dictionaries obtained earlier from GetCurrentScore no
			// longer reflect the score.
			currentScore = score;
			if (OnLiveMissionScoreChanged != null)
			{
				OnLiveMissionScoreChanged(currentScore);
			}
		}
	}
}
