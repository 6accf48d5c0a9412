/*
 * Serializable snapshot of another player's id, name, avatar URL, level, nation, status and room,
 * built from a Photon player, from a Photon FriendInfo merged with Facebook and the friends cache,
 * or from JSON. GetPlayerDataJson and ParsePlayerData share their keys, so a snapshot survives a
 * round trip except for status, room and friendship id. The Photon and friend constructors pass
 * the result to FriendsController.UpdateFriend when that controller exists.
 */
using System;
using UnityEngine;

[Serializable] 
public class PlayerData
{   
    public PlayerStatus PlayerStatus;
    public string FriendShipId;

    /// <summary>
    /// Field defaults remain whenever a source omits a value; for example, the level stays 1 for a
    /// Photon player without a "level" property.
    /// </summary>
    public string PlayerID = "-1";
    public string PlayerName = string.Empty;
	public string AvatarUrl = string.Empty;
    public string RoomName = string.Empty;
	public int PlayerLevel = 1;
	public Enums.NationType PlayerNation = Enums.NationType.Vikings;

    public PlayerData()
    {

    }

    public PlayerData(string playerID, string playerName,string avatarURL, int playerLevel, Enums.NationType playerNation, PlayerStatus playerStatus) 
    {
        PlayerID = playerID;
        PlayerName = playerName;
        AvatarUrl = avatarURL;
        PlayerLevel = playerLevel;
        PlayerNation = playerNation;
        PlayerStatus = playerStatus;
    }

    public PlayerData(PhotonPlayer photonPlayer)
    {
        ExitGames.Client.Photon.Hashtable playerProp = photonPlayer.customProperties;

        PlayerID = photonPlayer.userId;
        PlayerName = photonPlayer.name;

        // Each custom property is optional; present values are unboxed directly as int or read as
        // string, so a level stored as another type throws.
        if (playerProp.ContainsKey("level"))
           PlayerLevel = (int)playerProp["level"];

        if (playerProp.ContainsKey("nation"))
           PlayerNation = (Enums.NationType)((int)playerProp["nation"]);

        if (playerProp.ContainsKey("url"))
           AvatarUrl = playerProp["url"] as string;

        PlayerStatus = PlayerStatus.Online;

        UpdateData();
    }

    public PlayerData(FriendInfo friendInfo)
    {
        // The friend's Photon name is used as the Facebook id for the lookup; without a match,
        // that name serves as both id and display name and there is no avatar.
        FB_UserInfo friend = SA.Pattern.Singleton<SPFacebook>.Instance.GetFriendById(friendInfo.Name);

        PlayerStatus = PlayerStatus.Offline;

        if (friend == null)
        {
            PlayerID = friendInfo.Name;
            PlayerName = friendInfo.Name;
            AvatarUrl = string.Empty;
        }
        else
        {
            PlayerID = friend.Id;
            PlayerName = friend.FirstName;
            AvatarUrl = friend.GetProfileUrl(FB_ProfileImageSize.square);
        }

        // A cached entry overrides name, level and nation but keeps the id and avatar set above.
        PlayerData cachedFriend = FriendsController.Instance.GetFriendById(PlayerID);

        if (cachedFriend != null)
        {
            PlayerName = cachedFriend.PlayerName;
           PlayerLevel = cachedFriend.PlayerLevel;
           PlayerNation = cachedFriend.PlayerNation;
        }

        // Replaces the earlier Offline: in a room gives Playing with the room name, online but not
        // in a room gives Online, and otherwise Offline.
        if (friendInfo.IsOnline)
        {
            if (friendInfo.IsInRoom)
            {
                PlayerStatus = PlayerStatus.Playing;
                RoomName = friendInfo.Room;
            }
            else
            {
                PlayerStatus = PlayerStatus.Online;
            }
        }
        else
        {
            PlayerStatus = PlayerStatus.Offline;
        }

        UpdateData();
    }

    public PlayerData(string jsonString)
    {
        ParsePlayerData(new JSONObject(jsonString));
    }

    public PlayerData(JSONObject jsonPlayerData)
    {
        ParsePlayerData(jsonPlayerData);
    }

    private void UpdateData()
    {
        if (FriendsController.Instance != null)
        {
            FriendsController.Instance.UpdateFriend(this);
        }
    }

    private void ParsePlayerData(JSONObject jsonPlayerData)
    {
        // Keys match GetPlayerDataJson; missing fields fall back to "-1", "Player", level 1, an
        // empty URL and nation 0.
        jsonPlayerData.GetField(out PlayerID, "playerId", "-1");
        jsonPlayerData.GetField(out PlayerName, "name", "Player");
        jsonPlayerData.GetField(out PlayerLevel, "level", 1);
        jsonPlayerData.GetField(out AvatarUrl, "url", string.Empty);

        int nationType;
        jsonPlayerData.GetField(out nationType, "nation", 0);
        PlayerNation = (Enums.NationType)nationType;
        
        // Status isn't serialized, so parsed players always start Offline.
        PlayerStatus = PlayerStatus.Offline;
    }

    public JSONObject GetPlayerDataJson()
    {
        JSONObject jsonPlayerData = new JSONObject(JSONObject.Type.OBJECT);

        jsonPlayerData.AddField("playerId", PlayerID);
        jsonPlayerData.AddField("name", PlayerName);
        jsonPlayerData.AddField("level", PlayerLevel);
        jsonPlayerData.AddField("url", AvatarUrl);
        jsonPlayerData.AddField("nation", ((int)PlayerNation));
        return jsonPlayerData;
    }

    /// <summary>
    /// Converts PlayerdataJSON response in PlayerData
    /// </summary>
    /// <returns>The user data.</returns>
    /// <param name="jsonUser">Json user.</param>
    public static PlayerData ParseUserData(JSONObject jsonUser)
    {
        string name = string.Empty;
        string photonID = string.Empty;

        jsonUser.GetField(out name, "name", string.Empty);
        jsonUser.GetField(out photonID, "photon_id", string.Empty);

        // Requires both name and photon_id to be non-empty, and returns null otherwise; it reads
        // different keys than ParsePlayerData and fills in level 1, Vikings and Offline.
        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(photonID))
        {
            return new PlayerData(photonID, name, string.Empty, 1, Enums.NationType.Vikings, PlayerStatus.Offline);
        }

        return null;
    }   
}
