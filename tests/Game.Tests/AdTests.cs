using System.Collections.Generic;
using FyberPlugin;
using GoogleMobileAds.Api;
using JalraRia.Inapp_Billing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// The ads (job 14): rewarded videos, which the ad stand-in never loads or rewards unless the
    /// test says so, the tap mini-game that opens an ad chest, and the offer wall, which has the
    /// offers the test sets.
    public class AdTests : MenuTest
    {
        static int Gold { get { return Nation.Gold; } }


        /// The game starts (again, after the player sent it to the background and quit); the
        /// rewarded video it asks for once the save is loaded loads, and plays to its end, only when
        /// the test says so.
        static void StartGame(bool videoLoads, bool videoRewards)
        {
            // Pausing before the quit lets the restart below boot from the saved state, as a
            // returning player.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Application.Quit();
            EngineLoop.Reset();
            // The flags are set before the boot, because the boot loads the save and then asks for
            // the rewarded video.
            RewardBasedVideoAd.TestNextLoadSucceeds = videoLoads;
            RewardBasedVideoAd.TestNextReward = videoRewards ? new AdMobReward("coins", 1) : null;
            BootReturningPlayer();
            // The video is ready only when this start's load was told to succeed.
            Assert.Equal(videoLoads, AdsController.Instance.IsRewardedVideoReady());
            FeedbackPanel<GuiChestPreview>("ChestPreview");
        }

        static void WatchFreeGoldVideo()
        {
            var tile = Screen<GuiInappProduct>();
            tile.Setup(IABController.Instance.GetItemInfo("tinyarmy.gold.free"));
            tile.ActionPurchaseClicked();
        }

        /// The ad chest's tile in the shop, bought with a video.
        static void BuyAdChest()
        {
            ChestOffer adChest = Balancing.Instance.ChestAd.Clone();
            // Paid with a video rather than a price, so buying goes through the rewarded video.
            adChest.CurrencyType = RewardType.VideoAd;
            var tile = Screen<GuiChestOffer>();
            tile.InitChestOffer(adChest);
            tile.ActionBuy();
        }

        [Fact]
        public void TheFreeGoldVideoGivesNothingWhenNoAdLoadsAndItsGoldOnceADayWhenWatched()
        {
            // No video loads, so the free gold leaves the gold unchanged and the shop shows its
            // error.
            StartGame(false, false);
            int gold = Gold;
            WatchFreeGoldVideo();
            Assert.Equal(gold, Gold);
            Assert.Equal(FeedbackScreen.ShopError, OpenFeedback);

            StartGame(true, true);
            WatchFreeGoldVideo();
            Assert.Equal(gold + 100, Gold);

            // The clock is not moved between starts, so the second video on the same day adds
            // nothing: the gold stays at gold + 100.
            StartGame(true, true);
            WatchFreeGoldVideo();
            Assert.Equal(gold + 100, Gold);
        }

        [Fact]
        public void AnAdChestOpensOnlyForAVideoWatchedToItsEnd()
        {
            // The video loads but is not watched to its end, so no chest opens and no gold comes.
            StartGame(true, false);
            int gold = Gold, rubies = Player.Instance.Rubies;
            BuyAdChest();
            Assert.NotEqual(FeedbackScreen.ChestResult, OpenFeedback);
            Assert.Equal(gold, Gold);

            StartGame(true, true);
            BuyAdChest();
            Assert.Equal(FeedbackScreen.ChestResult, OpenFeedback);
            // The ad chest holds 50 to 149 gold or 1 to 3 rubies.
            Assert.True(Gold - gold >= 50 || Player.Instance.Rubies - rubies >= 1);
        }

        [Fact]
        public void ASecondVideoIsReadyAfterTheFirstHasClosed()
        {
            StartGame(true, true);
            int gold = Gold, rubies = Player.Instance.Rubies;
            // The ad network fills the next request too.
            RewardBasedVideoAd.TestNextLoadSucceeds = true;
            // The first video gives the free 100 gold; the second load was already asked for when
            // it closed.
            WatchFreeGoldVideo();
            Assert.Equal(gold + 100, Gold);
            Assert.True(AdsController.Instance.IsRewardedVideoReady());

            // The chest's video gets its own reward, so it plays to its end.
            RewardBasedVideoAd.TestNextReward = new AdMobReward("coins", 1);
            BuyAdChest();
            Assert.Equal(FeedbackScreen.ChestResult, OpenFeedback);
            // 100 from the free gold plus at least 50 from the chest, or at least one ruby.
            Assert.True(Gold - gold >= 150 || Player.Instance.Rubies - rubies >= 1);
        }

        [Fact]
        public void TheTapMiniGameOpensTheAdChestAtItsLastTap()
        {
            // No video loads, so buying the chest leads to the tap mini-game instead.
            StartGame(false, false);
            var miniGame = Screen<GuiVideoMiniGameMenu>(Get<GameObject>(MainUIController.Instance, "PanelForgeVideoMiniGameScreen"));
            ChestOffer adChest = Balancing.Instance.ChestAd.Clone();
            // Priced at 5 rubies, so the ruby check below counts from after the price.
            adChest.CurrencyType = RewardType.Rubies;
            adChest.Price = 5;
            var tile = Screen<GuiChestOffer>();
            tile.InitChestOffer(adChest);
            int gold = Gold, rubies = Player.Instance.Rubies;

            tile.ActionBuy();
            Assert.Equal(GameScreen.ForgeVideoMiniGame, MainUIController.Instance.CurrentGameScreen);
            // Every tap but the last leaves the mini-game open.
            for (int tap = 1; tap < Balancing.Instance.TapsToOpenChest; tap++)
                miniGame.ActionOnReduceTapsToClose();
            Assert.Equal(GameScreen.ForgeVideoMiniGame, MainUIController.Instance.CurrentGameScreen);
            miniGame.ActionOnReduceTapsToClose();

            Assert.Equal(GameScreen.Shop, MainUIController.Instance.CurrentGameScreen);
            Assert.Equal(FeedbackScreen.ChestResult, OpenFeedback);
            // The 5-ruby price is taken first: from 20 rubies, 15 are left, so a ruby prize makes
            // at least 16.
            Assert.True(Gold - gold >= 50 || Player.Instance.Rubies - (rubies - 5) >= 1);
        }

        /// The offer wall screen with its list (an entry prefab per offer) and its app of the day.
        static void OpenOfferWall(out GuiOfferwallMenu wall, out GuiAppOfTheDay appOfTheDay)
        {
            GameObject wallPanel = Get<GameObject>(MainUIController.Instance, "PanelOfferwallScreen");
            wall = Screen<GuiOfferwallMenu>(wallPanel);
            // The list builds one copy of this entry per offer.
            Set(wall, "offerListItem", Screen<GuiOfferwallItem>().gameObject);
            appOfTheDay = Screen<GuiAppOfTheDay>(null, wallPanel.transform);
            appOfTheDay.gameObject.SetActive(true);
            MainUIController.Instance.OpenScreen(GameScreen.Offerwall);
        }

        [Fact]
        public void TheOfferWallListsTheOffersTheServiceAnswersAndFeaturesTheFirst()
        {
            GuiOfferwallMenu wall;
            GuiAppOfTheDay appOfTheDay;
            StartGame(false, false);
            OpenOfferWall(out wall, out appOfTheDay);
            // No offers were set, so the list is empty and the app of the day shows no button.
            Assert.Equal(0, Get<GameObject>(wall, "offerListContent").transform.childCount);
            Assert.False(Get<GameObject>(appOfTheDay, "ButtonInOut").activeSelf);
            wall.ActionClose();
            Assert.Equal(GameScreen.Shop, MainUIController.Instance.CurrentGameScreen);

            // Set ahead of the restart, so this start's offer request answers with them.
            OfferApi.TestNextOffers = new List<Offer>
            {
                new Offer { Title = "Farm", Link = "https://example.com/farm", IconUrl = "https://example.com/farm.png", OfferId = "1", AdvertiserId = "7", Payout = 30 },
                new Offer { Title = "Race", Link = "https://example.com/race", IconUrl = "https://example.com/race.png", OfferId = "2", AdvertiserId = "7", Payout = 20 },
            };
            StartGame(false, false);
            OpenOfferWall(out wall, out appOfTheDay);
            Assert.Equal(2, Get<GameObject>(wall, "offerListContent").transform.childCount);
            Assert.True(Get<GameObject>(appOfTheDay, "ButtonInOut").activeSelf);
            // The first offer is the featured one, with its payout of 30 in the reward text.
            Assert.Equal("Farm", Get<Text>(appOfTheDay, "TextAppTitle").text);
            Assert.Contains("30", Get<Text>(appOfTheDay, "TextAppReward").text);
            AssertNoExceptions();
        }
    }
}
