using System;

namespace JalraRia.LiveMission
{
    /// <summary>
    /// One kind of live mission: its type, the score that wins it at once, and how long it runs.
    /// </summary>
    [Serializable]
    public class LiveMissionData
    {
        public LiveMissionType LiveMissionType;
        public int TargetValue = 10;
        public int DurationInSeconds = 120;
    }
}
