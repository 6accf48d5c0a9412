/*
 * Records whether the tutorial-started and tutorial-finished tracking events have been sent, and
 * converts these two flags to and from a JSON object keyed by the property names. Parse takes a
 * given object or, when null, the stored "TrackingStats" preference string.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

namespace JalraRia
{
    public class TrackingState
    {
        private bool tutorialStartedSend;

        private bool tutorialFinishedSend;

        public TrackingState()
        {

        }

        public bool TutorialStartedSend
        {
            get => tutorialStartedSend; set => tutorialStartedSend = value;
        }

        public bool TutorialFinishedSend
        {
            get => tutorialFinishedSend; set => tutorialFinishedSend = value;
        }

        [NotNull]
        public JSONObject Serialize()
        {
            JSONObject trackingStatsJson = new JSONObject();

            // Keys come from nameof, so renaming a property changes the written key, and Parse
            // must read the same key.
            trackingStatsJson.AddField($"{nameof(TutorialStartedSend)}", TutorialStartedSend);
            trackingStatsJson.AddField($"{nameof(TutorialFinishedSend)}", TutorialFinishedSend);

            return trackingStatsJson;
        }

        [NotNull]
        public static TrackingState Parse([CanBeNull] JSONObject trackingStatsJson)
        {
            if (trackingStatsJson == null)
            {
                // Consulted only when no JSON is passed; a missing or empty string gives a state
                // with both flags false.
                string strJson = ObscuredPrefs.GetString("TrackingStats");
                if (string.IsNullOrEmpty(strJson))
                {
                    return new TrackingState();
                }
                trackingStatsJson = new JSONObject(strJson);
            }

            TrackingState trackingStats = new TrackingState();

            // Reads straight into the backing fields, because out arguments cannot target
            // properties.
            trackingStatsJson.GetField(out trackingStats.tutorialStartedSend, $"{nameof(TutorialStartedSend)}");
            trackingStatsJson.GetField(out trackingStats.tutorialFinishedSend, $"{nameof(TutorialFinishedSend)}");

            return trackingStats;
        }

        public enum Event
        {
            TutorialStarted,
            TutorialEnded,
        }
    }
}
