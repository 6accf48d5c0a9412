// Stand-in for Photon PUN's PhotonNetwork (and PhotonTargets, CloudRegionCode, DisconnectCause), which
// runs in PUN's offline mode only: there is no server to reach. Setting offlineMode connects at once
// (OnConnectedToMaster) with a user id of the client's own; creating or joining a room then makes a
// room of the one local player (actor 1), who is its master client, and calls OnCreatedRoom /
// OnJoinedRoom on the behaviours that define them; Instantiate creates through the engine and hands
// out view ids; an RPC runs at once on the local player; FindFriends finds each friend offline.
// Connecting online fails as an unreachable server does: OnFailedToConnectToPhoton, and connected
// stays false.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public enum PhotonTargets { All, Others, MasterClient, AllBufferedViaServer }

public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, ru, rue, none }

public enum DisconnectCause { ExceptionOnConnect }

public static class PhotonNetwork
{
    const int MaxViewIds = 1000;

    static bool offline;
    static int lastSubId;
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
    static readonly List<GameObject> instantiated = new List<GameObject>();

    public static readonly PhotonPeer networkingPeer = new PhotonPeer();

    // Prefabs by name, looked up before Resources.Load (whose prefabs are blank placeholders here).
    public static readonly Dictionary<string, GameObject> PrefabCache = new Dictionary<string, GameObject>();

    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }
    public static List<FriendInfo> Friends { get; private set; }

    public static int sendRateOnSerialize { get; set; } = 10;
    public static bool automaticallySyncScene { get; set; }
    public static int MaxResendsBeforeDisconnect { get; set; } = 5;

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (!value) { Disconnect(); return; }
            offline = true;
            player.ID = 1;
            // The rooms publish user ids; with no server to hand one out, the client takes its own.
            if (string.IsNullOrEmpty(player.UserId)) player.UserId = Guid.NewGuid().ToString();
            EngineLoop.Broadcast("OnConnectedToMaster");
        }
    }

    public static bool connected { get { return offline; } }
    public static bool inRoom { get { return room != null; } }
    public static bool isMasterClient { get { return offline; } }
    public static PhotonPlayer masterClient { get { return offline ? player : null; } }
    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); } }

    // The clock of the offline room is the game's clock.
    public static double time { get { return Time.time; } }
    public static int ServerTimestamp { get { return (int)(Time.time * 1000f); } }

    public static int GetPing() { return networkingPeer.RoundTripTime; }
    public static bool SendOutgoingCommands() { return false; }
    public static RoomInfo[] GetRoomList() { return new RoomInfo[0]; }
    public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }

    // No other player is on this network: each friend asked for is not online. The answer reaches the
    // behaviours through OnUpdatedFriendList, as PUN's does.
    public static bool FindFriends(string[] friendsToFind)
    {
        Friends = friendsToFind.Select(name => new FriendInfo { Name = name }).ToList();
        EngineLoop.Broadcast("OnUpdatedFriendList");
        return true;
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) { return FailToConnect("ConnectToRegion"); }
    public static bool ConnectToBestCloudServer(string gameVersion) { return FailToConnect("ConnectToBestCloudServer"); }

    static bool FailToConnect(string call)
    {
        if (offline)
        {
            Debug.LogWarning(call + "() is not possible while in offline mode.");
            return false;
        }
        Debug.LogWarning(call + "() failed: no Photon server is reachable.");
        EngineLoop.Broadcast("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        return true;
    }

    public static void Disconnect()
    {
        if (!offline) return;
        if (room != null) ClearRoom();
        offline = false;
        player.ID = -1;
        EngineLoop.Broadcast("OnDisconnectedFromPhoton");
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterRoom("CreateRoom", new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions), true);
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterRoom("JoinOrCreateRoom", new Room(roomName, roomOptions), true);
    }

    public static bool JoinRoom(string roomName)
    {
        return EnterRoom("JoinRoom", new Room(roomName, null), false);
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        var options = new RoomOptions { maxPlayers = expectedMaxPlayers, customRoomProperties = expectedCustomRoomProperties };
        return EnterRoom("JoinRandomRoom", new Room(Guid.NewGuid().ToString(), options), false);
    }

    static bool EnterRoom(string call, Room newRoom, bool created)
    {
        if (!offline)
        {
            Debug.LogError(call + " failed. Client is not on Master Server or not yet ready to call operations.");
            return false;
        }
        if (room != null)
        {
            Debug.LogError(call + " failed. In offline mode you still have to leave a room to enter another.");
            return false;
        }
        room = newRoom;
        room.players.Add(player);
        if (created) EngineLoop.Broadcast("OnCreatedRoom");
        EngineLoop.Broadcast("OnJoinedRoom");
        return true;
    }

    public static bool LeaveRoom()
    {
        if (room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
            return false;
        }
        ClearRoom();
        EngineLoop.Broadcast("OnLeftRoom");
        return true;
    }

    // Leaving a room takes the objects instantiated in it along.
    static void ClearRoom()
    {
        room = null;
        foreach (GameObject go in instantiated) if (go != null) Object.Destroy(go);
        instantiated.Clear();
        allocatedViewIds.Clear();
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        // The local player is the room's only player, so it stays the master client.
        return room != null && player.Equals(masterClientPlayer);
    }

    public static int AllocateViewID()
    {
        int id = NextViewId(player.ID, allocatedViewIds);
        allocatedViewIds.Add(id);
        return id;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, player.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return Spawn(prefabName, position, rotation, data, 0);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        if (room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        GameObject prefab;
        if (!PrefabCache.TryGetValue(prefabName, out prefab)) prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        // A placeholder prefab has no view of its own: it gets one, as the game's prefabs have.
        if (prefab.GetComponent<PhotonView>() == null) prefab.AddComponent<PhotonView>();

        // The ids and data go on the prefab's views for the copy, so its Awake already sees them.
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        var ids = new List<int>();
        foreach (PhotonView view in prefabViews) ids.Add(NextViewId(ownerId, ids));
        var saved = prefabViews.Select(v => new { v, id = v.viewID, v.ownerId, v.instantiationData }).ToArray();
        for (int i = 0; i < prefabViews.Length; i++) prefabViews[i].Stamp(ids[i], ownerId, data);
        GameObject go = Object.Instantiate(prefab, position, rotation);
        foreach (var s in saved) s.v.Stamp(s.id, s.ownerId, s.instantiationData);

        PhotonView[] goViews = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < goViews.Length; i++) goViews[i].viewID = ids[i];
        instantiated.Add(go);
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(player, time, goViews[0]));
        return go;
    }

    static int NextViewId(int ownerId, ICollection<int> taken)
    {
        for (int i = 1; i < MaxViewIds; i++)
        {
            lastSubId = lastSubId % (MaxViewIds - 1) + 1;
            int id = ownerId * MaxViewIds + lastSubId;
            if (!views.ContainsKey(id) && !allocatedViewIds.Contains(id) && !taken.Contains(id)) return id;
        }
        throw new InvalidOperationException("AllocateViewID() failed: no view id left for actor " + ownerId + ".");
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        if (targetGo.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + targetGo);
            return;
        }
        foreach (PhotonView view in targetGo.GetComponentsInChildren<PhotonView>(true)) Unregister(view);
        instantiated.Remove(targetGo);
        Object.Destroy(targetGo);
    }

    public static void RPC(PhotonView view, string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        if (room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        // The local player is the room's only player and its master client: others are nobody.
        if (target == PhotonTargets.Others) return;
        view.ExecuteRpc(methodName, parameters ?? new object[0], new PhotonMessageInfo(player, time, view));
    }

    internal static PhotonPlayer FindPlayer(int actorId)
    {
        return room == null ? null : room.players.FirstOrDefault(p => p.ID == actorId);
    }

    internal static PhotonView FindView(int viewId)
    {
        PhotonView view;
        return views.TryGetValue(viewId, out view) && view != null ? view : null;
    }

    internal static void Register(PhotonView view)
    {
        if (view.viewID != 0) views[view.viewID] = view;
    }

    internal static void Unregister(PhotonView view)
    {
        PhotonView registered;
        if (views.TryGetValue(view.viewID, out registered) && ReferenceEquals(registered, view)) views.Remove(view.viewID);
    }

    // Merges properties as Photon does: a null value removes its key.
    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (KeyValuePair<object, object> pair in changes.ToArray())
        {
            if (pair.Value == null) target.Remove(pair.Key);
            else target[pair.Key] = pair.Value;
        }
    }
}
