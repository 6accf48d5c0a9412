// Stand-in for Stan's Assets' Facebook wrapper (SPFacebook, FB_Result, FB_UserInfo, FB_ProfileImageSize), over
// the Facebook.Unity stand-in: a login goes to FB, which answers cancelled, so the player is never logged in and
// the user and friends requests answer failed, leaving userInfo null and the friends list empty.
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SA.Common.Models;
using SA.Pattern;

public enum FB_ProfileImageSize
{
    square,
}

public class FB_Result : Result
{
    public FB_Result(bool isSucceeded, string error) : base(isSucceeded)
    {
        Error = error;
    }

    public string Error { get; private set; }
}

public class FB_UserInfo
{
    public string Id { get; private set; }
    public string Name { get; private set; }
    public string FirstName { get; private set; }

    public string GetProfileUrl(FB_ProfileImageSize size)
    {
        return "https://graph.facebook.com/" + Id + "/picture?type=" + size;
    }
}

public class SPFacebook : Singleton<SPFacebook>
{
    public static event Action OnLoginStarted;
    public static event Action OnLogOut;
    public static event Action<FB_Result> OnAuthCompleteAction;
    public static event Action<FB_Result> OnUserDataRequestCompleteAction;
    public static event Action<FB_Result> OnFriendsDataRequestCompleteAction;

    public static SPFacebook instance { get { return Instance; } }

    // Set from a user data request while logged in.
    public FB_UserInfo userInfo { get; private set; }

    public readonly List<FB_UserInfo> friendsList = new List<FB_UserInfo>();

    public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

    public void Login()
    {
        if (OnLoginStarted != null)
            OnLoginStarted();
        FB.LogInWithReadPermissions(new[] { "public_profile", "user_friends" }, HandleLoginResult);
    }

    public void Logout()
    {
        FB.LogOut();
        userInfo = null;
        friendsList.Clear();
        if (OnLogOut != null)
            OnLogOut();
    }

    // Without a login there is nothing to ask the Graph API for.
    public void LoadUserData()
    {
        if (OnUserDataRequestCompleteAction != null)
            OnUserDataRequestCompleteAction(new FB_Result(false, IsLoggedIn ? "Graph API not reachable" : "Not logged in"));
    }

    public void LoadFriendsInfo()
    {
        if (OnFriendsDataRequestCompleteAction != null)
            OnFriendsDataRequestCompleteAction(new FB_Result(false, IsLoggedIn ? "Graph API not reachable" : "Not logged in"));
    }

    public FB_UserInfo GetFriendById(string id)
    {
        return friendsList.Find(f => f.Id == id);
    }

    void HandleLoginResult(LoginResult result)
    {
        bool succeeded = !result.Cancelled && string.IsNullOrEmpty(result.Error);
        if (OnAuthCompleteAction != null)
            OnAuthCompleteAction(new FB_Result(succeeded, result.Cancelled ? "Cancelled" : result.Error));
    }
}
