// Stand-in for Google Mobile Ads' rewarded video (GoogleMobileAds.Api: RewardBasedVideoAd, AdRequest,
// AdFailedToLoadEventArgs, AdMobReward): there is no ad network here, so a load answers failed to load
// (no fill) and no ad is shown or rewarded. Tests alone can make the next load succeed and the next show
// reward, through TestNextLoadSucceeds and TestNextReward.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public AdFailedToLoadEventArgs(string message)
        {
        }
    }

    public class AdMobReward : EventArgs
    {
        public AdMobReward(string type, double amount)
        {
        }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        // Test-only: the next LoadAd loads an ad. Used up by that load.
        public static bool TestNextLoadSucceeds;

        // Test-only: the next Show of a loaded ad grants this reward. Used up by that show.
        public static AdMobReward TestNextReward;

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<AdMobReward> OnAdRewarded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        bool loaded;

        public bool IsLoaded()
        {
            return loaded;
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (TestNextLoadSucceeds)
            {
                TestNextLoadSucceeds = false;
                loaded = true;
                return;
            }
            loaded = false;
            if (OnAdFailedToLoad != null)
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs("No fill"));
        }

        // A loaded ad plays once: it grants the reward a test set, if any, then closes.
        public void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            AdMobReward reward = TestNextReward;
            TestNextReward = null;
            if (reward != null && OnAdRewarded != null)
                OnAdRewarded(this, reward);
            if (OnAdClosed != null)
                OnAdClosed(this, EventArgs.Empty);
        }
    }
}
