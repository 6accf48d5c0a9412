// Stand-in for Photon's client library (ExitGames.Client.Photon): its Hashtable (a dictionary whose
// indexer gives null for a missing key) and PhotonPeer, whose traffic statistics and network
// simulation settings keep their values (offline nothing is sent, so the counters stay at zero).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; TryGetValue(key, out value); return value; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", this.Select(p => "(" + p.Key.GetType().Name + ")" + p.Key + "=" + p.Value)) + "}";
        }
    }

    public class TrafficStats
    {
        public int TotalPacketCount { get; internal set; }
        public int TotalPacketBytes { get; internal set; }
    }

    public class TrafficStatsGameLevel
    {
        public int TotalOutgoingMessageCount { get; internal set; }
        public int TotalIncomingMessageCount { get; internal set; }
        public int TotalMessageCount { get { return TotalOutgoingMessageCount + TotalIncomingMessageCount; } }
    }

    public class NetworkSimulationSet
    {
        public int IncomingLag { get; set; }
        public int OutgoingLag { get; set; }
        public int IncomingJitter { get; set; }
        public int OutgoingJitter { get; set; }
        public int IncomingLossPercentage { get; set; }
        public int OutgoingLossPercentage { get; set; }
    }

    public class PhotonPeer
    {
        bool statsEnabled;
        float statsSince;

        public bool TrafficStatsEnabled
        {
            get { return statsEnabled; }
            set { if (value && !statsEnabled) statsSince = Time.unscaledTime; statsEnabled = value; }
        }

        public long TrafficStatsElapsedMs { get { return statsEnabled ? (long)((Time.unscaledTime - statsSince) * 1000f) : 0; } }
        public TrafficStatsGameLevel TrafficStatsGameLevel { get; } = new TrafficStatsGameLevel();
        public TrafficStats TrafficStatsIncoming { get; } = new TrafficStats();
        public TrafficStats TrafficStatsOutgoing { get; } = new TrafficStats();

        /// <summary>
        /// Nothing here measures a round trip, so this stays 0 unless set elsewhere in the
        /// assembly; Photon measures it from the server's acknowledgements.
        /// </summary>
        public int RoundTripTime { get; internal set; }
        public int RoundTripTimeVariance { get; internal set; }

        /// <summary>
        /// Only stored here: no lag, jitter or loss is applied, whereas Photon simulates them while
        /// this is enabled.
        /// </summary>
        public bool IsSimulationEnabled { get; set; }
        public NetworkSimulationSet NetworkSimulationSettings { get; } = new NetworkSimulationSet();
    }
}
