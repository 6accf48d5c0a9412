using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The player's consent to push notifications and the device's push token. Turning
/// notifications on asks the push service for the token; OneSignalController registers with it
/// once a token is known and the option is on.
/// </summary>
public class RemoteNotificationController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last instance to wake wins.
    /// </summary>
    public static RemoteNotificationController Instance;

    /// <summary>
    /// Empty until the push service has given one.
    /// </summary>
    public string PushToken = string.Empty;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The player turned notifications on or off: the option follows, and turning them on asks
    /// the push service for the device's token.
    /// </summary>
    public void ChangedNotificationSettings(bool isNotificationActive)
    {
        if (OptionController.Instance != null)
        {
            OptionController.Instance.IsNotificationActivate = isNotificationActive;
        }

        if (isNotificationActive)
        {
            OneSignal.IdsAvailable(HandleIdsAvailable);
        }
    }

    private void HandleIdsAvailable(string userId, string pushToken)
    {
        // A service that has no token yet answers with an empty one, which keeps the known token.
        if (!string.IsNullOrEmpty(pushToken))
        {
            PushToken = pushToken;
            ObscuredPrefs.SetString("PushToken", PushToken);
        }
    }

    public void LoadValues(JSONObject jsonNotification = null)
    {
        if (jsonNotification == null)
        {
            PushToken = ObscuredPrefs.GetString("PushToken", string.Empty);
        }
        else
        {
            // A missing field keeps the current token.
            string pushToken;
            jsonNotification.GetField(out pushToken, "PushToken", PushToken);
            PushToken = pushToken ?? string.Empty;
            SaveValues();
        }
    }

    /// <summary>
    /// Store the token in ObscuredPrefs and return it as json for the cloud save.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject jsonNotification = new JSONObject();
        ObscuredPrefs.SetString("PushToken", PushToken);
        jsonNotification.AddField("PushToken", PushToken);
        return jsonNotification;
    }
}
