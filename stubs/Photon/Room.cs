// Stand-in for Photon PUN's rooms: RoomInfo (a room as listed), Room (the room the client is in, whose
// custom properties SetCustomProperties merges), RoomOptions, TypedLobby and FriendInfo.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class RoomInfo
{
    public string name { get; internal set; }
    public bool open { get; set; } = true;
    public bool visible { get; set; } = true;
    public int maxPlayers { get; set; }
    public virtual int playerCount { get; internal set; }
    public Hashtable customProperties { get; } = new Hashtable();
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    internal Room(string roomName, RoomOptions options)
    {
        name = roomName;
        if (options == null) return;
        open = options.isOpen;
        visible = options.isVisible;
        maxPlayers = options.maxPlayers;
        if (options.customRoomProperties != null) PhotonNetwork.Merge(customProperties, options.customRoomProperties);
    }

    public override int playerCount { get { return players.Count; } }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        PhotonNetwork.Merge(customProperties, propertiesToSet);
        // The changed-properties callback is raised at once in this stub, while in PUN it comes
        // when the server reports the change back.
        EngineLoop.Broadcast("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    public override string ToString()
    {
        return "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + playerCount + "/" + maxPlayers + " players.";
    }

    public string ToStringFull() { return ToString() + "\ncustomProps: " + customProperties; }
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public bool publishUserId;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}
