/*
 * Wraps the ad SDK's single rewarded video object: it loads ads, shows them and passes the SDK's
 * ad events on as static events that carry no arguments. The first load is asked for once the save
 * game has loaded, and each close asks for the next ad. Each ad type also gets a daily limit, kept
 * by storing its last show time in ObscuredPrefs. That time comes from server time when it is
 * available and from device UTC otherwise. Awake must run before OnEnable, because OnEnable
 * subscribes to the field that Awake fills.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using JalraRia;

public class AdsController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake replaces any earlier one.
    /// </summary>
    public static AdsController Instance;

    private const string rewardedVideoKey = "rewardedVideo";

    /// <summary>
    /// Taken from the SDK's shared instance in Awake, and every method below assumes that has
    /// already run.
    /// </summary>
    private RewardBasedVideoAd rewardBasedVideo;

    /// <summary>
    /// These are static so listeners need no reference to the controller, and each is raised
    /// null-conditionally, so having no subscribers is fine.
    /// </summary>
    public static event OnRewardedVideoFinishedHandler OnRewardedVideoFinished;
    public static event OnRewardedVideoClosedHandler OnRewardedVideoClosed;
    public static event OnRewardedVideoFailedToLoadHandler OnRewardedVideoFailedToLoad;
    public static event OnRewardedVideoLeftApplicationHandler OnRewardedVideoLeftApplication;
    
    public delegate void OnRewardedVideoFinishedHandler();
    public delegate void OnRewardedVideoClosedHandler();
    public delegate void OnRewardedVideoFailedToLoadHandler();
    public delegate void OnRewardedVideoLeftApplicationHandler();

    /// <summary>
    /// When no ad is loaded this returns false and starts no new load. The outcome of a shown ad
    /// arrives later through the events.
    /// </summary>
    public bool ShowRewardedAd()
    {
        if (rewardBasedVideo.IsLoaded())
        {
            rewardBasedVideo.Show();
            return true;
        }
        else
        {
            return false;
        }
    }


    public bool IsRewardedVideoReady()
    {
        if (rewardBasedVideo.IsLoaded())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A missing key means this type was never shown, so it counts as ready. The stored string is
    /// DateTime.ToBinary in decimal, which FromBinary turns back into the saved time before it is
    /// compared with now.
    /// </summary>
    public bool IsDailyVideoAdReady(Enums.VideoAdType videoAdType)
    {
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("LastRewardedVideoTime_" + videoAdType))
        {
            long videoTimeBinary = System.Convert.ToInt64(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("LastRewardedVideoTime_" + videoAdType));

            System.DateTime loginTime = System.DateTime.FromBinary(videoTimeBinary);

            System.DateTime now;
            if (TimeController.Instance != null && TimeController.Instance.ServerTimeIsAvailable)
            {
                now = TimeController.Instance.CurrentServerUTCTime;
            }
            else
            {
                now = System.DateTime.UtcNow;
            }

            return Helpers.IsTheNextDayOrLater(now, loginTime);
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// None is never recorded, so it never gets a daily limit.
    /// </summary>
    public void SaveShowTimeForDailyAds(Enums.VideoAdType videoAdType)
    {
        if (videoAdType == Enums.VideoAdType.None)
            return;

        System.DateTime now;
        if (TimeController.Instance != null && TimeController.Instance.ServerTimeIsAvailable)
        {
            now = TimeController.Instance.CurrentServerUTCTime;
        }
        else
        {
            now = System.DateTime.UtcNow;
        }

        // The key and encoding must match what IsDailyVideoAdReady reads. For example, a type
        // named Daily is saved under "LastRewardedVideoTime_Daily".
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("LastRewardedVideoTime_" + videoAdType, now.ToBinary().ToString());
    }

    /// <summary>
    /// The load finishes later through the SDK events. A failure only raises
    /// OnRewardedVideoFailedToLoad and nothing here retries it.
    /// </summary>
    public void RequestRewardBasedVideo()
    {
        string adUnitId = "ca-app-pub-0000000000000000/0000000000";

        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, adUnitId);
    }

    void Awake()
    {
        Instance = this;
        rewardBasedVideo = RewardBasedVideoAd.Instance;
    }

    /// <summary>
    /// These subscriptions pair with the removals in OnDisable, so a disabled controller neither
    /// relays events nor reloads ads.
    /// </summary>
    void OnEnable()
    {
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
    }

    void OnDisable()
    {
        rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    }

    void HandleOnSaveGameLoaded()
    {
        RequestRewardBasedVideo();
    }

    void HandleRewardBasedVideoRewarded(object sender, AdMobReward args)
    {
        OnRewardedVideoFinished?.Invoke();
    }

    void HandleRewardBasedVideoLeftApplication(object sender, System.EventArgs args)
    {
        OnRewardedVideoLeftApplication?.Invoke();
    }

    void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        OnRewardedVideoFailedToLoad?.Invoke();
    }

    /// <summary>
    /// A shown ad is used up: the next one is asked for as this one closes.
    /// </summary>
    void HandleRewardBasedVideoClosed(object sender, System.EventArgs args)
    {
        OnRewardedVideoClosed?.Invoke();
        RequestRewardBasedVideo();
    }
}
