/*
 * Drives the treasure room screen. While enabled, it listens to treasure room and match result
 * events and keeps the single/double card mode display in sync. Each opened slot becomes a
 * coroutine sequence that flips the card, spawns flying reward animations and then pays out the
 * content, with the upgrades input blocker held on while it runs. Grid slots get ids from their
 * child order on every enable, and slot id 99 is routed to the separate bonus slot. Flying rewards
 * end at positions taken from the parent upgrade screen, so Init must run before any reward plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalraRia.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UiTreasureRoom : MonoBehaviour
    {
        public delegate void OnTreasureRoomClosedHandler();
        public static event OnTreasureRoomClosedHandler OnTreasureRoomClosed;

        public delegate void OnSkillCardRewardAnimationsStartedHandler();
        /// <summary>
        /// Raised by PlayRewardAnimation once per reward, after its one or two flying animations
        /// have been spawned.
        /// </summary>
        public static event OnSkillCardRewardAnimationsStartedHandler OnSkillCardRewardAnimationsStarted;

        public delegate void OnBonusItemRewardAnimationFinishedHandler();
        /// <summary>
        /// Raised at the very end of the bonus slot sequence, after the input blocker has been
        /// released.
        /// </summary>
        public static event OnBonusItemRewardAnimationFinishedHandler OnBonusItemRewardAnimationFinished;


        [SerializeField] private UITreasureSlotBonusSkillCard treasureSlotBonusSkillCard;
        [SerializeField] private GameObject gridContent;
        [SerializeField] private Text CardModeCurrent;
        [SerializeField] private Image CardModeDoubleImage;
        [SerializeField] private GameObject doubleCardModeFx;
        [SerializeField] private GameObject skillCardRewardAnimationPrefab;
        [SerializeField] private GameObject skillCardSlotFlippingAnimationPrefab;

        /// <summary>
        /// Serves both as the wait between sequence steps and as the flight length given to each
        /// reward animation, so the payout lines up with the card's arrival.
        /// </summary>
        private const float skillCardRewardAnimationDuration = 0.75f;
        private const float skillCardSlotFlippingAnimationDuration = 0.4f;
        private const float treasureSlotBonusSkillCardScaleAnimationDuration = 0.2f;
        private const float animationWaitingDurationOffset = 0.2f;

        private UIUpgradeScreen uiUpgradeScreen;
        /// <summary>
        /// Refilled from the grid's children on every enable, and each slot's list index becomes
        /// its SkillSlotId.
        /// </summary>
        private readonly List<UITreasureSlotSkillCard> treasureSlotSkillCards = new List<UITreasureSlotSkillCard>();

        /// <summary>
        /// Called by name through Invoke in OnEnable, so renaming this method breaks the automatic
        /// start.
        /// </summary>
        public void ActionPlay()
        {
            MainUIController.Instance.CheckAndStartBattle();
        }

        public void Init(UIUpgradeScreen parentUpgradeScreen)
        {
            // Must be set before any reward animation, because those ask this screen for their end
            // positions.
            uiUpgradeScreen = parentUpgradeScreen;
        }

        private void OnEnable()
        {
            TreasureRoomController.OnSkillCardSlotOpened += HandleOnSkillCardSlotOpened;
            TreasureRoomController.OnTreasureRoomCardModeChanged += HandleOnTreasureRoomCardModeChanged;
            UIMatchResultRewards.OnLevelUpSkillCardRewardGained += HandleOnLevelUpSkillCardRewardGained;

            // Applies the current mode right away so the label, effect and image are correct
            // before any change event arrives.
            HandleOnTreasureRoomCardModeChanged(TreasureRoomController.IsDoubleCardMode);

            if (NetworkController.Instance.IsAutoLeaveJoinEnabled)
            {
                // Starts the battle after 5 seconds when auto leave/join is on, and the string
                // must match the method name.
                Invoke("ActionPlay", 5.0f);
            }

            // Runs on every enable so the ids follow the grid's current child order.
            AssignSkillSlotIdToSlots();
        }

        private void OnDisable()
        {
            // Mirrors OnEnable. The events are static, so without this a disabled screen would
            // keep reacting to slot openings.
            TreasureRoomController.OnSkillCardSlotOpened -= HandleOnSkillCardSlotOpened;
            TreasureRoomController.OnTreasureRoomCardModeChanged -= HandleOnTreasureRoomCardModeChanged;
            UIMatchResultRewards.OnLevelUpSkillCardRewardGained -= HandleOnLevelUpSkillCardRewardGained;
        }

        private void Start()
        {
            // In the tutorial, tops the chest count up to 3. With 1 chest, missingChests is 2 and
            // two chests are requested, and with 3 or more the loop does not run.
            if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
            {
                // Ensures that 3 chests are available
                int numberOfChests = TreasureChestController.Instance.GetNumberOfChests();
                int missingChests = 3 - numberOfChests;

                for (int i = 0; i < missingChests; i++)
                {
                    TreasureChestController.Instance.GetNewChest(true, false);
                }
            }

            // Runs after the tutorial top-up so that any chests added above already exist when it
            // loads.
            TreasureRoomController.LoadAvailableChestsForUi();
        }

        private void HandleOnTreasureRoomCardModeChanged(bool isDoubleCardMode)
        {
            if (CardModeCurrent != null)
            {
                // Builds the localization key from the mode, for example SkillCard.Mode.Double
                // when double mode is on.
                CardModeCurrent.text = Helpers.GetLocalizedString("SkillCard.Mode." + (isDoubleCardMode ? "Double" : "Single"));
            }

            if (doubleCardModeFx != null)
            {
                doubleCardModeFx.SetActive(isDoubleCardMode);
            }

            // Unlike the label and the effect, this image is not null-checked, so it must be
            // assigned.
            CardModeDoubleImage.enabled = isDoubleCardMode;
        }

        private void HandleOnSkillCardSlotOpened(SkillCardSlotData skillCardSlotData, bool isPurchase)
        {
            // Slot id 99 marks the bonus slot, which gets its own sequence without a flip.
            if (skillCardSlotData.SlotId == 99)
            {
                StartCoroutine(PlayTreasureSlotBonusSkillCardRewardAnimation(treasureSlotBonusSkillCard, skillCardSlotData));
                return;
            }

            // Finds the grid slot whose SkillSlotId matches the id set in
            // AssignSkillSlotIdToSlots.
            UITreasureSlotSkillCard skillCardSlot = GetSkillCardSlotById(skillCardSlotData.SlotId);
            StartCoroutine(PlaySkillCardSlotFlipAndRewardAnimation(skillCardSlot, skillCardSlotData, isPurchase));
        }

        private void HandleOnLevelUpSkillCardRewardGained(Inapp_Billing.ChestContent chestContent, Vector3 startPosition)
        {
            StartCoroutine(PlayLevelUpSkillCardRewardAnimation(chestContent, startPosition));
        }

        private void AssignSkillSlotIdToSlots()
        {
            // GetComponentsInChildren returns active slots in hierarchy order, so the first child
            // gets id 0, the next id 1, and so on.
            UITreasureSlotSkillCard[] newSlots = gridContent.GetComponentsInChildren<UITreasureSlotSkillCard>();

            treasureSlotSkillCards.Clear();
            treasureSlotSkillCards.AddRange(newSlots);

            for (int index = 0; index < treasureSlotSkillCards.Count; index++)
            {
                UITreasureSlotSkillCard skillCardSlot = treasureSlotSkillCards[index];
                skillCardSlot.SkillSlotId = index;
            }
        }

        private UITreasureSlotSkillCard GetSkillCardSlotById(int id)
        {
            // Uses the same 99 mapping as HandleOnSkillCardSlotOpened, and returns null when no
            // grid slot has the id.
            if (id == 99)
            {
                return treasureSlotBonusSkillCard;
            }

            foreach (UITreasureSlotSkillCard skillCardSlot in treasureSlotSkillCards)
            {
                if (skillCardSlot.SkillSlotId == id)
                {
                    return skillCardSlot;
                }
            }

            return null;
        }

        private IEnumerator PlaySkillCardSlotFlipAndRewardAnimation(UITreasureSlotSkillCard skillCardSlot,
            SkillCardSlotData skillCardSlotData, bool isPurchase)
        {
            // Blocks upgrade input while the sequence runs. It is released at the end, except on
            // the bonus-item branch that exits early.
            UpgradesInputBlocker.Instance.SetActive(true);

            skillCardSlot.HideSkillCardObjects();

            skillCardSlot.SlotData = skillCardSlotData;
            // The data is stored and drawn in its opened state before the flip so the revealed
            // face shows the right reward.
            skillCardSlot.UpdateCard(skillCardSlotData, TreasureChestState.Opened);
            skillCardSlot.FlipOpenCard();

            // Timeline: flip, 0.75 s, highlight and fly-out, 0.75 s, payout. The content is
            // granted about 1.5 s after opening, as the flying card lands.
            yield return new WaitForSeconds(skillCardRewardAnimationDuration);
            skillCardSlot.PunchHighlightCard();

            PlayRewardAnimation(skillCardSlot, skillCardSlotData);

            yield return new WaitForSeconds(skillCardRewardAnimationDuration);
            skillCardSlotData.ChestContent.GiveContentToPlayer();

            // A double card pays the same content a second time, matching the second flying
            // animation from PlayRewardAnimation.
            if (skillCardSlot.IsDoubleCard())
            {
                skillCardSlotData.ChestContent.GiveContentToPlayer();
            }

            // In the tutorial, a bonus item counts as won while no chest is unlocked yet.
            bool wonTutorialBonusItem = TutorialController.Instance.IsInTutorial
                && TreasureChestController.Instance.GetNumberOfUnlockedChests() == 0;

            // Follow-up only happens for a purchase, when all cards are open, or in that tutorial
            // case.
            if (isPurchase || TreasureRoomController.IsAllCardsOpened() || wonTutorialBonusItem)
            {
                bool wonBonusItem = false;

                if (isPurchase || wonTutorialBonusItem)
                {
                    // The counter advances only for a purchase or the tutorial case, so a finish
                    // with all cards open keeps wonBonusItem false.
                    wonBonusItem = TreasureRoomController.IncSkillCardPurchasedCounterAfterPurchase(); // Bonus item after purchase
                }

                if (wonBonusItem == false)
                {
                    // Pauses before choosing the next purchasable card, and video cards do not
                    // trigger a new one.
                    yield return new WaitForSeconds(0.8f);

                    // No new purchasable card needed
                    if (!skillCardSlotData.IsVideoCard)
                        TreasureRoomController.SetNextCardForPurchase();
                }
                else
                {
                    // Ends the sequence here without releasing the input blocker.
                    yield break;
                }
            }

            UpgradesInputBlocker.Instance.SetActive(false);
        }

        private IEnumerator PlayTreasureSlotBonusSkillCardRewardAnimation(UITreasureSlotSkillCard skillCardSlot,
            SkillCardSlotData skillCardSlotData)
        {
            UpgradesInputBlocker.Instance.SetActive(true);

            // Timeline: 1.8 s, show the bonus card, 0.2 s, fly-out, 0.75 s, payout, 0.75 s, then
            // the reset and next card, for about 3.5 s in total.
            yield return new WaitForSeconds(1.8f);
            treasureSlotBonusSkillCard.ShowTreasureSlotBonusSkillCard(skillCardSlotData);

            yield return new WaitForSeconds(animationWaitingDurationOffset);
            PlayRewardAnimation(skillCardSlot, skillCardSlotData);
            yield return new WaitForSeconds(skillCardRewardAnimationDuration);

            skillCardSlotData.ChestContent.GiveContentToPlayer();

            yield return new WaitForSeconds(skillCardRewardAnimationDuration);
            TreasureRoomController.ResetBonusItemProbability();

            // A new purchasable card is chosen when none is defined, and always in the tutorial.
            if (!TreasureRoomController.IsPurchasableCardDefined() || TutorialController.Instance.IsInTutorial)
            {
                TreasureRoomController.SetNextCardForPurchase();
            }

            UpgradesInputBlocker.Instance.SetActive(false);

            if (OnBonusItemRewardAnimationFinished != null) OnBonusItemRewardAnimationFinished();
        }

        private void PlayRewardAnimation(UITreasureSlotSkillCard skillCardSlot, SkillCardSlotData skillCardSlotData)
        {
            // The first animation always plays. A double card adds a second one flagged
            // isDoubledCard, using the same start and end points.
            PlaySkillCardSlotRewardAnimation(skillCardSlot, skillCardSlotData, false);

            if (skillCardSlot.IsDoubleCard())
            {
                PlaySkillCardSlotRewardAnimation(skillCardSlot, skillCardSlotData, true);
            }

            if (OnSkillCardRewardAnimationsStarted != null) OnSkillCardRewardAnimationsStarted();
        }

        private void PlaySkillCardSlotFlipAnimation(UITreasureSlotSkillCard skillCardSlot, SkillCardSlotData skillCardSlotData)
        {
            // Spawns the flip effect under this screen and drives it for 0.4 s from the given slot
            // and data.
            GameObject skillCardSlotFlippingAnimationObject = InstantiateAnimationPrefab(skillCardSlotFlippingAnimationPrefab);


            var skillCardSlotFlippingAnimationScript =
                skillCardSlotFlippingAnimationObject.GetComponent<UITreasureSlotFlipSkillCard>();

            skillCardSlotFlippingAnimationScript.InitFlippingSkillCardSlotAnimation(skillCardSlot, skillCardSlotData,
                skillCardSlotFlippingAnimationDuration);
        }

        private void PlaySkillCardSlotRewardAnimation(UITreasureSlotSkillCard skillCardSlot, SkillCardSlotData skillCardSlotData, bool isDoubledCard)
        {
            GameObject skillCardRewardAnimationObject = InstantiateAnimationPrefab(skillCardRewardAnimationPrefab);

            var skillCardRewardAnimationScript =
                skillCardRewardAnimationObject.GetComponent<UISkillCardSlotRewardAnimation>();

            // The destination is the upgrade screen's child for the reward type, so
            // uiUpgradeScreen must have been set through Init.
            Vector3 skillRewardAnimationEndPosition =
                uiUpgradeScreen.GetChildObjectPosition(skillCardSlotData.ChestContent.Type);

            skillCardRewardAnimationScript.InitAnimation(skillCardSlotData.ChestContent.Type,
                skillCardSlot.transform.position, skillRewardAnimationEndPosition,
                isDoubledCard, skillCardRewardAnimationDuration);
        }

        private IEnumerator PlayLevelUpSkillCardRewardAnimation(Inapp_Billing.ChestContent chestContent, Vector3 startPosition)
        {
            // This local 1.7 s hides the class constant, so level-up rewards fly longer than slot
            // rewards and pay out after 1.7 s.
            float skillCardRewardAnimationDuration = 1.7f;

            GameObject skillCardRewardAnimationObject = InstantiateAnimationPrefab(skillCardRewardAnimationPrefab);

            var skillCardRewardAnimationScript = skillCardRewardAnimationObject
                .GetComponent<UISkillCardSlotRewardAnimation>();

            Vector3 skillRewardAnimationEndPosition = uiUpgradeScreen.GetChildObjectPosition(chestContent.Type);

            skillCardRewardAnimationScript.InitAnimation(chestContent.Type,
                startPosition, skillRewardAnimationEndPosition,
                false, skillCardRewardAnimationDuration);

            yield return new WaitForSeconds(skillCardRewardAnimationDuration);

            // The payout waits for the full flight duration before granting the content.
            chestContent.GiveContentToPlayer();
        }

        private GameObject InstantiateAnimationPrefab(GameObject animationPrefab)
        {
            GameObject animationObject = Instantiate(animationPrefab);
            // Parenting to this screen keeps the animation inside this UI hierarchy, and Unity
            // destroys it together with the screen.
            animationObject.transform.SetParent(transform);

            return animationObject;
        }
    }
}
