/*
 * Switches a friends and invite panel between its logged-in and logged-out layouts whenever the
 * network controller reports a friend-list update. RefreshList runs only from that event while the
 * component is enabled. It reads the login state, the friend counts, the login-reward flag and
 * whether the messenger app is installed from shared singletons. The two invite actions pass a
 * share link to the share controller.
 */
using UnityEngine;

public class SetFacebookConnect : MonoBehaviour
{
    [SerializeField] GameObject panelFriendList;
    [SerializeField] GameObject panelNotConnected;
    [SerializeField] GameObject panelConnectAgain;
    [SerializeField] GameObject panelNoFriends;
    [SerializeField] GameObject buttonConnect;
    [SerializeField] GameObject buttonFacebookShare;
    [SerializeField] GameObject buttonNativeShare;

    /// <summary>
    /// Nothing happens if no share controller instance exists.
    /// </summary>
    public void ActionFacebookInvite()
    {
        if (ShareController.Instance != null)
        {
            ShareController.Instance.FacebookShare("https://app.adjust.com/FACEBOOK_TRACKER_TOKEN");
        }
    }

    public void ActionNativeInvite()
    {
        if (ShareController.Instance != null)
        {
            ShareController.Instance.NativeShare("https://app.adjust.com/NATIVE_TRACKER_TOKEN");
        }
    }

    void OnEnable()
    {
        // The handler is subscribed only while enabled and removed in OnDisable, so a disabled
        // panel is not refreshed.
        NetworkController.OnFriendListUpdate += RefreshList;
    }

    void OnDisable()
    {
        NetworkController.OnFriendListUpdate -= RefreshList;
    }

    /// <summary>
    /// The layout is set only when the update event fires, not when the component is enabled.
    /// </summary>
    void RefreshList()
    {
        if (FacebookController.Instance.IsLoggedInFacebook())
        {
            // Offline, online and playing friend counts are summed; 0 + 0 + 0 shows the no-friends
            // panel, and any non-zero total shows the list.
            if (NetworkController.Instance.GetOfflineFriends(true).Count +
                NetworkController.Instance.GetOnlineFriends(true).Count +
                NetworkController.Instance.GetPlayingFriends(true).Count <= 0)
            {
                panelNoFriends.SetActive(true);                
                panelFriendList.SetActive(false);
            }
            else
            {
                panelNoFriends.SetActive(false);
                panelFriendList.SetActive(true);
            }           
            
            panelConnectAgain.SetActive(false);
            panelNotConnected.SetActive(false);
            buttonConnect.SetActive(false);

            // Only one share button is shown: the messenger share when that app is installed,
            // otherwise the native share.
            if(AppPackageController.Instance.IsFacebookMessengerInstalled)
            {
                buttonFacebookShare.SetActive(true);
                buttonNativeShare.SetActive(false);
            }
            else
            {
                buttonFacebookShare.SetActive(false);
                buttonNativeShare.SetActive(true);
            }

        }
        else
        {
            panelNoFriends.SetActive(false);
            panelFriendList.SetActive(false);

            // A player who is logged out but has already received the login reward sees the
            // connect-again panel instead of the not-connected one.
            if (FacebookController.Instance.HasReceiveLoginReward())
            {
                panelConnectAgain.SetActive(true);
                panelNotConnected.SetActive(false);
            }
            else
            {
                panelConnectAgain.SetActive(false);
                panelNotConnected.SetActive(true);
            }

            buttonConnect.SetActive(true);
            buttonFacebookShare.SetActive(false);
            buttonNativeShare.SetActive(false);
        }        
    }  
}
