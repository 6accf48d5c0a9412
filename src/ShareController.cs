using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Shares the game's invite link through WhatsApp, Facebook or the device's mail. A share makes
/// an invite reward pending while the player has had fewer than Balancing's MaxShareRewardCount;
/// the reward itself comes with the server's confirmed invite (OfferController), which counts it
/// here and ends the pending state.
/// </summary>
public class ShareController : MonoBehaviour
{
    public delegate void OnShareRewardPendingChangedHandler(bool isPending);

    public static event OnShareRewardPendingChangedHandler OnShareRewardPendingChanged;

    public static ShareController Instance;

    private const string SaveKey = "ShareData";

    /// <summary>
    /// How many share (invite) rewards the player has received.
    /// </summary>
    public int RewardCount { get; private set; }

    /// <summary>
    /// A share was made and its reward is not yet confirmed.
    /// </summary>
    public bool IsShareRewardPending { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void WhatsAppShare(string url)
    {
        WhatsAppShare(GetDefaultTitle(), GetDefaultMessage(), url);
    }

    public void WhatsAppShare(string title, string message, string url)
    {
        Application.OpenURL("whatsapp://send?text=" + Uri.EscapeDataString(JoinText(title, message, url)));
        OnShared();
    }

    public void FacebookShare(string url)
    {
        FacebookShare(GetDefaultTitle(), GetDefaultMessage(), url);
    }

    public void FacebookShare(string title, string message, string url)
    {
        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=" + Uri.EscapeDataString(url ?? string.Empty)
            + "&quote=" + Uri.EscapeDataString(JoinText(title, message, null)));
        OnShared();
    }

    public void NativeShare(string url)
    {
        NativeShare(GetDefaultTitle(), GetDefaultMessage(), url);
    }

    public void NativeShare(string title, string message, string url)
    {
        Application.OpenURL("mailto:?subject=" + Uri.EscapeDataString(title ?? string.Empty)
            + "&body=" + Uri.EscapeDataString(JoinText(null, message, url)));
        OnShared();
    }

    /// <summary>
    /// An invite was confirmed and rewarded: counts it and ends the pending state.
    /// </summary>
    public void IncreaseShareRewardCount()
    {
        RewardCount++;
        SetShareRewardPending(false);
    }

    private void OnShared()
    {
        if (Balancing.Instance != null && RewardCount < Balancing.Instance.MaxShareRewardCount)
        {
            SetShareRewardPending(true);
        }
    }

    private void SetShareRewardPending(bool isPending)
    {
        if (IsShareRewardPending == isPending)
        {
            return;
        }

        IsShareRewardPending = isPending;
        if (OnShareRewardPendingChanged != null)
        {
            OnShareRewardPendingChanged(isPending);
        }
    }

    private static string GetDefaultTitle()
    {
        return Helpers.GetLocalizedString("Share.Title");
    }

    private static string GetDefaultMessage()
    {
        return Helpers.GetLocalizedString("Share.Message");
    }

    private static string JoinText(string title, string message, string url)
    {
        string text = string.Empty;
        foreach (string part in new[] { title, message, url })
        {
            if (!string.IsNullOrEmpty(part))
            {
                text += (text.Length > 0 ? " " : string.Empty) + part;
            }
        }
        return text;
    }

    /// <summary>
    /// Reads the share state from the save game, or, given null, from ObscuredPrefs.
    /// </summary>
    public void LoadValues(JSONObject jsonShare = null)
    {
        if (jsonShare == null)
        {
            string saved = ObscuredPrefs.GetString(SaveKey, string.Empty);
            jsonShare = string.IsNullOrEmpty(saved) ? new JSONObject(JSONObject.Type.OBJECT) : new JSONObject(saved);
        }

        int rewardCount;
        jsonShare.GetField(out rewardCount, "RewardCount", 0);
        RewardCount = rewardCount;

        bool isPending;
        jsonShare.GetField(out isPending, "IsShareRewardPending", false);
        SetShareRewardPending(isPending);
    }

    public JSONObject SaveValues()
    {
        JSONObject jsonShare = new JSONObject(JSONObject.Type.OBJECT);
        jsonShare.AddField("RewardCount", RewardCount);
        jsonShare.AddField("IsShareRewardPending", IsShareRewardPending);

        ObscuredPrefs.SetString(SaveKey, jsonShare.ToString());
        return jsonShare;
    }
}
