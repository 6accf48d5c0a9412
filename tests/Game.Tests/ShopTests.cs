/*
 * Tests the shop. Product tiles are built under the shop panel and set up from IABController's
 * item info, and purchases go through the tiles' click or buy actions. BillingService's test flags
 * decide the store's answers: a purchase counts as paid only after TestNextPurchasePaid is set,
 * and TestRestoredProductIds feeds a restore. Assertions check rubies, gold, potion counts and
 * which feedback screen opened. The release-build test unsets its environment variable again in a
 * finally block, and the potion test removes its event handler the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// The shop (job 12): products bought from the shop's tiles, the store's billing stand-in that
    /// answers unpaid unless the test says paid, currency packs, potions and their effects.
    public class ShopTests : MenuTest
    {
        /// <summary>
        /// Shorthands for the player's rubies and the nation's gold.
        /// </summary>
        static int Rubies { get { return Player.Instance.Rubies; } }
        static int Gold { get { return Nation.Gold; } }

        /// The shop screen opened from the main screen's shop menu.
        static GameObject OpenShop()
        {
            // The shop is opened through the main screen's shop menu, as a tap would, and must
            // land on the Shop screen.
            Screen<GuiShopMenu>().ActionOpenCurrencyShop();
            Assert.Equal(GameScreen.Shop, MainUIController.Instance.CurrentGameScreen);
            return Get<GameObject>(MainUIController.Instance, "PanelShopScreen");
        }

        /// A product's tile in the shop's list, as the shop lists it.
        static GuiInappProduct Tile(GameObject shop, string productId)
        {
            // A new tile is created under the shop panel and filled with the product's item info,
            // the way the shop's own list fills it.
            var tile = Screen<GuiInappProduct>(null, shop.transform);
            tile.Setup(IABController.Instance.GetItemInfo(productId));
            return tile;
        }

        [Fact]
        public void ARubyPackBoughtInTheShopIsGivenOnlyWhenTheStoreSaysPaid()
        {
            BootReturningPlayer();
            GuiInappProduct rubyPack = Tile(OpenShop(), "tinyarmy.ruby.480");
            int rubies = Rubies;

            // The paid flag is not set yet, so this first purchase must give no rubies and show no
            // bought screen.
            rubyPack.ActionPurchaseClicked();
            Assert.Equal(rubies, Rubies);
            Assert.NotEqual(FeedbackScreen.ShopBought, UIFeedbackController.Instance.CurrentFeedbackScreen);

            // The flag applies to the next purchase only, so it is set right before the click that
            // should be paid.
            BillingService.TestNextPurchasePaid = true;
            rubyPack.ActionPurchaseClicked();
            Assert.Equal(rubies + 480, Rubies);
            Assert.Equal(FeedbackScreen.ShopBought, UIFeedbackController.Instance.CurrentFeedbackScreen);
        }

        [Fact]
        public void OnlyAPurchaseTheStorePaysMarksAPayingPlayer()
        {
            BootReturningPlayer();
            GuiInappProduct rubyPack = Tile(OpenShop(), "tinyarmy.ruby.480");

            rubyPack.ActionPurchaseClicked();
            // The PayingUser key appears in the obscured prefs only after the paid purchase.
            Assert.False(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("PayingUser"));

            BillingService.TestNextPurchasePaid = true;
            rubyPack.ActionPurchaseClicked();
            Assert.True(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("PayingUser"));
        }

        [Fact]
        public void InAReleaseBuildALevelUpAndAPaidPurchaseReachTheAnalytics()
        {
            Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", "false");
            try
            {
                BootReturningPlayer();
                // Adding exactly the missing XP raises the nation by one level, which produces the
                // LevelUp event checked below.
                Nation.AddNationXp(Nation.GetRequiredXp() - Nation.GetCurrentXp());
                BillingService.TestNextPurchasePaid = true;
                Tile(OpenShop(), "tinyarmy.ruby.480").ActionPurchaseClicked();

                // Leaving the app sends what the analytics queued.
                EngineLoop.Broadcast("OnApplicationPause", true);
                var logged = Analytics.MonoSingleton<Analytics.Flurry>.Instance.loggedEvents;
                // The LevelUp event must carry the level the nation has now, as a string.
                Assert.Contains(logged, e => e.Key == "LevelUp" && e.Value["Level"] == Nation.Level.ToString());
                Assert.Contains(logged, e => e.Key == "ShopIAPFinished" && e.Value["Product"] == "tinyarmy.ruby.480");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", null);
            }
        }

        [Fact]
        public void AGoldPackCostsItsRubiesAndIsRefusedWhenTheyDoNotReach()
        {
            BootReturningPlayer();
            GuiInappProduct goldPack = Tile(OpenShop(), "tinyarmy.gold.1000");
            // Rubies are set to exactly 30. The gold pack takes 20 of them: 30 becomes 10 and gold
            // rises by 1000. A second purchase finds 10 short of 20 and is refused with nothing
            // changed.
            Player.Instance.RemoveRubies(Rubies);
            Player.Instance.AddRubies(30);
            int gold = Gold;

            goldPack.ActionPurchaseClicked();
            Assert.Equal(10, Rubies);
            Assert.Equal(gold + 1000, Gold);
            // Closing the feedback makes the not-enough-currency screen checked below the one the
            // second purchase opened.
            UIFeedbackController.Instance.CloseAllFeedbackScreens();

            goldPack.ActionPurchaseClicked();
            Assert.Equal(10, Rubies);
            Assert.Equal(gold + 1000, Gold);
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
        }

        [Fact]
        public void APotionBoughtFromItsTileIsShownBoughtOrMissingGoldAndItsUseBoostsXp()
        {
            BootReturningPlayer();
            // The scene's XP potion (BuffController.Buffs): 3 a purchase for 100 gold, +20 % XP for 10 minutes.
            Buff potion = BuffController.Instance.GetBuffByID(23);
            // A potion's shop product ID is its buff ID written as a string.
            GuiInappProduct tile = Tile(OpenShop(), potion.Id.ToString());
            // The respawn screen's potion wheel with two buttons.
            var wheel = Screen<ScrollRectSnap>();
            var buttons = new[] { Screen<GuiPotionButton>(null, wheel.transform), Screen<GuiPotionButton>(null, wheel.transform) };
            // The wheel's private button array is replaced with the two buttons created here.
            Set(wheel, "potionButtons", buttons);
            // A skill button of the battle screen dims while the wheel is open.
            var skillButton = Screen<JalraRia.UI.UISkillButton>();
            skillButton.gameObject.SetActive(true);
            wheel.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            // With the wheel open, after 0.5 of loop time the skill button's image must be at half
            // alpha, to two decimals.
            Assert.Equal(0.5f, Get<UnityEngine.UI.Image>(skillButton, "normalImage").color.a, 2);
            // Gold is set to exactly 150. One potion purchase of 100 leaves 50, and the second
            // purchase is refused.
            Nation.RemoveGold(Gold);
            Nation.AddGold(150);
            var boosts = new List<float>();
            BuffController.OnBuffModifierChangedHandler onBoost = (type, value) => boosts.Add(value);
            // The handler is added to a static event and removed in the finally block so it cannot
            // outlive this test.
            BuffController.OnBuffModifierChanged += onBoost;
            try
            {
                tile.ActionPurchaseClicked();
                Assert.Equal(FeedbackScreen.ShopBought, UIFeedbackController.Instance.CurrentFeedbackScreen);
                UIFeedbackController.Instance.CloseAllFeedbackScreens();
                tile.ActionPurchaseClicked();
                Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
                Assert.Equal(50, Gold);
                // The three bought potions appear on the first button. The second button stays
                // empty, with potion ID -1.
                Assert.Equal(3, buttons[0].Amount);
                Assert.Equal(-1, buttons[1].PotionId);

                // Selecting the first button and using the potion drops the count from 3 to 2. It
                // must raise exactly one modifier change, to 1.2, and the active XP effect must
                // become 1.2.
                buttons[0].Clicked();
                BuffController.Instance.UseSelectedPotion();
                Assert.Equal(2, BuffController.Instance.GetPotionAmount(potion.Id));
                Assert.Equal(new[] { 1.2f }, boosts);
                Assert.Equal(1.2f, BuffController.Instance.GetAllActiveBuffEffects().Xp, 3);
            }
            finally
            {
                BuffController.OnBuffModifierChanged -= onBoost;
            }
        }

        [Fact]
        public void TheShopsChestAndDailyTilesShowTheirOffersAndSellThem()
        {
            BootReturningPlayer();
            FeedbackPanel<GuiChestPreview>("ChestPreview");
            // The shop screen with its three chest tiles and four daily offer tiles.
            GameObject panel = Get<GameObject>(MainUIController.Instance, "PanelShopScreen");
            Screen<GuiIabShop>(panel);
            GuiChestOffer[] chests = Enumerable.Range(0, 3).Select(i => Screen<GuiChestOffer>(null, panel.transform)).ToArray();
            GuiDailyOffer[] dailies = Enumerable.Range(0, 4).Select(i => Screen<GuiDailyOffer>(null, panel.transform)).ToArray();
            foreach (GuiChestOffer chest in chests) chest.gameObject.SetActive(true);
            // Rubies are set to exactly 100. The gold chest takes 25, leaving 75. The legions
            // offer takes 20, leaving 55. The paid ruby pack adds 480, making 535. The speed
            // potion takes 30, leaving 505.
            Player.Instance.RemoveRubies(Rubies);
            Player.Instance.AddRubies(100);
            int gold = Gold, potions = BuffController.Instance.GetPotionAmount(20);
            OpenShop();

            // The gold chest for 25 rubies, the XP chest for 25, the power-up chest for 30.
            Assert.Equal(new[] { "25", "25", "30" }, chests.Select(c => Get<Text>(c, "TextPrice").text));
            // The XP chest tile must show its own XP lock sprite.
            Assert.Equal(Get<Sprite>(chests[1], "spriteXpChestLock"), Get<Image>(chests[1], "ImageChestLock").sprite);
            chests[0].ActionBuy();
            Assert.Equal(FeedbackScreen.ChestResult, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(75, Rubies);
            Assert.True(Gold >= gold + 100);
            UIFeedbackController.Instance.CloseAllFeedbackScreens();

            // Unlimited legions for 20 rubies instead of 30, a ruby pack at its store price, the speed
            // potion for 30 rubies instead of 40; no offer wall tile without offers.
            string storePrice = IABController.Instance.GetItemInfo("tinyarmy.ruby.480.sale").LocalizedPriceString;
            Assert.Equal(new[] { "20", storePrice, "30" }, dailies.Take(3).Select(d => Get<Text>(d, "TextPrice").text));
            Assert.Equal(new[] { "Unlimited legions (24 h)", "480 Rubies", "Speed Potion" }, dailies.Take(3).Select(d => Get<Text>(d, "TextName").text));
            // The old price appears only on the two ruby-priced offers and not on the store-priced
            // ruby pack. The fourth daily tile stays hidden when there are no offers.
            Assert.Equal(new[] { true, false, true }, dailies.Take(3).Select(d => Get<GameObject>(d, "goOldPrice").activeSelf));
            Assert.False(dailies[3].gameObject.activeSelf);
            dailies[0].ActionBuy();
            Assert.True(LegionController.Instance.InfiniteLegionsActive());
            Assert.Equal(55, Rubies);
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            // Only the ruby pack goes through the store, so only it needs the paid flag.
            BillingService.TestNextPurchasePaid = true;
            dailies[1].ActionBuy();
            Assert.Equal(535, Rubies);
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            dailies[2].ActionBuy();
            Assert.Equal(505, Rubies);
            // The speed potion, ID 20, is delivered as two potions.
            Assert.Equal(potions + 2, BuffController.Instance.GetPotionAmount(20));
            AssertNoExceptions();
        }

        [Fact]
        public void TheShopsAdChestTilePlaysAVideoAndOpensTheChest()
        {
            // The ad network fills the video that the game asks for at its start, and rewards it.
            RewardBasedVideoAd.TestNextLoadSucceeds = true;
            RewardBasedVideoAd.TestNextReward = new AdMobReward("coins", 1);
            BootReturningPlayer();
            FeedbackPanel<GuiChestPreview>("ChestPreview");
            // The shop screen with its four chest tiles.
            GameObject panel = Get<GameObject>(MainUIController.Instance, "PanelShopScreen");
            Screen<GuiIabShop>(panel);
            // Four chest tiles are built; the one at index 3 is the ad chest.
            GuiChestOffer[] chests = Enumerable.Range(0, 4).Select(i => Screen<GuiChestOffer>(null, panel.transform)).ToArray();
            int gold = Gold, rubies = Rubies;
            OpenShop();

            chests[3].ActionBuy();
            Assert.Equal(FeedbackScreen.ChestResult, UIFeedbackController.Instance.CurrentFeedbackScreen);
            // The ad chest holds 50 to 149 gold or 1 to 3 rubies.
            Assert.True(Gold - gold >= 50 || Rubies - rubies >= 1);
            AssertNoExceptions();
        }

        [Fact]
        public void ARestoreGivesBackOnlyThePackagesNotOwnedHere()
        {
            BootReturningPlayer();
            int rubies = Rubies;

            // The same package is restored twice, and the list is given again before each restore.
            // The rubies must rise by 500 only once, because the second restore finds the package
            // already owned. Owning it also counts as owning its sale variant.
            BillingService.TestRestoredProductIds = new List<string> { "tinyarmy.pack.norrofen" };
            IABController.Instance.RestoreCompletedTransactions();
            BillingService.TestRestoredProductIds = new List<string> { "tinyarmy.pack.norrofen" };
            IABController.Instance.RestoreCompletedTransactions();

            Assert.Equal(rubies + 500, Rubies);
            Assert.True(IABController.Instance.IsOwningPackage("tinyarmy.pack.norrofen.sale"));
        }

        [Fact]
        public void TheShopListsItsCategoriesButNotOwnedPacksOrVideosWithoutAnAd()
        {
            BootReturningPlayer();
            // Restoring the constant XP pack makes it owned, so the shop must not list it.
            BillingService.TestRestoredProductIds = new List<string> { "tinyarmy.pack.constant25xp" };
            IABController.Instance.RestoreCompletedTransactions();
            var shop = Screen<GuiIabShop>(OpenShop());
            // The shop's private prefab and shop-definition fields are filled here. The Packages
            // shop lists the Pack and FreeCoin categories with no filter buttons.
            Set(shop, "InappProductPrefab", Screen<GuiInappProduct>().gameObject);
            Set(shop, "FilterButtonPrefab", Screen<GuiShopCategoryFilterButton>().gameObject);
            Set(shop, "IabShops", new[] { new IabShop { ShopType = Enums.IabShopType.Packages,
                ListedIabCategories = new[] { Enums.IABCategory.Pack, Enums.IABCategory.FreeCoin }, Filter = new Enums.InappShopFilter[0] } });
            shop.gameObject.SetActive(true);

            shop.OpenShop(Enums.IabShopType.Packages, Enums.InappShopFilter.All);

            // Inactive tiles are included. Since no ad is loaded, the listing must hold just the
            // three packs not owned, in this order, and no free-coin video tile.
            IEnumerable<string> listed = Get<GameObject>(shop, "Content").GetComponentsInChildren<GuiInappProduct>(true)
                .Select(tile => Get<string>(tile, "productId"));
            Assert.Equal(new[] { "tinyarmy.pack.norrofen", "tinyarmy.pack.norrofen.sale", "tinyarmy.pack.constant25gold" }, listed);
        }
    }
}
