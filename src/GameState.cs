using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Who this device and player are (device id, the user id the server gave) and which kind of
/// match is being played. The ids persist in ObscuredPrefs; the play mode lasts the session.
/// </summary>
public class GameState : MonoBehaviour
{
    public enum PlayMode
    {
        Training,
        Battle,
        Tutorial,
        Endless,
        Multiplayer,
        BossFight,
    }

    /// <summary>
    /// The user id while the player is not registered on the server (or it is offline).
    /// </summary>
    public const string UnregisteredUserId = "-9999";

    public delegate void OnDeviceIdHandler(string deviceId);

    /// <summary>
    /// Raised by LoadDeviceID once the device's id is known.
    /// </summary>
    public static event OnDeviceIdHandler OnDeviceIdFetched;

    /// <summary>
    /// Raised by LoadValues when a device id was saved before.
    /// </summary>
    public static event OnDeviceIdHandler OnSavedDeviceIdLoaded;

    /// <summary>
    /// Set in Awake; the last instance to wake wins.
    /// </summary>
    public static GameState Instance;

    public string DeviceId = string.Empty;
    public string UserIdFromServer = UnregisteredUserId;
    public PlayMode CurrentPlayMode = PlayMode.Training;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Reads the ids from ObscuredPrefs and announces a saved device id.
    /// </summary>
    public void LoadValues()
    {
        DeviceId = ObscuredPrefs.GetString("DeviceId", string.Empty);
        UserIdFromServer = ObscuredPrefs.GetString("UserIdFromServer", UnregisteredUserId);

        if (!string.IsNullOrEmpty(DeviceId) && OnSavedDeviceIdLoaded != null)
        {
            OnSavedDeviceIdLoaded(DeviceId);
        }
    }

    /// <summary>
    /// Writes the ids to ObscuredPrefs; they are not part of the cloud save.
    /// </summary>
    public void SaveValues()
    {
        ObscuredPrefs.SetString("DeviceId", DeviceId ?? string.Empty);
        ObscuredPrefs.SetString("UserIdFromServer", UserIdFromServer ?? UnregisteredUserId);
    }

    /// <summary>
    /// Fetches the device's unique id (a random one where the device has none), keeps and saves
    /// it, and raises OnDeviceIdFetched.
    /// </summary>
    public void LoadDeviceID()
    {
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = Guid.NewGuid().ToString("N");
        }

        DeviceId = deviceId;
        SaveValues();

        if (OnDeviceIdFetched != null)
        {
            OnDeviceIdFetched(deviceId);
        }
    }
}
