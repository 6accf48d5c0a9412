/*
 * Keeps the treasure room's static state: eight skill-card slot records built from the chest
 * controller's list, one separate bonus slot, the purchase count that sets the gold price, and the
 * chance of winning a bonus card. Player taps and video-ad rewards are routed to gold purchase,
 * video purchase or opening, and each step is reported to listeners through the static events.
 * LoadAvailableChestsForUi must run before slot lookups, because the lookups read only the list it
 * builds. While the player has not yet seen the card-mode request, an action stops at the
 * ChooseCardMode screen, and its slot and kind are kept in CurrentSlotAction so that
 * ContinueLastStartedSkillCardSlotAction can replay it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JalraRia.Inapp_Billing;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using JalraRia.UI;
using UnityEngine;

#endregion

namespace JalraRia
{
    /// <summary>
    /// Nearly all state is static, so every instance shares it. An instance is needed only to hook
    /// the tap and video-reward events while it is enabled.
    /// </summary>
    public class TreasureRoomController : MonoBehaviour
    {
        public delegate void OnBonusCardWonHandler(TreasureChest chest);

        public delegate void OnBonusItemProbabilityChangedHandler();

        public delegate void OnSkillCardPurchasedHandler(int slotIndex);

        public delegate void OnSkillCardSlotOpenedHandler(SkillCardSlotData skillCardSlotData, bool isPurchase);

        public delegate void OnSkillCardSlotUpdatedHandler(SkillCardSlotData newStateData, bool isAfterPurchase);

        public delegate void OnTreasureRoomCardModeChangedHandler(bool isDoubleCardMode);

        /// <summary>
        /// Pairs a slot id with the interaction started on it, so that an action interrupted by the
        /// card-mode screen can be replayed.
        /// </summary>
        public struct SlotAction
        {
            public int SlotId;
            public SlotInteraction Interaction;
        }

        public enum SlotInteraction
        {
            GoldPurchase,
            Opening,
            VideoPurchase,
            None
        }

        public const float BonusItemProgressAnimationDuration = 0.5f;

        public const float BonusItemProgressScaleAnimationDuration = 0.3f;

        /// <summary>
        /// Assigning this directly changes only the flag. SetDoubleCardMode also updates the slot
        /// records and raises OnTreasureRoomCardModeChanged.
        /// </summary>
        public static bool IsDoubleCardMode = false;

        /// <summary>
        /// While this is false, gold and video purchases stop at the ChooseCardMode screen, and so
        /// does opening outside the tutorial.
        /// </summary>
        public static bool UserHasSeenDoubleCardRequest = false;

        /// <summary>
        /// Used as the price-tier index. Video purchases never increase it, and ResetOnGameStart
        /// sets it back to zero.
        /// </summary>
        private static int _skillCardsPurchased;

        private static float _bonusItemProbability;

        private static bool _videoCardAvailable;

        /// <summary>
        /// Before any action starts, this holds the default struct: SlotId 0 and GoldPurchase,
        /// which is the enum's zero value.
        /// </summary>
        private static SlotAction _currentSlotAction;

        private static SlotAction _lastSlotAction;

        private const int NumberOfSkillcardSlots = 8;

        /// <summary>
        /// Rebuilt in slot order by LoadAvailableChestsForUi, so a record's list index equals its
        /// SlotId.
        /// </summary>
        private static List<SkillCardSlotData> skillCardSlotStates = new List<SkillCardSlotData>();

        /// <summary>
        /// Id 99 lies outside the 0–7 slot range and this record is never put in the list, so both
        /// lookups check it first.
        /// </summary>
        private static SkillCardSlotData bonusSkillCardSlotData = new SkillCardSlotData
        {
            SlotId = 99,
            State = TreasureChestState.Empty
        };

        /// <summary>
        /// A value of -1 means no video-card ad is pending. VideoPurchaseLockedChest sets it when
        /// the ad starts, and the reward handler clears it.
        /// </summary>
        private static int currentlyPlayingVideoCardSlotId = -1;

        public static event OnBonusItemProbabilityChangedHandler OnBonusItemProbabilityChanged;

        public static event OnBonusCardWonHandler OnBonusItemWon;

        public static event OnTreasureRoomCardModeChangedHandler OnTreasureRoomCardModeChanged;

        public static event OnSkillCardPurchasedHandler OnSkillCardPurchased;

        public static event OnSkillCardSlotUpdatedHandler OnSkillCardSlotUpdated;

        public static event OnSkillCardSlotOpenedHandler OnSkillCardSlotOpened;

        public static SlotAction CurrentSlotAction
        {
            get { return _currentSlotAction; }
            // The previous action is moved into LastSlotAction first. For example, a gold purchase
            // sets GoldPurchase, then OpenLockedChest sets Opening, which leaves GoldPurchase in
            // LastSlotAction.
            private set
            {
                LastSlotAction = _currentSlotAction;
                _currentSlotAction = value;
            }
        }

        public static SlotAction LastSlotAction
        {
            get { return _lastSlotAction; }
            private set { _lastSlotAction = value; }
        }

        /// <summary>
        /// Each enable adds one subscription and each disable removes it, so re-enabling does not
        /// make the handlers run twice.
        /// </summary>
        private void OnEnable()
        {
            UITreasureSlotSkillCard.OnTreasureSlotSkillCardSelected += HandleOnTreasureSlotSkillCardSelected;
            IABController.OnVideoRewardAvailable += HandleOnVideoRewardAvailable;
        }

        private void OnDisable()
        {
            UITreasureSlotSkillCard.OnTreasureSlotSkillCardSelected -= HandleOnTreasureSlotSkillCardSelected;
            IABController.OnVideoRewardAvailable -= HandleOnVideoRewardAvailable;
        }

        public static void LoadAvailableChestsForUi()
        {
            // The list is cleared first, so IsAllCardsOpened inside the loop below sees only the
            // slots rebuilt so far.
            skillCardSlotStates.Clear();

            var treasureChestController = TreasureChestController.Instance;

            var stateFilter =
                new List<TreasureChestState>
                {
                    TreasureChestState.Locked,
                    TreasureChestState.Empty
                };

            // Locked and empty chests are dropped so that those slots can be made again as fresh
            // placeholders.
            treasureChestController.RemoveChestsWithState(stateFilter);
            TreasureChestController.Instance.TrimChestsToSize(NumberOfSkillcardSlots);

            var availableChestForUi = TreasureChestController.Instance.GetAvailableChest();
            var videoSkillCardAdded = false;
            var purchaseCardAdded = false;

            // Add the locked chests to the SkillCardSlot data
            for (var slotId = 0; slotId < NumberOfSkillcardSlots; slotId++)
            {
                SkillCardSlotData slotState;

                // A slot backed by a chest copies that chest's state and double flag.
                if (slotId < availableChestForUi.Count)
                {
                    var chest = availableChestForUi[slotId];

                    slotState = new SkillCardSlotData
                    {
                        State = chest.State,
                        SlotId = slotId,
                        Chest = chest,
                        IsDoubleCard = chest.IsDoubleChest
                    };
                }
                else
                {
                    // slot is locked or empty
                    var showNeedKeys = IsAllCardsOpened() && !purchaseCardAdded;

                    slotState = new SkillCardSlotData
                    {
                        State = showNeedKeys ? TreasureChestState.Locked : TreasureChestState.Empty,
                        SlotId = slotId,
                        Chest = null,
                        IsDoubleCard = IsDoubleCardMode,
                        IsPurchasable = !purchaseCardAdded
                    };

                    // Show Video card if there is not already a video card
                    if (VideoCardAvailable && !videoSkillCardAdded)
                    {
                        slotState.IsVideoCard = true;
                        videoSkillCardAdded = true;
                    }
                    else
                    {
                        purchaseCardAdded = true;
                    }
                }
                skillCardSlotStates.Add(slotState);
                // Listeners get every slot, chest slots included, with isAfterPurchase set to
                // false.
                if (OnSkillCardSlotUpdated != null) OnSkillCardSlotUpdated(slotState, false);
            }
        }

        public static void ResetBonusItemProbability()
        {
            // The chance restarts at one random increment rather than zero, and the setter raises
            // OnBonusItemProbabilityChanged.
            BonusItemProbability = GetRandomBonusCardProbabilityIncrease();
        }

        /// <summary>
        /// Lets the reset be run from the component's context menu in the Unity editor.
        /// </summary>
        [ContextMenu("OnGameStart Reset")]
        private void TestOnGameStartReset()
        {
            ResetOnGameStart();
        }

        /// <summary>
        /// Leaves the slot list and the bonus chance untouched. Setting VideoCardAvailable here
        /// changes only the stored flag, because the getter still requires a ready ad outside the
        /// editor.
        /// </summary>
        public static void ResetOnGameStart()
        {
            ResetPurchasedCardAmount();

            IsDoubleCardMode = false;
            UserHasSeenDoubleCardRequest = false;
            VideoCardAvailable = true;
        }

        /// <summary>
        /// The purchase count selects the tier, clamped to the last one. With tiers [100, 200, 300]
        /// and 5 purchases, the index becomes 2 and the price is 300. With no tiers defined, the
        /// price is 150.
        /// </summary>
        public static int GetCurrentSkillCardPrice()
        {
            var priceTierIndex = SkillCardsPurchased;
            if (Balancing.Instance.PurchaseSkillCardTiers.Count == 0)
            {
                DebugController.LogWarning("No SkillCard-Purchase Tiers defined in Balancing using default value!");
                return 150;
            }
            if (priceTierIndex >= Balancing.Instance.PurchaseSkillCardTiers.Count)
            {
                priceTierIndex = Balancing.Instance.PurchaseSkillCardTiers.Count - 1;
            }

            return Balancing.Instance.PurchaseSkillCardTiers[priceTierIndex];
        }

        #region static properties and their loading

        public static float BonusItemProbability
        {
            get { return _bonusItemProbability; }
            // OnBonusItemProbabilityChanged is raised on every assignment, even when the value
            // does not change.
            private set
            {
                _bonusItemProbability = value;
                if (OnBonusItemProbabilityChanged != null) OnBonusItemProbabilityChanged();
            }
        }

        public static int SkillCardsPurchased
        {
            get { return _skillCardsPurchased; }
            private set { _skillCardsPurchased = value; }
        }

        public static bool VideoCardAvailable
        {
            get
            {
                // Outside the editor, a missing AdsController or an ad that is not ready makes
                // this false whatever the stored flag says. In the editor, only the flag counts.
                if (!Application.isEditor)
                {
                    if (AdsController.Instance == null || !AdsController.Instance.IsRewardedVideoReady())
                    {
                        return false;
                    }
                }
                return _videoCardAvailable;
            }
            private set
            {
                _videoCardAvailable = value;
            }
        }

        public static void LoadValues(JSONObject skillCardSaveJson)
        {
            // Writes the backing fields directly, bypassing the setters, so no change event is
            // raised and no clamp is applied. A null argument leaves all three values as they
            // were.
            if (skillCardSaveJson != null)
            {
                skillCardSaveJson.GetField(out _bonusItemProbability, "BonusItemProbability",
                    GetRandomBonusCardProbabilityIncrease());
                skillCardSaveJson.GetField(out _skillCardsPurchased, "SkillCardsPurchased", 0);
                skillCardSaveJson.GetField(out _videoCardAvailable, "VideoCardAvailable", true);
            }
        }

        #endregion

        /// <summary>
        /// Replays the stored action on its slot, for example after the player picks a card mode.
        /// Each replayed call sets CurrentSlotAction again, so LastSlotAction ends up holding the
        /// same action. An unknown slot id does nothing beyond the lookup's warning.
        /// </summary>
        public static void ContinueLastStartedSkillCardSlotAction()
        {
            var skillCard = GetSkillCardSlotStateById(CurrentSlotAction.SlotId);

            switch (CurrentSlotAction.Interaction)
            {
                case SlotInteraction.GoldPurchase:
                    if (skillCard != null) GoldPurchaseLockedChest(skillCard);
                    break;
                case SlotInteraction.VideoPurchase:
                    if (skillCard != null) VideoPurchaseLockedChest(skillCard);
                    break;
                case SlotInteraction.Opening:
                    if (skillCard != null) OpenLockedChest(skillCard);
                    break;
                default:
                    DebugController.LogWarning("Unknown SlotInteraction-Type of ' " + CurrentSlotAction.Interaction +
                                               "' unable to continue last SlotAction!");
                    break;
            }
        }

        /// <summary>
        /// Returns whether a bonus card was won. In the tutorial the bonus is always given, and the
        /// count and the chance are left alone.
        /// </summary>
        public static bool IncSkillCardPurchasedCounterAfterPurchase()
        {
            if (TutorialController.Instance.IsInTutorial)
            {
                GiveBonusCard();
                return true;
            }

            // Once a purchase has gone through OpenLockedChest, its kind sits in LastSlotAction.
            // Video purchases therefore skip this step and do not advance the price tier.
            if (LastSlotAction.Interaction != SlotInteraction.VideoPurchase)
            {
                SkillCardsPurchased++;
            }

            // The chance only grows here and is not reset on a win. For example, 0.9 plus an
            // increment of 0.2 is clamped to 1.
            BonusItemProbability = Mathf.Clamp(
                BonusItemProbability + GetRandomBonusCardProbabilityIncrease(), 0f, 1f);

            var bonusCardWon = CheckBonusCardWon();
            if (bonusCardWon)
            {
                GiveBonusCard();
            }

            return bonusCardWon;
        }

        /// <summary>
        /// Turns the first Empty slot into a purchasable Locked card in the current card mode, and
        /// does nothing when there is no Empty slot.
        /// </summary>
        public static void SetNextCardForPurchase()
        {
            var index = GetIndexOfNextPurchasableCard();
            if (index == -1)
                return;

            var slotState = skillCardSlotStates[index];
            slotState.IsPurchasable = true;

            slotState.State = TreasureChestState.Locked;
            slotState.IsDoubleCard = IsDoubleCardMode;

            if (OnSkillCardSlotUpdated != null) OnSkillCardSlotUpdated(slotState, true);

            // When the new card is a video card and not the last slot, the following slot also
            // becomes purchasable, so a gold card is offered next to it.
            if (slotState.isVideoCard && index < (skillCardSlotStates.Count - 1))
            {
                var slotStateNext = skillCardSlotStates[(index + 1)];

                slotStateNext.IsPurchasable = true;

                slotStateNext.State = TreasureChestState.Locked;
                slotStateNext.IsDoubleCard = IsDoubleCardMode;

                if (OnSkillCardSlotUpdated != null) OnSkillCardSlotUpdated(slotStateNext, true);
            }
        }

        /// <summary>
        /// Because list index equals SlotId, the returned index is also the slot id. Returns -1
        /// when no slot is Empty.
        /// </summary>
        private static int GetIndexOfNextPurchasableCard()
        {
            for (var index = 0; index < skillCardSlotStates.Count; index++)
            {
                var slotState = skillCardSlotStates[index];
                if (slotState.State == TreasureChestState.Empty)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Video cards are skipped. Locked, Empty and Opened slots all count as opened, and an
        /// empty list gives true.
        /// </summary>
        public static bool IsAllCardsOpened()
        {
            for (var index = 0; index < skillCardSlotStates.Count; index++)
            {
                var slotState = skillCardSlotStates[index];
                if (slotState.isVideoCard)
                {
                    continue;
                }

                if (slotState.State == TreasureChestState.ReadyToOpen)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only if some slot that is not a video card is purchasable.
        /// </summary>
        public static bool IsPurchasableCardDefined()
        {
            for (var index = 0; index < skillCardSlotStates.Count; index++)
            {
                var slotState = skillCardSlotStates[index];
                if (slotState.isVideoCard)
                {
                    continue;
                }

                if (slotState.IsPurchasable)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null without logging when the id is unknown, unlike the private lookup below,
        /// which logs a warning.
        /// </summary>
        public static SkillCardSlotData GetSlotStateById(int skillSlotId)
        {
            if (skillSlotId == bonusSkillCardSlotData.SlotId)
                return bonusSkillCardSlotData;

            return skillCardSlotStates.FirstOrDefault(skillCardSlotState => skillCardSlotState.SlotId == skillSlotId);
        }

        private static SkillCardSlotData GetSkillCardSlotStateById(int slotId)
        {
            if (bonusSkillCardSlotData != null && bonusSkillCardSlotData.SlotId == slotId)
            {
                return bonusSkillCardSlotData;
            }

            foreach (var skillCardSlotState in skillCardSlotStates)
            {
                if (skillCardSlotState.SlotId == slotId)
                {
                    return skillCardSlotState;
                }
            }

            DebugController.LogWarning("Unable to locate SkillCardSlotState with SlotId of " +
                              slotId);
            return null;
        }

        public static void SetDoubleCardMode(bool isDoubleCard)
        {
            // Slot flags change without OnSkillCardSlotUpdated. Listeners hear only the single
            // mode-change event, which is raised after every flag is set.
            IsDoubleCardMode = isDoubleCard;
            foreach (var skillCardSlotState in skillCardSlotStates)
            {
                // The new card mode applies to ready, purchasable and video cards; single mode
                // clears the flag, since a slot's own flag alone makes it pay twice.
                skillCardSlotState.IsDoubleCard = isDoubleCard && ((skillCardSlotState.State == TreasureChestState.ReadyToOpen)
                                                  || skillCardSlotState.IsPurchasable || skillCardSlotState.IsVideoCard);
            }

            if (OnTreasureRoomCardModeChanged != null) OnTreasureRoomCardModeChanged(isDoubleCard);
        }

        /// <summary>
        /// Reads the chest controller's own list rather than the slot records. It returns the
        /// positions 0–7 of chests that are ReadyToOpen and ignores any chest past the eighth.
        /// </summary>
        public static List<int> GetListOfOpenToReadyChestsIds()
        {
            var listOfOpenToReadyChestsIds = new List<int>();
            var availableChestOnUi = TreasureChestController.Instance.GetAvailableChest();

            for (var counter = 0; counter < NumberOfSkillcardSlots; counter++)
            {
                if (counter < availableChestOnUi.Count)
                {
                    if (availableChestOnUi[counter].State == TreasureChestState.ReadyToOpen)
                    {
                        listOfOpenToReadyChestsIds.Add(counter);
                    }
                }
            }
            return listOfOpenToReadyChestsIds;
        }

        #region last executed slot action functions

        private static void ResetPurchasedCardAmount()
        {
            SkillCardsPurchased = 0;
        }

        private static bool CheckBonusCardWon()
        {
            // Rolls against the current chance, which lies between 0 and 1 when it was set through
            // the clamped increment.
            return Helpers.RollTwoFaceDiceWithChance(BonusItemProbability);
        }

        /// <summary>
        /// When Balancing is missing, this falls back to a fixed 0.125. Otherwise it draws from the
        /// configured minimum-to-maximum range.
        /// </summary>
        private static float GetRandomBonusCardProbabilityIncrease()
        {
            if (Balancing.Instance == null)
            {
                DebugController.LogWarning("Error accessing BonusCard-Probability Increment on Balancing, returning default value!");
                return 0.125f;
            }
            return UnityEngine.Random.Range(Balancing.Instance.MinBonusCardProbIncPerPurchase,
                Balancing.Instance.MaxBonusCardProbIncPerPurchase);
        }

        #endregion

        #region methods to handle slot Interaction

        /// <summary>
        /// Only Locked and ReadyToOpen slots react to a tap. A Locked slot goes to the video or
        /// gold path according to its video-card flag.
        /// </summary>
        private static void HandleOnTreasureSlotSkillCardSelected(int slotId)
        {
            var slotState = GetSkillCardSlotStateById(slotId);
            if (slotState == null)
            {
                DebugController.LogError("Unknown SkillCardSlot Id " + slotId + ", unable to process Tap!");
                return;
            }

            switch (slotState.State)
            {
                case TreasureChestState.Empty:
                    break;

                case TreasureChestState.Locked:
                    if (slotState.IsVideoCard)
                    {
                        VideoPurchaseLockedChest(slotState);
                    }
                    else
                    {
                        GoldPurchaseLockedChest(slotState);
                    }
                    break;
                case TreasureChestState.ReadyToOpen:
                    OpenLockedChest(slotState);
                    break;
                case TreasureChestState.Opened:
                    break;
            }
        }

        private void HandleOnVideoRewardAvailable(IABController.VideoType typeOfVideo)
        {
            // Rewards for other video types, or rewards with no video-card slot pending, are
            // ignored.
            if (typeOfVideo == IABController.VideoType.VideoSkillCard && currentlyPlayingVideoCardSlotId != -1)
            {
                var slotState = GetSkillCardSlotStateById(currentlyPlayingVideoCardSlotId);
                if (slotState == null)
                {
                    DebugController.LogError("Unknown SkillCardSlot Id " + currentlyPlayingVideoCardSlotId +
                                             ", unable to process Tap!");
                    return;
                }

                // The slot is marked ready before opening, and the open is flagged as a purchase
                // for the listener.
                slotState.State = TreasureChestState.ReadyToOpen;
                OpenLockedChest(slotState, true);
                currentlyPlayingVideoCardSlotId = -1;
                // Clearing the flag stops LoadAvailableChestsForUi from offering another video
                // card until ResetOnGameStart or LoadValues sets it again.
                VideoCardAvailable = false;
            }
        }

        /// <summary>
        /// Reuses the single bonus record, so each win replaces its chest. The chest is made with
        /// the tutorial flag, and OnBonusItemWon is raised before the chest opens.
        /// </summary>
        private static void GiveBonusCard()
        {
            //Set The Bonus Chest
            bonusSkillCardSlotData.Chest = TreasureChestController.Instance.GetNewChest(TutorialController.Instance.IsInTutorial, false);
            bonusSkillCardSlotData.Chest.State = TreasureChestState.ReadyToOpen;

            bonusSkillCardSlotData.State = TreasureChestState.ReadyToOpen;
            bonusSkillCardSlotData.SlotId = 99;

            bonusSkillCardSlotData.IsBonusItemSlot = true;


            if (OnBonusItemWon != null) OnBonusItemWon(bonusSkillCardSlotData.Chest);

            OpenLockedChest(bonusSkillCardSlotData);
        }

        /// <summary>
        /// The action is recorded before the card-mode check, so it can be resumed from the
        /// ChooseCardMode screen.
        /// </summary>
        private static void VideoPurchaseLockedChest(SkillCardSlotData slotData)
        {
            CurrentSlotAction = new SlotAction
            {
                SlotId = slotData.SlotId,
                Interaction = SlotInteraction.VideoPurchase
            };

            if (!UserHasSeenDoubleCardRequest)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChooseCardMode);
                return;
            }

            // The slot gets its chest and stays Locked until the ad reward arrives. If no ad is
            // ready, the chest is assigned and nothing else happens.
            slotData.Chest = TreasureChestController.Instance.GetNewChest(true, false);

            slotData.State = TreasureChestState.Locked;


            if (AdsController.Instance.IsRewardedVideoReady())
            {
                currentlyPlayingVideoCardSlotId = slotData.SlotId;
                IABController.Instance.PurchaseWithVideoAd(IABController.VideoType.VideoSkillCard);

                Dictionary<string, string> parameter = new Dictionary<string, string>();
                parameter.Add("Currency", "Video");
                // The analytics event is logged when the ad is requested, not when the reward
                // arrives.
                AnalyticsController.Instance.LogEvent("SkillCardPurchased", parameter);
            }
        }

        private static void GoldPurchaseLockedChest(SkillCardSlotData slotData)
        {
            CurrentSlotAction = new SlotAction
            {
                SlotId = slotData.SlotId,
                Interaction = SlotInteraction.GoldPurchase
            };

            if (!UserHasSeenDoubleCardRequest)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChooseCardMode);

                return;
            }

            // The price is read before the purchase counter goes up, so this purchase pays the
            // current tier.
            var currentSkillCardPrice = GetCurrentSkillCardPrice();

            if (!CurrencyGold.RemoveGold(currentSkillCardPrice, SinkType.Chest))
            {
                // The reward carries the shortfall. For example, with a price of 300 and 120 gold,
                // it is 180.
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency,
                    new Reward(RewardType.Gold, currentSkillCardPrice - (int)CurrencyGold.Gold, string.Empty));

                return;
            }

            slotData.Chest = TreasureChestController.Instance.GetNewChest(true, false);

            // The chest takes the card mode in force at purchase time.
            slotData.Chest.IsDoubleChest = IsDoubleCardMode;
            slotData.IsPurchasable = false;
            if (OnSkillCardSlotUpdated != null) OnSkillCardSlotUpdated(slotData, true);


            // OpenLockedChest does not check the slot's State, so the gold path opens the chest
            // without first marking it ReadyToOpen.
            OpenLockedChest(slotData, true);

            if (OnSkillCardPurchased != null) OnSkillCardPurchased(slotData.SlotId);

            Dictionary<string, string> parameterInner = new Dictionary<string, string>();
            parameterInner.Add("Currency", "Coins");
            AnalyticsController.Instance.LogEvent("SkillCardPurchased", parameterInner);
        }

        private static void OpenLockedChest(SkillCardSlotData slotData, bool isPurchase = false)
        {
            // Opening the bonus slot leaves CurrentSlotAction unchanged, so the action recorded
            // before the bonus keeps its place.
            if (slotData.SlotId != bonusSkillCardSlotData.SlotId)
            {
                CurrentSlotAction = new SlotAction
                {
                    SlotId = slotData.SlotId,
                    Interaction = SlotInteraction.Opening
                };
            }

            // The tutorial bypasses the card-mode request so that its cards can open at once.
            if (!UserHasSeenDoubleCardRequest && !TutorialController.Instance.IsInTutorial)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChooseCardMode);
                return;
            }

            // The slot must already hold a chest here. The chosen content is stored on the slot
            // before listeners are told, together with whether this was a purchase.
            slotData.ChestContent = slotData.Chest.GetChosenChestContent();

            if (OnSkillCardSlotOpened != null) OnSkillCardSlotOpened(slotData, isPurchase);
        }

        #endregion
    }
}
