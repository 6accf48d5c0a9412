/*
 * Fills one row of a friends list from a PlayerData record and turns its buttons into network
 * calls. InitPlayerItem sets the name, localized status, level and status colour, and chooses
 * which of the invite, join and remove buttons are visible. The avatar loads by coroutine, either
 * during init if the row is active or later in OnEnable. Invite and join both go through
 * NetworkController.JoinLobbyAndStartBattle, passing either the friend in an invite list or the
 * room named in the friend's data.
 */
using System.Collections.Generic;
using JalraRia;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class FriendsListItem : MonoBehaviour
    {
        [SerializeField]
        private Text friendName;
        [SerializeField]
        private Image avatar;
        [SerializeField]
        private Text friendsStatus;
        [SerializeField]
        private Text friendsLevel;
        [SerializeField]
        private Button buttonInvite;
        [SerializeField]
        private Button buttonJoin;
        [SerializeField]
        private Button buttonRemove;

        private FriendInfo friendInfo;

        public PlayerData PlayerData;

        private RoomInfo roomInfo;

        /// <summary>
        /// Guards against starting the avatar coroutine twice; it is set only when InitPlayerItem
        /// starts the load.
        /// </summary>
        private bool avatarLoaded = false;

        public void InitPlayerItem(PlayerData player, bool invited, bool canJoin, bool isPlayer = false)
        {
            this.PlayerData = player;

            friendName.text = PlayerData.PlayerName;
            friendsStatus.text = ScriptLocalization.Get("Caption." + player.PlayerStatus);

            // A level of 0 or less counts as unknown and shows no label.
            if (PlayerData.PlayerLevel > 0)
            {
                // if player is local player, show player level
                if (isPlayer && Player.Instance != null)
                {
                    // For the local player the level comes from Level.PlayerLevel rather than the
                    // record; the D format gives plain digits, so 12 becomes Lv 12.
                    friendsLevel.text = "Lv " + Level.PlayerLevel.ToString("D");
                }
                else
                {
                    // else show level of friend
                    friendsLevel.text = "Lv " + PlayerData.PlayerLevel.ToString("D");
                }
            }
            else
            {
                friendsLevel.text = string.Empty;
            }

            // Coroutines cannot start on an inactive object, so an inactive row defers the load to
            // OnEnable.
            if (gameObject.activeInHierarchy && !avatarLoaded)
            {
                StartCoroutine(Helpers.LoadImage(avatar, PlayerData.AvatarUrl));
                avatarLoaded = true;
            }

            // Remove shows only for invited entries; those skip the status switch, so invite and
            // join keep whatever state they had before.
            buttonRemove.gameObject.SetActive(invited);

            if (!invited)
            {
                // Statuses other than these three leave both buttons and the colour unchanged.
                switch (player.PlayerStatus)
                {
                    case PlayerStatus.Offline:
                        buttonInvite.gameObject.SetActive(true);
                        buttonJoin.gameObject.SetActive(false);
                        friendsStatus.color = new Color32(128, 128, 128, 255);
                        break;
                    case PlayerStatus.Online:
                        buttonInvite.gameObject.SetActive(true);
                        buttonJoin.gameObject.SetActive(false);
                        friendsStatus.color = new Color32(104, 199, 030, 255);
                        break;
                    case PlayerStatus.Playing:
                        buttonInvite.gameObject.SetActive(false);
                        // Join appears only for a friend who is playing, and only when the caller
                        // allows joining.
                        buttonJoin.gameObject.SetActive(canJoin);
                        friendsStatus.color = new Color32(104, 199, 030, 255);
                        break;
                }
            }
        }

        void Awake()
        {
            // Listeners are added once here; the remove button gets none in this class.
            buttonInvite.onClick.AddListener(OnInvitePlayer);
            buttonJoin.onClick.AddListener(OnPlayerJoin);
        }

        void OnEnable()
        {
            if (!avatarLoaded && PlayerData != null)
            {
                StartCoroutine(Helpers.LoadImage(avatar, PlayerData.AvatarUrl));
            }
        }

        private void OnInvitePlayer()
        {
            if (PlayerData != null)
            {
                List<PlayerData> invitedPlayers = new List<PlayerData>();
                invitedPlayers.Add(PlayerData);
                NetworkController.Instance.JoinLobbyAndStartBattle(null, invitedPlayers);
            }
        }

        private void OnPlayerJoin()
        {
            if (PlayerData != null)
            {
                if (PlayerData.PlayerStatus == PlayerStatus.Playing)
                {
                    // A playing friend is joined through the room named in their data; otherwise
                    // the call invites them, the same as OnInvitePlayer.
                    NetworkController.Instance.JoinLobbyAndStartBattle(NetworkController.Instance.GetRoomInfoByName(PlayerData.RoomName), null);
                }
                else
                {
                    List<PlayerData> invitedPlayers = new List<PlayerData>();
                    invitedPlayers.Add(PlayerData);
                    NetworkController.Instance.JoinLobbyAndStartBattle(null, invitedPlayers);
                }
            }
        }
    }
}
