using JalraRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// Job 7: rooms, lobby, friends and invitations on the multiplayer stand-in (PUN's offline mode).
    public class LobbyTests : MenuTest
    {
        /// <summary>
        /// An online friend at level 3; the invite test expects a room sized for low-level players
        /// when inviting her.
        /// </summary>
        static readonly PlayerData Astrid = new PlayerData("42", "Astrid", string.Empty, 3, Enums.NationType.Vikings, PlayerStatus.Online);

        /// A friends list row as the lobby makes them from its prefab.
        static FriendsListItem FriendRow(Transform parent, PlayerData friend = null)
        {
            var row = Screen<FriendsListItem>(null, parent);
            row.gameObject.SetActive(true);
            // Without a friend the row stays blank. The lobby test uses it that way, as the prefab
            // it copies for each listed player.
            if (friend != null) row.InitPlayerItem(friend, false, true);
            return row;
        }

        [Fact]
        public void InvitingAFriendFromTheFriendsListOpensARoomForALowLevelPlayer()
        {
            BootReturningPlayer();
            FriendsListItem row = FriendRow(MainUIController.Instance.transform, Astrid);

            Get<Button>(row, "buttonInvite").onClick.Invoke();
            // In offline mode the room is created over engine frames, not during the click, so
            // time must pass before checking.
            EngineLoop.Run(4f);

            Assert.True(PhotonNetwork.inRoom);
            Assert.True(NetworkController.Instance.IsCreatedNewRoom);
            Assert.Equal(Balancing.Instance.MaxLowLevelPlayersPerRoomCount, PhotonNetwork.room.maxPlayers);
            Assert.Equal(Player.Instance.PlayerName, PhotonNetwork.room.customProperties["Host"]);
            AssertNoExceptions();
        }

        [Fact]
        public void TheLobbyListsTheRoomsPlayersAndTheInvitedFriendsOnceItsRoomIsJoined()
        {
            BootReturningPlayer();
            var lobby = Screen<GuiLobbyMenu>(Get<GameObject>(MainUIController.Instance, "PanelLobbyScreen"));
            Set(lobby, "FriendPref", FriendRow(lobby.transform).gameObject);
            Set(lobby, "CaptionPref", Screen<Caption>(null, lobby.transform).gameObject);
            // The join button gets a Label child with a Text so the lobby can find a caption under
            // it.
            var join = Get<GameObject>(lobby, "ButtonJoinMatch").AddComponent<Button>();
            new GameObject("Label", typeof(Text)).transform.SetParent(join.transform, false);
            GameObject rows = Get<GameObject>(lobby, "LobbyContent");
            lobby.gameObject.SetActive(true);
            // Join stays disabled until a room is joined.
            Assert.False(join.interactable);

            lobby.ActionJoinRoom();
            // The join must finish before an invitation can be added to the room.
            EngineLoop.Run(1f);
            lobby.ActionInvitePlayer(Astrid);
            EngineLoop.Frame();

            Assert.True(join.interactable);
            // The invited friend is not counted, so only the player fills one of the room's 6
            // places. The trailing space is part of the text.
            Assert.Equal("Players: 1 / 6 ", Get<Text>(lobby, "TextPlayersInRoom").text);
            FriendsListItem[] listed = rows.GetComponentsInChildren<FriendsListItem>();
            // The player's own row comes first, then the invited friends in invitation order.
            Assert.Equal(new[] { Player.Instance.PlayerName, "Astrid" }, System.Array.ConvertAll(listed, aRow => aRow.PlayerData.PlayerName));

            lobby.ActionRemoveInvite(Astrid);
            EngineLoop.Frame();
            Assert.Single(rows.GetComponentsInChildren<FriendsListItem>());
            AssertNoExceptions();
        }

        [Fact]
        public void TheInvitationPopupDeclinesAndClosesWhenNoInvitationIsPending()
        {
            BootReturningPlayer();
            var popup = Screen<GuiInvitation>();

            // With no invitation pending, enabling the popup declines and hides it within the same
            // call, before any frame runs.
            popup.gameObject.SetActive(true);

            Assert.False(popup.gameObject.activeSelf);
            Assert.Null(NetworkController.Instance.GetCurrentRoomInvitation());
        }
    }
}
