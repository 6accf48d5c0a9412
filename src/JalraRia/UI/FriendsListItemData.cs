/*
 * Plain holder for a friend's display name, avatar URL and status text, all set once through the
 * constructor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class FriendsListItemData
    {
        public string FriendName;
        public string AvatarURL;
        public string FriendsStatus;

        public FriendsListItemData(string friendsName, string avatarURL, string friendsStatus)
        {
            FriendName = friendsName;
            AvatarURL = avatarURL;
            FriendsStatus = friendsStatus;
        }
    }
}
