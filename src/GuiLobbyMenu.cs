/*
 * Drives the lobby panel shown before a match. It joins or creates a Photon room, lists the room's
 * players and the local invite list in one content area, and lists friends grouped as playing,
 * online and offline in another. Network, legion-selection and room-creation events are subscribed
 * in OnEnable and released in OnDisable, and most of their handlers end in the same SetRoomInfos
 * then SetFriends pair, which clear and rebuild both lists from PhotonNetwork.playerList, the
 * NetworkController friend lists and invitedPlayers. The join button stays disabled with a search
 * label after each join request until SetRoomInfos sees a room. Selecting more legions than the
 * player owns swaps the join button for the legion shop button.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JalraRia.UI;

public class GuiLobbyMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject FriendPref;

    [SerializeField]
    private GameObject CaptionPref;

    [SerializeField]
    private GameObject FriendContent;

    [SerializeField]
    private GameObject LobbyContent;

    [SerializeField]
    private GameObject[] goOfflineMode;

    [SerializeField]
    private UILobbySpawnItem[] LobbySpawnItems;

    [SerializeField]
    private int RequiredNationLevelForLegionButtonTwo = 5;

    [SerializeField]
    private int RequiredNationLevelForLegionButtonThree = 8;

    [SerializeField]
    private Text TextPlayersInRoom;

    [SerializeField]
    private GameObject ButtonJoinMatch;

    [SerializeField]
    private GameObject ButtonLegionShop;

    /// <summary>
    /// Player queued by the room-creation event; HandleTemporaryAddedPlayer moves it into
    /// invitedPlayers for a new room or drops it otherwise.
    /// </summary>
    private PlayerData temporayAddedPlayer;

    /// <summary>
    /// Room passed to JoinOrCreateRoom by the join and invite actions; InitLobbyForRoom looks up
    /// its own RoomInfo by name instead of using this field.
    /// </summary>
    private RoomInfo currentRoomInfo;

    /// <summary>
    /// Legion count picked through the spawn items; reset to 1 on each enable and compared with the
    /// owned legions to choose between the join and shop buttons.
    /// </summary>
    private int selectedLegions = 1;

    private string selectedRoomName;

    /// <summary>
    /// Players invited in this lobby; cleared on enable and whenever a new room is chosen, and read
    /// by the rebuild methods to hide invited friends and to list them under the invited caption.
    /// </summary>
    private List<PlayerData> invitedPlayers = new List<PlayerData>();

    private bool hasFeedbackSeen;



    public void ActionJoinRoom()
    {
        MissionController.Instance.CheckCurrentMission();

        // Disabling first keeps the button inactive until SetRoomInfos finds PhotonNetwork.room
        // set after the request.
        DisableJoinButton();

        NetworkController.Instance.JoinOrCreateRoom(currentRoomInfo, this.invitedPlayers, false);
    }

    public void ActionClose()
    {
        // GUIController may not exist yet while the room is being set up; closing then only logs,
        // though the analytics event below is still sent.
        if (GUIController.Instance != null) {
            GUIController.Instance.ActionLeaveBattle();
        } else {
            DebugController.Log("Room isn't ready yet, Lobby can't be closed");
        }

        AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "Close", true);
    }

    public void ActionConnectFacebook()
    {
        FacebookController.Instance.Login();
    }

    public void ActionOpenLegionShop()
    {
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Legions, null, null);

        AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "LegionShop", true);
    }

    public void ActionJoinGame()
    {
        // Without a room the button does nothing, and no analytics event is logged.
        if (!PhotonNetwork.inRoom) {
            return;
        }
        // The chosen legion count is stored on LegionController before RemovePreSelectedLegions
        // runs on it, in that order.
        LegionController.Instance.SetPreSelectedLegions(this.selectedLegions);
        LegionController.Instance.RemovePreSelectedLegions();
        // The logo animation and its timer are each skipped when their singleton is absent.
        if (LogoAnimationCanvas.Instance != null) {
            LogoAnimationCanvas.Instance.StartShowGameStart();
        }
        if (GUIController.Instance != null) {
            GUIController.Instance.StartLogoAnimationTimer(true);
        }

        AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "JoinGame", true);
    }

    public void ActionInvitePlayer(PlayerData playerData)
    {
        // When not yet in a room, a join or create request is sent first with the invite list as
        // it stands, before this player is added below.
        if (!PhotonNetwork.inRoom) {
            DisableJoinButton();

            NetworkController.Instance.JoinOrCreateRoom(currentRoomInfo, this.invitedPlayers, false);
        }

        // Guarded by Contains so a repeated invite does not list the player twice.
        if (!this.invitedPlayers.Contains(playerData)) {
            this.invitedPlayers.Add(playerData);
        }


        // Rebuilding both lists hides the invited player from the online and offline friend
        // sections and, once a room exists, lists it under the invited caption.
        SetRoomInfos();
        SetFriends();

        AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "InvitePlayer", true);
    }

    public void ActionRemoveInvite(PlayerData playerData)
    {
        // Guarded by Contains, so removing a player who was never invited only rebuilds the lists.
        if (this.invitedPlayers.Contains(playerData)) {
            this.invitedPlayers.Remove(playerData);
        }

        SetRoomInfos();
        SetFriends();

        AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "RemoveInvite", true);
    }



    /// <summary>
    /// Switches the lobby to the named room, clearing invitations first so the new room starts with
    /// none.
    /// </summary>
    public void InitLobbyForRoom(string roomName)
    {
        this.selectedRoomName = roomName;

        this.invitedPlayers.Clear();

        // Inside a room the old one is left and this branch does not rebuild the lists itself;
        // outside one the room is looked up by name, joined or created, and the lists are rebuilt
        // at once.
        if (PhotonNetwork.inRoom) {
            DisableJoinButton();

            NetworkController.Instance.LeaveAndJoinNewRoom(roomName);
        } else {
            RoomInfo roomInfoByName = NetworkController.Instance.GetRoomInfoByName(this.selectedRoomName);
            NetworkController.Instance.JoinOrCreateRoom(roomInfoByName, this.invitedPlayers, false);

            SetRoomInfos();
            SetFriends();
        }
    }

    private void HandleTemporaryAddedPlayer(bool newRoom)
    {
        // A false flag means no new room was created, so any queued player is discarded without
        // touching the lists.
        if (!newRoom) {
            this.temporayAddedPlayer = null;
            return;
        }

        if (this.temporayAddedPlayer == null) {
            return;
        }


        if (!this.invitedPlayers.Contains(temporayAddedPlayer)) {
            this.invitedPlayers.Add(temporayAddedPlayer);
        }

        SetRoomInfos();
        SetFriends();
    }

    /// <summary>
    /// Each handler subscribed here has a matching unsubscribe in OnDisable; adding one without the
    /// other would leave a static event calling into a disabled menu.
    /// </summary>
    private void OnEnable()
    {
        LegionController.Instance.DoPendingRemovePreSelectedLegions();

        UILobbySpawnItem.OnLegionSelected += HandleOnLegionSelected;
        NetworkController.OnPlayerIsOffline += SetOfflineMode;
        NetworkController.OnRoomListUpdate += HandleOnRoomListUpdate;
        NetworkController.OnFriendListUpdate += HandleOnFriendListUpdate;
        NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
        UICreateOwnRoom.OnCreateOnRoomClicked += HandleTemporaryAddedPlayer;
        DisableJoinButton();
        // The spinner shown here is hidden by SetRoomInfos only once PhotonNetwork.room is set.
        MainUIController.Instance.ShowWaitingSpinner();

        this.selectedLegions = 1;

        this.invitedPlayers.Clear();

        UpdateView();

        SetOfflineMode(NetworkController.Instance.UseOfflineMode);

        // Outside the tutorial the Facebook prompt opens when total battles is a multiple of three
        // and the player is not logged in; for example 0, 3 or 6 battles open it, 4 does not. The
        // sum is taken in long and cast back to int.
        if (!TutorialController.Instance.IsInTutorial) {
            int battleCount = (int)((long)PlayerStats.Instance.BattleDefeats + (long)PlayerStats.Instance.BattleVictories);
            if (battleCount % 3 == 0 && !FacebookController.Instance.IsLoggedInFacebook()) {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.FacebookConnect, null);
            }
        }
    }

    private void OnDisable()
    {
        UILobbySpawnItem.OnLegionSelected -= HandleOnLegionSelected;
        NetworkController.OnPlayerIsOffline -= SetOfflineMode;
        NetworkController.OnRoomListUpdate -= HandleOnRoomListUpdate;
        NetworkController.OnFriendListUpdate -= HandleOnFriendListUpdate;
        UICreateOwnRoom.OnCreateOnRoomClicked -= HandleTemporaryAddedPlayer;
        NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
    }

    /// <summary>
    /// Puts the lobby in its waiting state: zero players over a fixed 8, join button not
    /// interactable and its label switched to the search text. SetRoomInfos undoes this once a room
    /// exists.
    /// </summary>
    private void DisableJoinButton()
    {
        this.TextPlayersInRoom.text = ScriptLocalization.Get("Lobby.Room").Replace("[player]", "0 / " + 8);

        this.ButtonJoinMatch.GetComponent<Button>().interactable = false;
        this.ButtonJoinMatch.GetComponentInChildren<Text>().text = ScriptLocalization.Get("Lobby.Search");
    }

    /// <summary>
    /// The players argument is not read; the lists are rebuilt from PhotonNetwork.playerList
    /// instead.
    /// </summary>
    private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
    {
        SetRoomInfos();
        SetFriends();
    }

    private void SetOfflineMode(bool isOffline)
    {
        // Every object in goOfflineMode follows the same flag, shown when offline and hidden when
        // online.
        for (int i = 0; i < this.goOfflineMode.Length; i++) {
            this.goOfflineMode[i].SetActive(isOffline);
        }
    }

    private void UpdateView()
    {
        SetRoomInfos();
        SetFriends();
        UpdateLegionButtons();
    }

    private void HandleOnFriendListUpdate()
    {
        SetRoomInfos();
        SetFriends();
    }

    private void HandleOnRoomListUpdate()
    {
        SetRoomInfos();
        SetFriends();
    }

    private void UpdateLegionButtons()
    {
        // Spawn items get 1-based numbers, so item 0 is initialised as 1, and only the first item
        // gets true as the second argument.
        for (int i = 0; i < this.LobbySpawnItems.Length; i++) {
            this.LobbySpawnItems[i].InitSpawnItem(i + 1, i == 0);
        }
    }

    /// <summary>
    /// Rebuilds the friend list in three sections: playing, then online, then offline. Anyone whose
    /// Photon 'id' property matches a PlayerID in the current room is left out of all three;
    /// invited friends are also left out of the online and offline sections, and online friends
    /// already in the playing list are skipped so nobody appears twice.
    /// </summary>
    private void SetFriends()
    {
        Helpers.ClearSlot(this.FriendContent);

        List<PlayerData> friends = new List<PlayerData>();
        friends.AddRange(NetworkController.Instance.GetPlayingFriends(false));

        if (friends.Count > 0) {
            // Each caption is created only when the first row of its section passes the filters,
            // so a section with no visible friends has no caption.
            bool createCaption = false;
            foreach (PlayerData playerData in friends)
            {
                bool isInRoom = false;
                foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
                {
                    // A Photon player without an 'id' custom property is compared as "-1".
                    string playerId = "-1";
                    if (photonPlayer.customProperties.ContainsKey("id")) {
                        playerId = (photonPlayer.customProperties["id"] as string);
                    }

                    if (playerId == playerData.PlayerID) {
                        isInRoom = true;
                        break;
                    }
                }

                if (isInRoom) {
                    continue;
                }

                if (!createCaption) {
                    CreateCaption("Caption.Playing", this.FriendContent.transform);
                    createCaption = true;
                }

                CreateFriend(playerData);
            }
        }

        friends.Clear();
        friends.AddRange(NetworkController.Instance.GetOnlineFriends(false));

        if (friends.Count > 0) {
            bool createCaption2 = false;
            foreach (PlayerData playerData in friends)
            {
                if (IsInvitated(playerData.PlayerID)) {
                    continue;
                }

                bool isPlaying = false;
                // GetPlayingFriends is queried again for every online friend, so the work grows
                // with online times playing friends.
                foreach (PlayerData playingFriend in NetworkController.Instance.GetPlayingFriends(false))
                {
                    if (playingFriend.PlayerID == playerData.PlayerID) {
                        isPlaying = true;
                        break;
                    }
                }

                if (isPlaying) {
                    continue;
                }

                bool isInRoom = false;
                foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
                {
                    string playerId = "-1";
                    if (photonPlayer.customProperties.ContainsKey("id")) {
                        playerId = (photonPlayer.customProperties["id"] as string);
                    }

                    if (playerId == playerData.PlayerID) {
                        isInRoom = true;
                        break;
                    }
                }

                if (isInRoom) {
                    continue;
                }

                if (!createCaption2) {
                    CreateCaption("Caption.Online", this.FriendContent.transform);
                    createCaption2 = true;
                }

                CreateFriend(playerData);
            }
        }

        friends.Clear();
        friends.AddRange(NetworkController.Instance.GetOfflineFriends(false));

        if (friends.Count > 0) {
            bool createCaption3 = false;
            foreach (PlayerData playerData in friends)
            {
                if (IsInvitated(playerData.PlayerID)) {
                    continue;
                }

                bool isInRoom = false;
                foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
                {
                    string playerId = "-1";
                    if (photonPlayer.customProperties.ContainsKey("id")) {
                        playerId = (photonPlayer.customProperties["id"] as string);
                    }

                    if (playerId == playerData.PlayerID) {
                        isInRoom = true;
                        break;
                    }
                }

                if (isInRoom) {
                    continue;
                }

                if (!createCaption3) {
                    CreateCaption("Caption.Offline", this.FriendContent.transform);
                    createCaption3 = true;
                }

                CreateFriend(playerData);
            }
        }
    }

    /// <summary>
    /// Matches by PlayerID string with a linear scan, so it returns false on an empty invite list.
    /// </summary>
    private bool IsInvitated(string friendId)
    {
        for (int i = 0; i < this.invitedPlayers.Count; i++) {
            if (this.invitedPlayers[i].PlayerID == friendId) {
                return true;
            }
        }
        return false;
    }

    private void CreateFriend(PlayerData playerData)
    {
        // The row is created at the origin with this menu's rotation and parented to the friend
        // content, then scale and local position are reset so the layout places it.
        GameObject friendItemObject = GameObject.Instantiate(this.FriendPref, Vector3.zero, base.gameObject.transform.rotation) as GameObject;
        friendItemObject.transform.SetParent(this.FriendContent.transform);
        friendItemObject.transform.localScale = Vector3.one;
        friendItemObject.transform.localPosition = Vector3.zero;

        FriendsListItem friendsListItem = friendItemObject.GetComponent<FriendsListItem>();
        // Friend rows pass false, true, false to InitPlayerItem; room rows built by
        // CreateInvitedPlayer pass the invited flag, false and the isPlayer flag.
        friendsListItem.InitPlayerItem(playerData, false, true, false);
    }

    /// <summary>
    /// Rebuilds the room list: first the count of PhotonNetwork.playerList over a fixed 8, then, if
    /// a room exists, the room's playerCount over GetMaxPlayerInRoom, an enabled join button and
    /// one row per room member.
    /// </summary>
    private void SetRoomInfos()
    {
        Helpers.ClearSlot(this.LobbyContent);

        this.TextPlayersInRoom.text = ScriptLocalization.Get("Lobby.Room").Replace
        (
            "[player]",
            PhotonNetwork.playerList.Length + " / " + 8 + " "
        );

        if (PhotonNetwork.room != null) {
            MainUIController.Instance.HideWaitingSpinner();

            this.ButtonJoinMatch.GetComponent<Button>().interactable = true;
            this.ButtonJoinMatch.GetComponentInChildren<Text>().text = ScriptLocalization.Get("Button.Join");

            string playersInGameText = ScriptLocalization.Get("Lobby.Room");

            string playersInRoomText = playersInGameText.Replace(
                "[player]",
                string.Concat(new object[]
                    {
                        PhotonNetwork.room.playerCount,
                        " / ",
                        NetworkController.Instance.GetMaxPlayerInRoom(),
                        " "
                    }
                )
            );
            this.TextPlayersInRoom.text = playersInRoomText;

            foreach (PhotonPlayer playerData in PhotonNetwork.playerList)
            {
                // Each Photon player is wrapped in a new PlayerData marked Playing; the last
                // argument is true only for the row whose ID equals the local player's.
                PlayerData freeFriend = new PlayerData(playerData);
                freeFriend.PlayerStatus = PlayerStatus.Playing;
                CreateInvitedPlayer(freeFriend, false, playerData.ID == PhotonNetwork.player.ID);
            }

            // When invitations exist, SetInvitedPlayers clears the rows just built and shows the
            // local player plus the invited list instead, and the friend list is rebuilt as well.
            if (this.invitedPlayers.Count > 0) {
                SetInvitedPlayers();
                SetFriends();
            }
        }
    }

    /// <summary>
    /// Clears the room list and shows the local player first, then an invited caption and one row
    /// per invited player; the caption is skipped on an empty list.
    /// </summary>
    private void SetInvitedPlayers()
    {
        Helpers.ClearSlot(this.LobbyContent);
        CreateLocalPlayer();
        if (this.invitedPlayers.Count > 0) {
            CreateCaption("Caption.Invited", this.LobbyContent.transform);

            foreach (PlayerData invitedPlayer in this.invitedPlayers)
            {
                CreateInvitedPlayer(invitedPlayer, true, false);
            }
        }
    }

    private void CreateCaption(string locaKey, Transform parent)
    {
        // Instantiated and placed the same way as the item rows, then given the localisation key
        // through its Caption component.
        GameObject captionObject = GameObject.Instantiate(this.CaptionPref, Vector3.zero, base.gameObject.transform.rotation) as GameObject;
        captionObject.transform.SetParent(parent);
        captionObject.transform.localScale = Vector3.one;
        captionObject.transform.localPosition = Vector3.zero;

        Caption caption = captionObject.GetComponent<Caption>();
        caption.InitCaption(locaKey);
    }

    private void CreateLocalPlayer()
    {
        // The local player's row is built from PhotonNetwork.player and marked Playing, with both
        // flags false.
        PlayerData freeFriend = new PlayerData(PhotonNetwork.player);
        freeFriend.PlayerStatus = PlayerStatus.Playing;

        CreateInvitedPlayer(freeFriend, false, false);
    }

    private void CreateInvitedPlayer(PlayerData playerData, bool invited = true, bool isPlayer = false)
    {
        GameObject friendItemObject = GameObject.Instantiate(this.FriendPref, Vector3.zero, base.gameObject.transform.rotation) as GameObject;
        friendItemObject.transform.SetParent(this.LobbyContent.transform);
        friendItemObject.transform.localScale = Vector3.one;
        friendItemObject.transform.localPosition = Vector3.zero;

        FriendsListItem friendsListItem = friendItemObject.GetComponent<FriendsListItem>();
        friendsListItem.InitPlayerItem(playerData, invited, false, isPlayer);
    }

    private void HandleOnLegionSelected(int legions)
    {
        this.selectedLegions = legions;

        SetMatchOrLegionButton();
    }

    private void SetMatchOrLegionButton()
    {
        // Owned legions are read from LegionController and cast to int; selecting more than owned
        // shows the shop button instead of join. For example 3 selected with 2 owned shows the
        // shop, 2 with 2 shows join.
        if (selectedLegions > (int)LegionController.Instance.Legions) {
            ButtonJoinMatch.SetActive(false);
            ButtonLegionShop.SetActive(true);
        } else {
            ButtonJoinMatch.SetActive(true);
            ButtonLegionShop.SetActive(false);
        }
    }
}
