using System.Collections.Generic;

/// <summary>
/// Infelucner friend contains influencerID and friends
/// </summary> 
[System.Serializable]
public class InfluencerFriend
{
    /// <summary>
    /// The Tracker ID from influencer
    /// </summary>
    public string InfluencerTracker;

    /// <summary>
    /// List of playerdata from the influencer
    /// </summary>
    public List<PlayerData> Friends = new List<PlayerData>();
}
