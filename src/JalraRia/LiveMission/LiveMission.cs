using System;
using System.Collections.Generic;
using System.IO;

namespace JalraRia.LiveMission
{
    /// <summary>
    /// A running live mission: its data, the score per group id, and its end on the Photon server
    /// clock (milliseconds). The group that first reaches the target value wins; when the time
    /// runs out the leader wins (none without a positive score). The kinds of mission add their
    /// scoring on top. A mission of type None stands for "no mission running".
    /// </summary>
    public class LiveMission
    {
        protected LiveMissionController liveMissionController;

        protected LiveMissionScore LiveMissionScore = new LiveMissionScore();

        private bool isRunning;
        private bool isFinished;

        public LiveMissionData LiveMissionData { get; private set; }

        public LiveMissionType LiveMissionType
        {
            get { return LiveMissionData != null ? LiveMissionData.LiveMissionType : LiveMissionType.None; }
        }

        /// <summary>
        /// End of the mission as PhotonNetwork.ServerTimestamp (ms).
        /// </summary>
        public int EndTimeStamp { get; protected set; }

        public bool IsRunning
        {
            get { return isRunning && !isFinished; }
        }

        public void Init(LiveMissionController controller, LiveMissionData data)
        {
            liveMissionController = controller;
            LiveMissionData = data;
        }

        /// <summary>
        /// Starts the mission; setEndTime sets its end from now and its duration (a player who
        /// joins a running mission gets the end with the mission's state instead).
        /// </summary>
        public virtual void StartLiveMission(bool setEndTime)
        {
            isRunning = true;
            isFinished = false;
            if (setEndTime && LiveMissionData != null)
            {
                EndTimeStamp = PhotonNetwork.ServerTimestamp + LiveMissionData.DurationInSeconds * 1000;
            }
        }

        /// <summary>
        /// Ends the mission without a result (leaving the match, or after it finished).
        /// </summary>
        public virtual void Destroy()
        {
            isRunning = false;
        }

        public Dictionary<int, int> GetLiveMissionScore()
        {
            return LiveMissionScore.GetCurrentScore();
        }

        public void AddScore(int groupId, int score)
        {
            if (!IsRunning)
            {
                return;
            }

            LiveMissionScore.AddScore(groupId, score);
            Evaluate();
        }

        public TimeSpan GetTimeLeft()
        {
            if (!IsRunning)
            {
                return TimeSpan.Zero;
            }

            int left = EndTimeStamp - PhotonNetwork.ServerTimestamp;
            return TimeSpan.FromMilliseconds(Math.Max(0, left));
        }

        /// <summary>
        /// Finishes the mission when its time is up, with the current leader as winner.
        /// </summary>
        public void CheckTimeUp()
        {
            if (IsRunning && EndTimeStamp - PhotonNetwork.ServerTimestamp <= 0)
            {
                FinishMission(LiveMissionScore.GetLeader());
            }
        }

        /// <summary>
        /// Ends the mission with this winner (-1 for none); only the first call counts.
        /// </summary>
        protected virtual void FinishMission(int winnerID)
        {
            if (!IsRunning)
            {
                return;
            }

            isFinished = true;
            if (liveMissionController != null)
            {
                liveMissionController.OnMissionFinished(this, winnerID);
            }
        }

        /// <summary>
        /// Finishes the mission for the first group at or above the target value.
        /// </summary>
        protected virtual void Evaluate()
        {
            if (LiveMissionData == null)
            {
                return;
            }

            foreach (KeyValuePair<int, int> entry in LiveMissionScore.GetCurrentScore())
            {
                if (entry.Value >= LiveMissionData.TargetValue)
                {
                    FinishMission(entry.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// The mission's state for a player who joins: its end and its score.
        /// </summary>
        public virtual byte[] SerializeLiveMission()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(EndTimeStamp);
            byte[] score = LiveMissionScore.Serialize();
            binaryWriter.Write(score.Length);
            binaryWriter.Write(score);
            binaryWriter.Flush();
            return memoryStream.ToArray();
        }

        public virtual void DeserializeLiveMission(byte[] data)
        {
            BinaryReader binaryReader = new BinaryReader(new MemoryStream(data));
            EndTimeStamp = binaryReader.ReadInt32();
            int count = binaryReader.ReadInt32();
            LiveMissionScore.Deserialize(binaryReader.ReadBytes(count));
        }
    }
}
