using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The project's wrapper of the Facebook login over SPFacebook: login and logout, the player's
/// Facebook id, the friend list and whether the one-time login reward was received.
/// </summary>
public class FacebookController : MonoBehaviour
{
    public static FacebookController Instance;

    public delegate void OnFriendsLoadedHandler();
    public static event OnFriendsLoadedHandler OnFriendsLoaded;

    private const string LoginRewardReceivedKey = "FacebookLoginRewardReceived";

    private bool isTryingToConnect;

    /// <summary>
    /// The logged-in player's Facebook id, or empty while no user data is loaded.
    /// </summary>
    public string FacebookID
    {
        get
        {
            FB_UserInfo userInfo = SPFacebook.Instance.userInfo;
            return userInfo != null ? userInfo.Id : string.Empty;
        }
    }

    public bool IsLoggedInFacebook()
    {
        return SPFacebook.Instance.IsLoggedIn;
    }

    /// <summary>
    /// True from Login until the login answers.
    /// </summary>
    public bool IsTryingToConnectToFacebook()
    {
        return isTryingToConnect;
    }

    public bool HasReceiveLoginReward()
    {
        return ObscuredPrefs.GetInt(LoginRewardReceivedKey, 0) == 1;
    }

    public void Login()
    {
        // A login already running or done is not started again.
        if (isTryingToConnect || IsLoggedInFacebook())
        {
            return;
        }

        isTryingToConnect = true;
        SPFacebook.Instance.Login();
    }

    public void Logout()
    {
        SPFacebook.Instance.Logout();
    }

    /// <summary>
    /// Asks for the friends while logged in; OnFriendsLoaded follows once they have arrived.
    /// </summary>
    public void LoadFriendList()
    {
        if (!IsLoggedInFacebook())
        {
            return;
        }

        SPFacebook.Instance.LoadFriendsInfo();
    }

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        SPFacebook.OnAuthCompleteAction += HandleOnAuthComplete;
        SPFacebook.OnFriendsDataRequestCompleteAction += HandleOnFriendsDataRequestComplete;
    }

    void OnDisable()
    {
        SPFacebook.OnAuthCompleteAction -= HandleOnAuthComplete;
        SPFacebook.OnFriendsDataRequestCompleteAction -= HandleOnFriendsDataRequestComplete;
    }

    void HandleOnAuthComplete(FB_Result result)
    {
        isTryingToConnect = false;

        if (!result.IsSucceeded)
        {
            DebugController.Log("FacebookController - login failed: " + result.Error);
            return;
        }

        // The first successful login earns the reward once; later logins find the key set.
        if (!HasReceiveLoginReward())
        {
            ObscuredPrefs.SetInt(LoginRewardReceivedKey, 1);
        }

        SPFacebook.Instance.LoadUserData();
        LoadFriendList();
    }

    void HandleOnFriendsDataRequestComplete(FB_Result result)
    {
        if (!result.IsSucceeded)
        {
            DebugController.Log("FacebookController - friends not loaded: " + result.Error);
            return;
        }

        if (OnFriendsLoaded != null)
        {
            OnFriendsLoaded();
        }
    }
}
