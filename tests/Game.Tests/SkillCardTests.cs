/*
 * Tests skill cards and the treasure room. BootToMainScreen builds the upgrades screen's part of
 * the UI by hand: Screen adds components, Set fills private fields, and Shown activates objects.
 * OpenTreasureRoom then resets the room's static counters and opens it. The room tests tap a slot,
 * choose single-card mode, run the engine loop through the animations, and check gold, slot states
 * and the won card. The last tests call SkillCardController directly: selection is limited to
 * owned cards and to the number of slots, it survives a restart, and use wears copies down until
 * the card leaves the selection.
 */
using System.Collections.Generic;
using JalraRia;
using JalraRia.ActiveSkills;
using JalraRia.Inapp_Billing;
using JalraRia.UI;
using JalraRia.UI.Feedback;
using JalraRia.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// Job 10: skill cards and the treasure room.
    public class SkillCardTests : MenuTest
    {
        static SkillCardController Cards { get { return SkillCardController.Instance; } }

        /// A player past the tutorial on the main screen, with the menus' feedback panels, the card
        /// mode panel and the upgrades screen as the main UI holds it: the potion page; the skill
        /// card menu with its selection slots and the card that flies to them; the treasure room with
        /// its eight card slots, the bonus slot and the reward animation (its controller, sprite pool
        /// and input blocker are the start's).
        static UIUpgradeScreen BootToMainScreen()
        {
            GameStart.BootPastTutorial();
            MenuPanels();
            FeedbackPanel<UIChooseCardMode>("ChooseCardMode");
            var upgradeScreen = Screen<UIUpgradeScreen>(Get<GameObject>(MainUIController.Instance, "PanelUpgradesScreen"));
            Set(upgradeScreen, "potionsMenu", Screen<GuiShopPotionsMenu>(null, upgradeScreen.transform));
            var menu = Screen<UISkillCardMenu>(null, upgradeScreen.transform);
            Set(upgradeScreen, "skillCardMenu", menu);
            // The menu gets one selected-card slot for each card the controller lets the player
            // select, so the two always agree.
            var selectedSkillCards = new UISkillCard[Cards.GetMaxSelectedSkillCards()];
            for (int i = 0; i < selectedSkillCards.Length; i++) selectedSkillCards[i] = Shown(Screen<UISelectedSkillCard>(null, menu.transform));
            Set(menu, "selectedSkillCards", selectedSkillCards);
            // Adding the component to the prefab object makes the cards the menu spawns carry a
            // flying-card component.
            Screen<UIFlyingSkillCard>(Get<GameObject>(menu, "flyingSkillCardPrefab"));
            var room = Screen<UiTreasureRoom>(null, upgradeScreen.transform);
            Set(upgradeScreen, "treasureRoom", room);
            Set(room, "treasureSlotBonusSkillCard", Slot<UITreasureSlotBonusSkillCard>(room.transform));
            Screen<UISkillCardSlotRewardAnimation>(Get<GameObject>(room, "skillCardRewardAnimationPrefab"));
            // Each of the eight slots goes under the grid, which is where OpenTreasureRoom looks
            // for them.
            for (int i = 0; i < 8; i++) Slot<UITreasureSlotSkillCard>(Get<GameObject>(room, "gridContent").transform);
            return upgradeScreen;
        }

        /// The treasure room's slots, once the room is open.
        static UITreasureSlotSkillCard[] OpenTreasureRoom(UIUpgradeScreen upgradeScreen)
        {
            // The room's purchase counters are static: a fresh player's, as a new save game has them.
            TreasureRoomController.ResetOnGameStart();
            // A bonus probability of 0 means no bonus card, and zero purchases mean the first
            // card's price.
            TreasureRoomController.LoadValues(new JSONObject("{\"BonusItemProbability\": 0, \"SkillCardsPurchased\": 0}"));
            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.TreasureChamber);
            // One frame lets the opened room set up its slots before they are read. Only active
            // slots are returned, and Slot activates each one.
            EngineLoop.Frame();
            return Get<GameObject>(Get<UiTreasureRoom>(upgradeScreen, "treasureRoom"), "gridContent").GetComponentsInChildren<UITreasureSlotSkillCard>();
        }

        /// <summary>
        /// Creates an active slot of the given type. Each of its three overlay objects (price, gift
        /// and video) gets an active stroke animation.
        /// </summary>
        static T Slot<T>(Transform parent) where T : UITreasureSlotSkillCard
        {
            var slot = Screen<T>(null, parent);
            foreach (string overlay in new[] { "treasureSlotSkillCardPriceObject", "treasureSlotSkillCardGiftObject", "treasureSlotSkillCardVideoObject" })
                Screen<UIStrokeAnimation>(Get<GameObject>(slot, overlay)).gameObject.SetActive(true);
            return Shown(slot);
        }

        /// <summary>
        /// Activates the component's object and returns the same component, so creation and
        /// activation fit in one expression.
        /// </summary>
        static T Shown<T>(T screen) where T : MonoBehaviour
        {
            screen.gameObject.SetActive(true);
            return screen;
        }

        /// The card mode panel answers the treasure room's first question: single cards.
        static void ChooseSingleCards()
        {
            Assert.Equal(FeedbackScreen.ChooseCardMode, UIFeedbackController.Instance.CurrentFeedbackScreen);
            // The panel's answer false picks single cards.
            Get<GameObject>(UIFeedbackController.Instance, "ChooseCardMode").GetComponent<UIChooseCardMode>().ActionChooseCardMode(false);
        }

        [Fact]
        public void TheTreasureRoomSellsACardForGoldAndPaysOutWhatItShows()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            Random.InitState(3); // the card drawn: a skill card, and no bonus card
            UITreasureSlotSkillCard[] slots = OpenTreasureRoom(upgradeScreen);

            // The tap alone takes no gold. The price of 100 is paid only after single cards are
            // chosen (500 becomes 400), and the next card then costs 150.
            slots[0].ActionOnTreasureSlotSkillCardClicked();
            Assert.Equal(500, (int)Nation.Gold);
            ChooseSingleCards();
            Assert.Equal(400, (int)Nation.Gold);
            // Three of loop time let the card's reveal play out before its content is read.
            EngineLoop.Run(3f);

            ChestContent won = slots[0].SlotData.ChestContent;
            Assert.Equal(TreasureChestState.Opened, slots[0].SlotData.State);
            Assert.Equal(RewardType.Skill, won.Type);
            Assert.Equal(1, Cards.GetSkillDataById(int.Parse(won.ProductID)).Amount);
            // Only the bought slot opens; the next one stays locked.
            Assert.Equal(TreasureChestState.Locked, slots[1].SlotData.State);
            Assert.Equal(150, TreasureRoomController.GetCurrentSkillCardPrice());
            AssertNoExceptions();
        }

        /// A bonus card won while the hero tutorial runs, past the main tutorial, leaves the room
        /// open to taps.
        [Fact]
        public void ABonusCardWonDuringTheHeroTutorialLeavesTheTreasureRoomOpen()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            // The room's tutorial overlay is added and the hero tutorial flag is set, without the
            // main tutorial.
            var tutorial = Shown(Screen<UITutorialTreasureRoom>(null, Get<UiTreasureRoom>(upgradeScreen, "treasureRoom").transform));
            TutorialController.Instance.IsPlayingHeroTutorial = true;
            UITreasureSlotSkillCard[] slots = OpenTreasureRoom(upgradeScreen);
            // This load comes after OpenTreasureRoom, replacing its zero bonus probability with 1,
            // so a bonus card is certain.
            TreasureRoomController.LoadValues(new JSONObject("{\"BonusItemProbability\": 1, \"SkillCardsPurchased\": 0}"));

            slots[0].ActionOnTreasureSlotSkillCardClicked();
            ChooseSingleCards();
            // Eight of loop time cover the card and bonus animations. After them the tutorial's
            // whole-screen blocker must be off.
            EngineLoop.Run(8f);
            Assert.False(Get<GameObject>(tutorial, "wholeScreenBlocker").activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void AChestWonInAMatchOpensFreeAndTheNextCardNeedsGoldThePlayerHas()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            // A chest won in a match fills the first slot, which must be ready to open.
            TreasureChestController.Instance.GetNewChest(true, false);
            UITreasureSlotSkillCard[] slots = OpenTreasureRoom(upgradeScreen);
            Assert.Equal(TreasureChestState.ReadyToOpen, slots[0].SlotData.State);

            slots[0].ActionOnTreasureSlotSkillCardClicked();
            ChooseSingleCards();
            EngineLoop.Run(3f);
            ChestContent won = slots[0].SlotData.ChestContent;
            Assert.Equal(TreasureChestState.Opened, slots[0].SlotData.State);
            // Opening the chest costs nothing, so gold is 500 plus whatever gold it held, and the
            // purchase counter stays 0.
            Assert.Equal(500 + (won.Type == RewardType.Gold ? won.RndValue : 0), (int)Nation.Gold);
            Assert.Equal(0, TreasureRoomController.SkillCardsPurchased);

            // Gold is cut to exactly 50, which must not be enough for the next card.
            Nation.RemoveGold(Nation.Gold - 50);
            // The card mode was asked once: the next slot goes straight to its purchase.
            slots[1].ActionOnTreasureSlotSkillCardClicked();
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(TreasureChestState.Locked, slots[1].SlotData.State);
            Assert.Equal(50, (int)Nation.Gold);
            AssertNoExceptions();
        }

        [Fact]
        public void TheMainScreensSkillCardAndHeroButtonsOpenTheirPages()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            GuiHeroMenu heroMenu = HeroScreen();
            // The main screen gets two selected-skill slots before it is shown.
            var mainScreen = Screen<UIMainScreen>(null, Get<GameObject>(MainUIController.Instance, "PanelMainScreen").transform);
            Set(mainScreen, "selectedSkill1", Shown(Screen<UISelectedSkillCard>(null, mainScreen.transform)));
            Set(mainScreen, "selectedSkill2", Shown(Screen<UISelectedSkillCard>(null, mainScreen.transform)));
            Shown(mainScreen);

            // The skills button opens the skill card menu page inside the upgrades screen, hiding
            // both the treasure room and the main screen.
            mainScreen.ActionOpenSkills();
            Assert.Equal(GameScreen.SkillCardMenu, MainUIController.Instance.CurrentGameScreen);
            Assert.True(Get<UISkillCardMenu>(upgradeScreen, "skillCardMenu").gameObject.activeInHierarchy);
            Assert.False(Get<UiTreasureRoom>(upgradeScreen, "treasureRoom").gameObject.activeInHierarchy);
            Assert.False(mainScreen.gameObject.activeInHierarchy);

            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            // The heroes button opens the hero menu and hides the upgrades screen.
            mainScreen.ActionOpenHeroes();
            Assert.Equal(GameScreen.Hero, MainUIController.Instance.CurrentGameScreen);
            Assert.True(heroMenu.gameObject.activeInHierarchy);
            Assert.False(upgradeScreen.gameObject.activeInHierarchy);
            AssertNoExceptions();
        }

        [Fact]
        public void TheUpgradesScreensTreasureRoomTabOpensTheTreasureRoom()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            // The upgrades screen starts on the potions page, so the tab must switch the page and
            // hide the potions menu.
            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.Potions);

            upgradeScreen.ActionShowTreasureRoom(true);

            Assert.Equal(GameScreen.TreasureChamber, MainUIController.Instance.CurrentGameScreen);
            Assert.True(Get<UiTreasureRoom>(upgradeScreen, "treasureRoom").gameObject.activeInHierarchy);
            Assert.False(Get<GuiShopPotionsMenu>(upgradeScreen, "potionsMenu").gameObject.activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void PlayWithAFreeCardSlotInTheTreasureRoomAsksAndItsEquipOpensTheSkillCardMenu()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            var notFullyEquiped = Screen<UINotFullyEquiped>();
            // The main UI's private not-fully-equipped panel is set to the one created here.
            Set(MainUIController.Instance, "notFullyEquipedPanel", notFullyEquiped);
            OpenTreasureRoom(upgradeScreen);

            // Selection slots are free, so play must show the not-fully-equipped panel. Its equip
            // button then goes to the skill card menu and closes the panel.
            Get<UiTreasureRoom>(upgradeScreen, "treasureRoom").ActionPlay();
            Assert.True(notFullyEquiped.gameObject.activeSelf);
            notFullyEquiped.ActionEquip();

            Assert.Equal(GameScreen.SkillCardMenu, MainUIController.Instance.CurrentGameScreen);
            Assert.True(Get<UISkillCardMenu>(upgradeScreen, "skillCardMenu").gameObject.activeInHierarchy);
            Assert.False(Get<UiTreasureRoom>(upgradeScreen, "treasureRoom").gameObject.activeInHierarchy);
            Assert.False(notFullyEquiped.gameObject.activeSelf);
            EngineLoop.Run(1f);
            // A second of loop time later no Photon room has been joined, so play did not start a
            // match.
            Assert.False(PhotonNetwork.inRoom);
            AssertNoExceptions();
        }

        [Fact]
        public void ACardTappedInTheSkillCardMenuGoesIntoTheSelectionThroughItsPanel()
        {
            UIUpgradeScreen upgradeScreen = BootToMainScreen();
            var panel = FeedbackPanel<UIGambleOrUseSkillCard>("GambleOrUseSkillCard");
            var gambleCard = Shown(Screen<UIGambleSkillCard>(null, panel.transform));
            Set(panel, "gambleSkillCard", gambleCard);
            // One copy of card 1 goes into the inventory, and the inventory tile is bound to that
            // card's data.
            Cards.AddSkillCardToInventory(1, 1, false);
            var menu = Get<UISkillCardMenu>(upgradeScreen, "skillCardMenu");
            var ownedCard = Screen<UISkillCard>(null, Get<GameObject>(menu, "inventoryContent").transform);
            Set(ownedCard, "activeSkillData", Cards.GetSkillDataById(1));
            Shown(ownedCard);
            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.SkillCardMenu);

            // Tapping the card opens the gamble-or-use panel showing card 1. The selection stays
            // empty until the use button is pressed.
            ownedCard.ActionAddSkill();
            Assert.Equal(FeedbackScreen.GambleOrUseSkillCard, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(1, gambleCard.GetCurrentActiveSkillId());
            Assert.Empty(Cards.GetCurrentSelectedSkillIds());
            panel.ActionUseSkillCard();

            Assert.Equal(FeedbackScreen.None, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal(new[] { 1 }, Cards.GetCurrentSelectedSkillIds());
            // One of loop time lets the first selected slot show the card.
            EngineLoop.Run(1f);
            Assert.Equal(1, Get<UISkillCard[]>(menu, "selectedSkillCards")[0].GetCurrentActiveSkillId());
            AssertNoExceptions();
        }

        [Fact]
        public void OnlyOwnedCardsAreSelectedUpToTheSlotsAndTheSelectionIsSaved()
        {
            BootReturningPlayer();
            // Cards 1 to 4 are owned and card 5 is not, so 5 is refused. Cards 1 to 3 fill every
            // slot, so 4 is refused too.
            for (int id = 1; id <= 4; id++) Cards.AddSkillCardToInventory(id, 1, false);

            Assert.False(Cards.AddSkillToSelection(5));
            Assert.True(Cards.AddSkillToSelection(1));
            Assert.True(Cards.AddSkillToSelection(2));
            Assert.True(Cards.AddSkillToSelection(3));
            Assert.False(Cards.AddSkillToSelection(4));

            // After the restart the selection must still be 1, 2 and 3, and card 4's copy must
            // still be in the inventory.
            EngineLoop.Reset();
            BootReturningPlayer();
            Assert.Equal(new[] { 1, 2, 3 }, Cards.GetCurrentSelectedSkillIds());
            Assert.Equal(1, Cards.GetSkillDataById(4).Amount);
        }

        [Fact]
        public void UseWearsACardDownAndItsLastBrokenCopyLeavesTheSelection()
        {
            BootReturningPlayer();
            Cards.AddSkillCardToInventory(1, 2, false);
            Cards.AddSkillToSelection(1);
            ActiveSkillData card = Cards.GetSkillDataById(1);

            // Ten uses break one copy: 2 copies become 1, health returns to its maximum and the
            // card stays selected. Ten more break the last copy and the card leaves the selection.
            for (int use = 0; use < 10; use++) Cards.ReduceSkillHealth(1);
            Assert.Equal(1, card.Amount);
            Assert.Equal(card.MaxHealth, card.Health);
            Assert.True(Cards.IsSkillCardSelected(card));

            for (int use = 0; use < 10; use++) Cards.ReduceSkillHealth(1);
            Assert.Equal(0, card.Amount);
            Assert.False(Cards.IsSkillCardSelected(card));
        }

        [Fact]
        public void ABrokenCardIsReportedWhileItStillHoldsItsSlotForTheBreakEffect()
        {
            BootReturningPlayer();
            Cards.AddSkillCardToInventory(1, 1, false);
            Cards.AddSkillToSelection(1);
            bool heldItsSlot = false;
            // The handler records whether the broken card's type is still selected while the event
            // runs. The test expects true there, and the card unselected afterwards.
            SkillCardController.OnSkillCardBrokenHandler broken = data => heldItsSlot = Cards.GetCurrentSelectedSkillTypes().Contains(data.SkillType);
            SkillCardController.OnSkillCardBroken += broken;
            try { for (int use = 0; use < 10; use++) Cards.ReduceSkillHealth(1); }
            finally { SkillCardController.OnSkillCardBroken -= broken; }

            Assert.True(heldItsSlot);
            Assert.False(Cards.IsSkillCardSelected(Cards.GetSkillDataById(1)));
        }
    }
}
