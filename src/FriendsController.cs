using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The player's friends as last seen (id, name, level, nation, avatar), kept in ObscuredPrefs so a
/// friend shows with its own name and level even while offline. Friends come from the social
/// network and from influencer links (AdjustIoController); a player seen in a room updates the
/// entry of a known friend.
/// </summary>
public class FriendsController : MonoBehaviour
{
    public static FriendsController Instance;

    private const string SaveKey = "Friends";

    /// <summary>
    /// An unforced search runs at most this often.
    /// </summary>
    [SerializeField]
    private float searchIntervalInSeconds = 30f;

    private readonly List<PlayerData> friends = new List<PlayerData>();

    private float lastSearchTime = float.MinValue;

    void Awake()
    {
        Instance = this;
    }

    public PlayerData GetFriendById(string playerId)
    {
        if (string.IsNullOrEmpty(playerId))
        {
            return null;
        }
        return friends.Find(friend => friend.PlayerID == playerId);
    }

    /// <summary>
    /// Adds a friend, or replaces the entry of the same id.
    /// </summary>
    public void AddFriend(PlayerData playerData)
    {
        if (playerData == null || string.IsNullOrEmpty(playerData.PlayerID) || playerData.PlayerID == "-1")
        {
            return;
        }

        int index = friends.FindIndex(friend => friend.PlayerID == playerData.PlayerID);
        if (index >= 0)
        {
            friends[index] = playerData;
        }
        else
        {
            friends.Add(playerData);
        }
    }

    /// <summary>
    /// Takes over what is known of a friend now (name, level, nation, avatar); players who are not
    /// friends are not added.
    /// </summary>
    public void UpdateFriend(PlayerData playerData)
    {
        if (playerData == null)
        {
            return;
        }

        PlayerData friend = GetFriendById(playerData.PlayerID);
        if (friend == null || friend == playerData)
        {
            return;
        }

        if (!string.IsNullOrEmpty(playerData.PlayerName))
        {
            friend.PlayerName = playerData.PlayerName;
        }
        if (!string.IsNullOrEmpty(playerData.AvatarUrl))
        {
            friend.AvatarUrl = playerData.AvatarUrl;
        }
        friend.PlayerLevel = playerData.PlayerLevel;
        friend.PlayerNation = playerData.PlayerNation;
        friend.PlayerStatus = playerData.PlayerStatus;
        friend.RoomName = playerData.RoomName;
    }

    /// <summary>
    /// Asks the multiplayer network for the known friends' state; its answer (OnUpdatedFriendList)
    /// sorts them into online, playing and offline. Unless forced, not sooner than the search
    /// interval after the last search.
    /// </summary>
    public void SearchFriends(bool force)
    {
        if (!force && Time.realtimeSinceStartup - lastSearchTime < searchIntervalInSeconds)
        {
            return;
        }

        lastSearchTime = Time.realtimeSinceStartup;
        PhotonNetwork.FindFriends(friends.ConvertAll(friend => friend.PlayerID).ToArray());
    }

    public void LoadValues()
    {
        friends.Clear();
        string saved = ObscuredPrefs.GetString(SaveKey, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            return;
        }

        JSONObject jsonFriends = new JSONObject(saved);
        if (!jsonFriends.IsArray)
        {
            return;
        }
        foreach (JSONObject jsonFriend in jsonFriends.list)
        {
            AddFriend(new PlayerData(jsonFriend));
        }
    }

    public void SaveValues()
    {
        JSONObject jsonFriends = new JSONObject(JSONObject.Type.ARRAY);
        foreach (PlayerData friend in friends)
        {
            jsonFriends.Add(friend.GetPlayerDataJson());
        }
        ObscuredPrefs.SetString(SaveKey, jsonFriends.ToString());
    }
}
