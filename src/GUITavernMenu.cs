/*
 * Runs the tavern screen, which offers a Facebook connect button that needs internet and a friends
 * list rebuilt whenever NetworkController reports a friend list update. On enable it subscribes to
 * network events and shows the spinner while a Facebook login is in progress. When the player is
 * already logged in and connected to Photon, it requests the friend list and swaps the connect
 * button for the invite button. A later lobby connection triggers the same swap.
 */
using UnityEngine;
using UnityEngine.UI;
using SA.Pattern;
using JalraRia.UI;

public class GuiTavernMenu : MonoBehaviour
{

    [SerializeField] private GameObject FriendsListContent;
    [SerializeField] private GameObject FriendsListItem;

    [SerializeField] private GameObject ButtonFacebookConnect;
    [SerializeField] private GameObject ButtonFriendsInvite;

    public void ActionFacebookConnect()
    {
		// Without reachability, the login is not attempted and the no-connection feedback screen
		// opens instead.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			FacebookController.Instance.Login();
		}
		else
		{
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NoInternetConnection);
		}
    }
        
    public void ActionFriendsInvite()
    {
    }

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    void OnEnable()
    {
        NetworkController.OnFriendListUpdate += HandleOnFriendListUpdate;
        NetworkController.OnConnectToLobby += HandleOnConnectToLobby;

        if (FacebookController.Instance.IsTryingToConnectToFacebook())
        {
            MainUIController.Instance.ShowWaitingSpinner();
        }

        // Both conditions are required before loading friends, because each friend's online status
        // is read from PhotonNetwork.Friends.
        if (FacebookController.Instance.IsLoggedInFacebook() && PhotonNetwork.connected)
        {
            MainUIController.Instance.ShowWaitingSpinner();
            FacebookController.Instance.LoadFriendList();
            SwitchFacebookConnectToInviteButton();
        }
    }
    void OnDisable()
    {
        NetworkController.OnFriendListUpdate -= HandleOnFriendListUpdate;
        NetworkController.OnConnectToLobby -= HandleOnConnectToLobby;
    }

    void HandleOnFriendListUpdate()
    {
        // Clearing first keeps repeated updates from stacking duplicate rows.
        ClearFriendsList();
        InitFriendList();
    }

    void HandleOnConnectToLobby()
    {
        if (FacebookController.Instance.IsLoggedInFacebook())
        {
            SwitchFacebookConnectToInviteButton();
        }
    }

    void InitFriendList()
    {
        if (PhotonNetwork.Friends != null)
        {
            int i = 0;
            // Entries are paired by position: the i-th Facebook friend takes the online flag of
            // the i-th entry in PhotonNetwork.Friends.
            foreach (var friend in SPFacebook.instance.friendsList)
            {
                string status;
                if (PhotonNetwork.Friends[i].IsOnline)
                    status = "online";
                else
                    status = "offline";

                AddFriendsListItem(friend.Name, friend.GetProfileUrl(FB_ProfileImageSize.square),status);
                i++;
            }
        }
    }

    void AddFriendsListItem(string friendsName, string avatarURL, string friendsStatus)
    {
        FriendsListItemData data = new FriendsListItemData(friendsName, avatarURL, friendsStatus);

        GameObject go = Instantiate(FriendsListItem, Vector3.zero, this.gameObject.transform.rotation) as GameObject;
        // SetParent keeps the world transform here, so local scale is reset to one afterwards to
        // undo any scaling the parent applied.
        go.transform.SetParent(FriendsListContent.transform);
        go.transform.localScale = Vector3.one;

        FriendsListItem item = go.GetComponent<FriendsListItem>();
        // The row shows the friend's name, avatar and status; the social list holds no level.
        item.InitPlayerItem(new PlayerData { PlayerName = data.FriendName, AvatarUrl = data.AvatarURL, PlayerLevel = 0,
            PlayerStatus = data.FriendsStatus == "online" ? PlayerStatus.Online : PlayerStatus.Offline }, false, false);
    }

    void ClearFriendsList()
    {
        foreach (Transform transform in FriendsListContent.transform)
        {
            Destroy(transform.gameObject);
        }
    }

    void SwitchFacebookConnectToInviteButton()
    {
        ButtonFacebookConnect.SetActive(false);
        ButtonFriendsInvite.SetActive(true);
    }
}
