/*
 * Drives the game's shop and offer flows through their UI actions and checks the rubies, gold,
 * potions, ownership and open feedback screen that result. Sale builds one sale record as JSON
 * whose end lies a given number of hours from now, fed to PlayerOfferController.LoadValues, and
 * EnterShop opens the main screen and then the currency shop, the step at which a running sale
 * appears. Each test boots a player first. Most then fetch the feedback panels they read, build or
 * load an offer, trigger its buy action and compare balances taken before and after. The
 * special-offer test resets the controller's active offer in a finally block, so no offer stays
 * active for later tests.
 */
using System;
using Billing;
using JalraRia;
using JalraRia.Inapp_Billing;
using JalraRia.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// The offers (job 13): the starter pack's sale, a hero's special offer, the daily offers, the
    /// chests, and the offer wall's rewards that the server reports.
    public class OfferTests : MenuTest
    {
        /// <summary>
        /// Product ID of the starter pack, checked for a running sale after the unpaid try and for
        /// ownership after the paid purchase.
        /// </summary>
        const string StarterPack = "tinyarmy.pack.norrofen";

        /// <summary>
        /// Read from Player.Instance on each access, so a value kept in a local before an action
        /// can be compared with this one after it.
        /// </summary>
        static int Rubies { get { return Player.Instance.Rubies; } }


        /// <summary>
        /// SaleEnd is the Unix time hoursLeft hours from now, so a negative hoursLeft gives a sale
        /// that has already run out: -1 ends an hour ago, while the JSON still says HasEnded false.
        /// </summary>
        static string Sale(string productId, int hoursLeft)
        {
            return "{\"SaleProductId\": \"" + productId + "\", \"HasEnded\": false, \"SaleEnd\": "
                + Helpers.UnixTimestampFromDateTime(DateTime.UtcNow.AddHours(hoursLeft)) + "}";
        }

        /// <summary>
        /// Opening the main screen first and then the currency shop is the path on which a running
        /// sale is shown; the starter pack test repeats it after each purchase to see whether the
        /// sale still appears.
        /// </summary>
        static void EnterShop()
        {
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            Screen<GuiShopMenu>().ActionOpenCurrencyShop();
        }

        [Fact]
        public void TheStarterPackOnSaleAtTheSecondStartIsBoughtOnlyWhenTheStorePays()
        {
            // The first start ends in the tutorial, which is skipped; the second offers the sale.
            GameStart.BootPastTutorial();
            // Waits, with a bound of 300, for the sale panel that the second start opens.
            Assert.True(EngineLoop.RunUntil(() => OpenFeedback == FeedbackScreen.IABSalePackage, 300));
            var salePanel = FeedbackPanel<GuiPanelInappSale>("InappSale");
            FeedbackPanel<JalraRia.UI.Feedback.UIShopBoughtFeedback>("ShopBought");
            // The first showing is closed so that the later EnterShop calls show whether the shop
            // opens the sale again; the ruby baseline is taken after this.
            salePanel.ActionClose();
            int rubies = Rubies;

            // Entering the shop shows the running sale again.
            EnterShop();
            Assert.Equal(FeedbackScreen.IABSalePackage, OpenFeedback);
            // Without TestNextPurchasePaid the store does not pay, so the rubies stay the same and
            // the sale stays active for another try.
            salePanel.ActionPurchase();
            Assert.Equal(rubies, Rubies);
            Assert.True(PlayerOfferController.Instance().IsSaleActive(StarterPack));

            EnterShop();
            // The flag makes the next store purchase succeed: the pack adds 500 rubies and becomes
            // owned.
            BillingService.TestNextPurchasePaid = true;
            salePanel.ActionPurchase();
            Assert.Equal(rubies + 500, Rubies);
            Assert.True(IABController.Instance.IsOwningPackage(StarterPack));

            EnterShop();
            // Once the pack is owned, entering the shop no longer opens its sale.
            Assert.NotEqual(FeedbackScreen.IABSalePackage, OpenFeedback);
        }

        [Fact]
        public void ASaleWhoseTimeRanOutIsNotShownAndTheNextEndingOneIs()
        {
            BootReturningPlayer();
            var salePanel = FeedbackPanel<GuiPanelInappSale>("InappSale");
            // The saved sales: one ran out an hour ago, one ends in 5 hours, one in 2.
            PlayerOfferController.Instance().LoadValues(new JSONObject("[" + Sale("tinyarmy.ruby.480.sale", -1) + ","
                + Sale("tinyarmy.ruby.3000.sale", 5) + "," + Sale("tinyarmy.ruby.1040.sale", 2) + "]"));

            EnterShop();

            // The sale ending in 2 hours comes before the one ending in 5, so the price text shown
            // is that of the 1040 sale.
            Assert.Equal(FeedbackScreen.IABSalePackage, OpenFeedback);
            Assert.Equal("5,99 €", Get<UnityEngine.UI.Text>(salePanel, "textButtonNewPrice").text);
            // The sale whose end lies an hour back counts as inactive even though its JSON has
            // HasEnded false.
            Assert.False(PlayerOfferController.Instance().IsSaleActive("tinyarmy.ruby.480.sale"));
        }

        [Fact]
        public void AHerosTrialRunningOutIsAnnouncedAndTheAnnouncerSellsItsPackAtTheOffersPrice()
        {
            // The second start offers the starter pack's sale, which the player closes.
            GameStart.BootPastTutorial();
            Assert.True(EngineLoop.RunUntil(() => OpenFeedback == FeedbackScreen.IABSalePackage, 300));
            FeedbackPanel<GuiPanelInappSale>("InappSale").ActionClose();
            var bought = FeedbackPanel<JalraRia.UI.Feedback.UIShopBoughtFeedback>("ShopBought");
            var announcer = FeedbackPanel<JalraRia.UI.Feedback.UISpecialOfferAnnouncer>("SpecialOfferAnnouncer");
            // A store entry is created under the announcer, activated and set into its storeEntry
            // field, which the product-name check below reads.
            var storeEntry = Screen<UIStoreEntry>(null, announcer.transform);
            storeEntry.gameObject.SetActive(true);
            Set(announcer, "storeEntry", storeEntry);
            try
            {
                // The player tried Bjoern; two hours later his trial hour has run out.
                Nation.SetCurrentHero(Nation.GetHeroByID(102));
                // A 60-minute timer started 2 hours ago is already past its end when the loop
                // runs.
                Nation.HeroTimer.Deserialize(new JSONObject("{\"HeroSkillId\": 1, \"DurationInMinutes\": 60, \"IsTimerRunning\": true, \"StartTime\": "
                    + Helpers.UnixTimestampFromDateTime(DateTime.UtcNow.AddHours(-2)) + "}"));
                // Running 1.5 seconds gives the game time to notice the ended trial and make the
                // special offer active.
                EngineLoop.Run(1.5f);
                Assert.True(SpecialOfferController.IsSpecialOfferActive);
                // The hero screen, opened next, announces the offer.
                HeroScreen();
                MainUIController.Instance.OpenScreen(GameScreen.Hero);
                Assert.True(announcer.gameObject.activeSelf);
                Assert.Equal("Bjoern the Shieldbearer", Get<UnityEngine.UI.Text>(storeEntry, "TextProductName").text);
                // The 150 rubies added here cover the offer's price, so the buy does not fail on
                // the balance.
                Player.Instance.AddRubies(150);
                int rubies = Rubies;
                announcer.ActionBuy();

                // 150 rubies paid; the pack holds the hero and 200 rubies. The purchase's panel
                // follows the announcer.
                Assert.False(announcer.gameObject.activeSelf);
                Assert.Equal(FeedbackScreen.ShopBought, OpenFeedback);
                Assert.True(bought.gameObject.activeSelf);
                // With R rubies after the top-up, paying 150 and receiving the pack's 200 leaves R
                // + 50.
                Assert.Equal(rubies - 150 + 200, Rubies);
                Assert.Equal(Ownership.Owning, Nation.GetHeroByID(102).Ownership);
                Assert.False(SpecialOfferController.IsSpecialOfferActive);
            }
            finally
            {
                // Clearing the active special offer here, whether or not the asserts passed, keeps
                // it from carrying into later tests.
                SpecialOfferController.LoadValues(new JSONObject("{\"ActiveSpecialOffer\": null}"));
            }
        }

        [Fact]
        public void ADailyPotionOfferCostsTheDailyPriceAndNothingWithoutTheGold()
        {
            BootReturningPlayer();
            // The scene's speed potion: 2 a purchase, for 40 rubies in the shop.
            DailyOffer daily = ScriptableObject.CreateInstance<DailyOffer>();
            daily.OfferType = DailyOfferType.Potion;
            daily.ProductID = "20";
            daily.CurrencyType = RewardType.Gold;
            daily.Price = 300;
            var tile = Screen<GuiDailyOffer>();
            tile.InitDailyOffer(daily);
            // Gold is set to exactly 500, so the first buy leaves 200 and the second, short by
            // 100, must not go through.
            Nation.RemoveGold(Nation.Gold);
            Nation.AddGold(500);
            int rubies = Rubies;

            tile.ActionBuy();
            tile.ActionBuy();

            // Only one buy went through: 500 - 300 = 200 gold, rubies untouched, and the potion
            // count is the 2 that a single purchase gives.
            Assert.Equal(200, (int)Nation.Gold);
            Assert.Equal(rubies, Rubies);
            Assert.Equal(2, BuffController.Instance.GetPotionAmount(20));
        }

        [Fact]
        public void AChestIsPaidBeforeItOpensWithItsGoldAndStaysShutWithoutTheRubies()
        {
            BootReturningPlayer();
            FeedbackPanel<GuiChestPreview>("ChestPreview");
            var tile = Screen<GuiChestOffer>();
            tile.InitChestOffer(Balancing.Instance.ChestGold.Clone());
            // Rubies are set to the chest's price plus 10, so one opening leaves exactly 10.
            Player.Instance.RemoveRubies(Rubies);
            Player.Instance.AddRubies(Balancing.Instance.ChestGold.Price + 10);
            int gold = Nation.Gold;

            tile.ActionBuy();
            Assert.Equal(10, Rubies);
            Assert.Equal(FeedbackScreen.ChestResult, OpenFeedback);
            // The gold chest's contents hold 100 to 1199 gold.
            Assert.InRange(Nation.Gold - gold, 100, 1199);

            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            // With only 10 rubies left, the second buy is expected to take nothing and open no
            // result panel.
            tile.ActionBuy();
            Assert.Equal(10, Rubies);
            Assert.Equal(FeedbackScreen.None, OpenFeedback);
        }

        [Fact]
        public void TheXpAndPowerUpChestsPayForEachOpening()
        {
            BootReturningPlayer();
            FeedbackPanel<GuiChestPreview>("ChestPreview");
            // The XP chest holds the XP bonus pack, once owned 200 to 399 gold in its stead; the
            // power-up chest 10 legions or 200 to 399 gold.
            foreach (ChestOffer chest in new[] { Balancing.Instance.ChestXp, Balancing.Instance.ChestPowerUp })
            {
                var tile = Screen<GuiChestOffer>();
                tile.InitChestOffer(chest.Clone());
                // Each chest is opened six times, each opening funded just before with exactly its
                // price.
                for (int opening = 0; opening < 6; opening++)
                {
                    Player.Instance.AddRubies(chest.Price);
                    int gold = Nation.Gold, legions = LegionController.Instance.Legions;
                    bool xpBonus = IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25xp");

                    tile.ActionBuy();

                    Assert.Equal(FeedbackScreen.ChestResult, OpenFeedback);
                    // An opening counts as paid out if gold rose, legions rose, or ownership of
                    // the XP bonus pack changed, one check for each kind of content the chests
                    // hold.
                    Assert.True(Nation.Gold > gold || LegionController.Instance.Legions > legions
                        || xpBonus != IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25xp"));
                    UIFeedbackController.Instance.CloseAllFeedbackScreens();
                }
            }
            // Runs once after all twelve openings of both chests.
            AssertNoExceptions();
        }

        [Fact]
        public void AChestsPotionShowsItsEffectInPercent()
        {
            BootReturningPlayer();
            var preview = FeedbackPanel<GuiChestPreview>("ChestPreview");
            ChestOffer chest = Balancing.Instance.ChestPowerUp.Clone();
            // The contents are replaced by a single potion with probability 100 and the price set
            // to 0 gold, so the opening gives that potion and needs no funds.
            chest.ChestContents.Clear();
            // The scene's energy potion: +25 % energy.
            chest.ChestContents.Add(new ChestContent { Type = RewardType.Potion, ProductID = "30", Probability = 100 });
            chest.CurrencyType = RewardType.Gold;
            chest.Price = 0;
            var tile = Screen<GuiChestOffer>();
            tile.InitChestOffer(chest);

            tile.ActionBuy();

            Assert.Equal("Army energy +25%", Get<UnityEngine.UI.Text>(preview, "textResult").text);
        }

        [Fact]
        public void OfferWallRewardsArePaidOneAtATimeAndATransactionOnlyOnce()
        {
            BootReturningPlayer();
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            int rubies = Rubies;
            // Two transactions, t1 for 30 and t2 for 12, both in the gems currency, which the test
            // expects to be paid as rubies.
            const string transactions = "{\"transactions\": [{\"transactionId\": \"t1\", \"amount\": 30, \"type\": \"custom\", \"currency\": \"gems\"},"
                + " {\"transactionId\": \"t2\", \"amount\": 12, \"type\": \"custom\", \"currency\": \"gems\"}]}";

            OfferController.Instance.ReceivedFinishedOffers(new JSONObject(transactions));
            // Only the first transaction is paid when the batch arrives, and its reward screen is
            // left open.
            Assert.Equal(rubies + 30, Rubies);
            Assert.Equal(FeedbackScreen.DailyReward, OpenFeedback);

            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            // Closing the screen lets the queued t2 be paid: 30 + 12 = 42.
            Assert.Equal(rubies + 42, Rubies);
            // Sending the same batch again changes nothing, since both transaction IDs have
            // already been paid.
            OfferController.Instance.ReceivedFinishedOffers(new JSONObject(transactions));
            Assert.Equal(rubies + 42, Rubies);
        }

        [Fact]
        public void OfferWallGlobesAreAddedToThePlayersGlobes()
        {
            BootReturningPlayer();
            int globes = CurrencyGlobe.Globes;

            OfferController.Instance.ReceivedFinishedOffers(new JSONObject(
                "{\"transactions\": [{\"transactionId\": \"g1\", \"amount\": 5, \"type\": \"custom\", \"currency\": \"globes\"}]}"));

            // A transaction in the globes currency raises CurrencyGlobe.Globes by its amount, here
            // 5.
            Assert.Equal(globes + 5, CurrencyGlobe.Globes);
        }
    }
}
