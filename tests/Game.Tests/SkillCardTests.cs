using System.Collections.Generic;
using JalraRia;
using JalraRia.ActiveSkills;
using JalraRia.Inapp_Billing;
using JalraRia.UI;
using JalraRia.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// Job 10: skill cards and the treasure room.
    public class SkillCardTests : MenuTest
    {
        static SkillCardController Cards { get { return SkillCardController.Instance; } }

        /// The treasure room as the upgrades screen holds it: the eight card slots and the bonus slot
        /// and the reward animation (its controller, sprite pool and input blocker are the start's).
        static UITreasureSlotSkillCard[] OpenTreasureRoom()
        {
            // The room's purchase counters are static: a fresh player's, as a new save game has them.
            TreasureRoomController.ResetOnGameStart();
            TreasureRoomController.LoadValues(new JSONObject("{\"BonusItemProbability\": 0, \"SkillCardsPurchased\": 0}"));
            var upgradeScreen = Screen<UIUpgradeScreen>();
            var room = Screen<UiTreasureRoom>(null, upgradeScreen.transform);
            Set(upgradeScreen, "treasureRoom", room);
            Set(room, "treasureSlotBonusSkillCard", Slot<UITreasureSlotBonusSkillCard>(room.transform));
            Screen<UISkillCardSlotRewardAnimation>(Get<GameObject>(room, "skillCardRewardAnimationPrefab"));
            var slots = new UITreasureSlotSkillCard[8];
            for (int i = 0; i < slots.Length; i++) slots[i] = Slot<UITreasureSlotSkillCard>(Get<GameObject>(room, "gridContent").transform);
            room.gameObject.SetActive(true);
            upgradeScreen.gameObject.SetActive(true);
            EngineLoop.Frame();
            return slots;
        }

        static T Slot<T>(Transform parent) where T : UITreasureSlotSkillCard
        {
            var slot = Screen<T>(null, parent);
            foreach (string overlay in new[] { "treasureSlotSkillCardPriceObject", "treasureSlotSkillCardGiftObject", "treasureSlotSkillCardVideoObject" })
                Screen<UIStrokeAnimation>(Get<GameObject>(slot, overlay)).gameObject.SetActive(true);
            slot.gameObject.SetActive(true);
            return slot;
        }

        /// The card mode panel (not in the project) answers the treasure room's question: single cards.
        static void ChooseSingleCards()
        {
            TreasureRoomController.UserHasSeenDoubleCardRequest = true;
            TreasureRoomController.SetDoubleCardMode(false);
            TreasureRoomController.ContinueLastStartedSkillCardSlotAction();
        }

        [Fact]
        public void TheTreasureRoomSellsACardForGoldAndPaysOutWhatItShows()
        {
            BootReturningPlayer();
            Random.InitState(3); // the card drawn: a skill card, and no bonus card
            UITreasureSlotSkillCard[] slots = OpenTreasureRoom();

            slots[0].ActionOnTreasureSlotSkillCardClicked();
            Assert.Equal(FeedbackScreen.ChooseCardMode, UIFeedbackController.Instance.CurrentFeedbackScreen);
            ChooseSingleCards();
            Assert.Equal(400, (int)Nation.Gold);
            EngineLoop.Run(3f);

            ChestContent won = slots[0].SlotData.ChestContent;
            Assert.Equal(TreasureChestState.Opened, slots[0].SlotData.State);
            Assert.Equal(RewardType.Skill, won.Type);
            Assert.Equal(1, Cards.GetSkillDataById(int.Parse(won.ProductID)).Amount);
            Assert.Equal(TreasureChestState.Locked, slots[1].SlotData.State);
            Assert.Equal(150, TreasureRoomController.GetCurrentSkillCardPrice());
            AssertNoExceptions();
        }

        [Fact]
        public void AChestWonInAMatchOpensFreeAndTheNextCardNeedsGoldThePlayerHas()
        {
            BootReturningPlayer();
            TreasureChestController.Instance.GetNewChest(true, false);
            UITreasureSlotSkillCard[] slots = OpenTreasureRoom();
            Assert.Equal(TreasureChestState.ReadyToOpen, slots[0].SlotData.State);

            slots[0].ActionOnTreasureSlotSkillCardClicked();
            ChooseSingleCards();
            EngineLoop.Run(3f);
            ChestContent won = slots[0].SlotData.ChestContent;
            Assert.Equal(TreasureChestState.Opened, slots[0].SlotData.State);
            Assert.Equal(500 + (won.Type == RewardType.Gold ? won.RndValue : 0), (int)Nation.Gold);
            Assert.Equal(0, TreasureRoomController.SkillCardsPurchased);

            Nation.RemoveGold(Nation.Gold - 50);
            slots[1].ActionOnTreasureSlotSkillCardClicked();
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(TreasureChestState.Locked, slots[1].SlotData.State);
            Assert.Equal(50, (int)Nation.Gold);
            AssertNoExceptions();
        }

        [Fact]
        public void OnlyOwnedCardsAreSelectedUpToTheSlotsAndTheSelectionIsSaved()
        {
            BootReturningPlayer();
            for (int id = 1; id <= 4; id++) Cards.AddSkillCardToInventory(id, 1, false);

            Assert.False(Cards.AddSkillToSelection(5));
            Assert.True(Cards.AddSkillToSelection(1));
            Assert.True(Cards.AddSkillToSelection(2));
            Assert.True(Cards.AddSkillToSelection(3));
            Assert.False(Cards.AddSkillToSelection(4));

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
            SkillCardController.OnSkillCardBrokenHandler broken = data => heldItsSlot = Cards.GetCurrentSelectedSkillTypes().Contains(data.SkillType);
            SkillCardController.OnSkillCardBroken += broken;
            try { for (int use = 0; use < 10; use++) Cards.ReduceSkillHealth(1); }
            finally { SkillCardController.OnSkillCardBroken -= broken; }

            Assert.True(heldItsSlot);
            Assert.False(Cards.IsSkillCardSelected(Cards.GetSkillDataById(1)));
        }
    }
}
