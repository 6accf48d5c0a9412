// Stand-in for Photon PUN's PhotonPlayer: a player of a room, known by its actor ID (two players are
// equal when their IDs are), with a name and custom properties that SetCustomProperties merges.
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonPlayer
{
    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        ID = actorID;
        NickName = name;
    }

    public int ID { get; internal set; }
    public string NickName { get; set; }
    public string name { get { return NickName; } set { NickName = value; } }

    // Given by the server (or the sign-in) when a room publishes user ids; offline, the client takes its own.
    public string UserId { get; internal set; }
    public string userId { get { return UserId; } }

    public Hashtable CustomProperties { get; } = new Hashtable();
    public Hashtable customProperties { get { return CustomProperties; } }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.inRoom)
            EngineLoop.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, propertiesToSet } });
    }

    public override bool Equals(object other)
    {
        var player = other as PhotonPlayer;
        return player != null && player.ID == ID;
    }

    public override int GetHashCode() { return ID; }

    public override string ToString() { return "#" + ID.ToString("00") + " '" + NickName + "'"; }

    public string ToStringFull() { return ToString() + " " + CustomProperties; }
}
