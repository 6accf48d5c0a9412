/*
 * Renders one treasure-room slot as a skill card and redraws it for the slot's chest state: Empty,
 * Locked, ReadyToOpen or Opened. Slot data is read from TreasureRoomController by SkillSlotId and
 * cached. Updates arrive through the controller's static slot event, which every enabled card
 * receives and filters by slot id. They then pass through UpdateTreasureSlotSkillCard, which swaps
 * the cached data and calls InitSkillCard. The isInit flag decides whether overlays, backgrounds
 * and the title change at once or animate. Clicks are re-raised as a static event that carries the
 * slot id.
 */
using System;
using JalraRia.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using JalraRia.ActiveSkills;
using JalraRia.Inapp_Billing;
using JalraRia.Utils;

namespace JalraRia.UI
{
    public class UITreasureSlotSkillCard : UISkillCard
    {
        //Events
        public delegate void OnTreasureSlotSkillCardSelectedHandler(int skillCardId);
        /// <summary>
        /// Static, so a single subscriber list serves every card; the raising card passes its
        /// SkillSlotId as the argument.
        /// </summary>
        public static event OnTreasureSlotSkillCardSelectedHandler OnTreasureSlotSkillCardSelected;

        [SerializeField]
        protected Text treasureSlotSkillCardTitle;
        [SerializeField]
        protected GameObject treasureSlotSkillCardDoubleBadge;
        [SerializeField]
        protected Button treasureSlotSkillCardSelectButton;
        [SerializeField]
        protected Text treasureSlotSkillCardPriceText;
        [SerializeField]
        protected GameObject treasureSlotSkillCardPriceObject;
        [SerializeField]
        protected GameObject treasureSlotSkillCardGiftObject;
        [SerializeField]
        protected GameObject treasureSlotSkillCardVideoObject;
        [SerializeField]
        protected GameObject treasureSlotSkillCardBackSideObject;
        [SerializeField]
        protected Image treasureSlotBackgroundImage;
        [SerializeField]
        protected Image treasureSlotFilledBackgroundImage;

        [SerializeField]
        protected ParticleSystem skillCardCanBeOpenedFX;

        /// <summary>
        /// Cache behind SlotData; while it is null, the next read of SlotData queries the
        /// controller again.
        /// </summary>
        private SkillCardSlotData slotData;

        /// <summary>
        /// -1 means no slot is assigned, and SetDoubleCardBadge returns early for it. It must be
        /// set before SlotData is first read, because the getter looks the slot up by this id.
        /// </summary>
        public int SkillSlotId = -1;

        /// <summary>
        /// The first read with an empty cache fetches GetSlotStateById(SkillSlotId) and keeps the
        /// result. Later reads return that same object until the setter replaces it, so later
        /// controller-side state only shows after an update. If the lookup yields null, every read
        /// repeats the lookup.
        /// </summary>
        public SkillCardSlotData SlotData
        {
            get
            {
                if (this.slotData == null)
                {
                    this.slotData = TreasureRoomController.GetSlotStateById(this.SkillSlotId);
                }
                return this.slotData;
            }
            internal set
            {
                this.slotData = value;
            }
        }

        /// <summary>
        /// Looping title pulse for the ReadyToOpen state; it is killed at the start of every state
        /// redraw, so at most one pulse runs per card.
        /// </summary>
        private Sequence readyToOpenSequence;

        /// <summary>
        /// The null check keeps the call from throwing when nothing is subscribed.
        /// </summary>
        public void ActionOnTreasureSlotSkillCardClicked()
        {
            if (OnTreasureSlotSkillCardSelected != null)
            {
                OnTreasureSlotSkillCardSelected(SkillSlotId);
            }
        }

        /// <summary>
        /// Calls the base init first, then clears the price, gift and video overlays. With isInit
        /// it deactivates them at once; otherwise it plays the hide animation only on those
        /// currently shown. The state switch then re-enables what the state needs, and the badge,
        /// stars and title are applied last.
        /// </summary>
        public override void InitSkillCard(ActiveSkillData skillData, bool isInit)
        {
            base.InitSkillCard(skillData, isInit);

            if (treasureSlotSkillCardPriceObject != null)
            {
                if (isInit)
                {
                    treasureSlotSkillCardPriceObject.SetActive(false);
                }
                else
                {
                    // Plays the hide animation only when the overlay is visible, which also
                    // expects a UIStrokeAnimation component on that object.
                    if (treasureSlotSkillCardPriceObject.activeInHierarchy)
                    {
                        treasureSlotSkillCardPriceObject.GetComponent<UIStrokeAnimation>().PlayHideAnimation();
                    }
                }
            }

            if(treasureSlotSkillCardGiftObject != null)
            {
                if (isInit)
                {
                    this.treasureSlotSkillCardGiftObject.SetActive(false);
                }
                else
                {
                    if (treasureSlotSkillCardGiftObject.activeInHierarchy)
                    {
                        treasureSlotSkillCardGiftObject.GetComponent<UIStrokeAnimation>().PlayHideAnimation();
                    }
                }
            }

            if (treasureSlotSkillCardVideoObject != null)
            {
                if (isInit)
                {
                    this.treasureSlotSkillCardVideoObject.SetActive(false);
                }
                else
                {
                    if (treasureSlotSkillCardVideoObject.activeInHierarchy)
                    {
                        treasureSlotSkillCardVideoObject.GetComponent<UIStrokeAnimation>().PlayHideAnimation();
                    }
                }
            }

            // Clicks are accepted only for Locked and ReadyToOpen slots; Empty and Opened slots
            // keep the button disabled.
            if (treasureSlotSkillCardSelectButton != null)
            {
                this.treasureSlotSkillCardSelectButton.enabled = (SlotData.State == TreasureChestState.Locked || SlotData.State == TreasureChestState.ReadyToOpen);
            }

            this.skillCardIconImage.gameObject.SetActive(true);
            this.skillCardBackgroundIconImage.gameObject.SetActive(true);
            // Both background images must be assigned: the filled one marks a non-empty slot and
            // the plain one marks an empty slot.
            if (treasureSlotFilledBackgroundImage != null && treasureSlotBackgroundImage != null)
            {
                if (isInit)
                {
                    treasureSlotFilledBackgroundImage.gameObject.SetActive(SlotData.State != TreasureChestState.Empty);
                    treasureSlotBackgroundImage.gameObject.SetActive(SlotData.State == TreasureChestState.Empty);
                }
                else
                {
                    // On the animated path, a filled background that was hidden and now belongs to
                    // a non-empty slot starts at alpha 0 and fades to alpha 1 over 0.25 s. In any
                    // other case it is switched on or off directly.
                    if(!treasureSlotFilledBackgroundImage.IsActive() && SlotData.State != TreasureChestState.Empty)
                    {
                        treasureSlotFilledBackgroundImage.gameObject.SetActive(true);
                        treasureSlotFilledBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
                        treasureSlotFilledBackgroundImage.DOFade(1f, 0.25f);
                    }
                    else
                    {
                        treasureSlotFilledBackgroundImage.gameObject.SetActive(SlotData.State != TreasureChestState.Empty);
                    }
                }
            }

            //Reset readytoopenstuff

            this.readyToOpenSequence.Kill(true);
            // Switching emission off and resetting the title scale clears any leftovers from an
            // earlier ReadyToOpen redraw; the Locked and ReadyToOpen cases turn emission back on.
            if (this.skillCardCanBeOpenedFX != null) this.skillCardCanBeOpenedFX.enableEmission = false;
            this.treasureSlotSkillCardTitle.transform.localScale = Vector3.one;
            // SlotData was read above, so the slotData field used directly in the cases below
            // already holds the cached object.
            switch (SlotData.State)
            {
                case TreasureChestState.Empty:
                    // Scaling the animation parent to zero hides the card content for an empty
                    // slot.
                    this.skillCardAnimationParent.transform.localScale = Vector3.zero;
                    SetState(true, isInit);
                    break;
                case TreasureChestState.Locked:
                    // Locked and ReadyToOpen both use slot background sprite 5, while an Opened
                    // slot takes its background from its content.
                    this.skillCardSlotBackgroundImage.sprite = SpritePool.Instance.GetSkillCardSlotBackgroundSprite(5);

                    // A non-video card shows the price overlay, and a video card shows the video
                    // overlay instead.
                    if (!slotData.IsVideoCard)
                    {
                        if (treasureSlotSkillCardPriceObject != null)
                        {
                            treasureSlotSkillCardPriceObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if(treasureSlotSkillCardVideoObject != null)
                        {
                            treasureSlotSkillCardVideoObject.SetActive(true);
                        }
                    }
                    
                    // The price text is refreshed from the controller's current price each time a
                    // slot is shown as Locked.
                    SetUnlockPrice();

                    // The appear animation runs only on the animated path, such as after a
                    // purchase.
                    if(!isInit)
                    {
                        AppearCard();
                    }

                    if (this.skillCardCanBeOpenedFX != null) this.skillCardCanBeOpenedFX.enableEmission = true;
                    SetState(true, isInit);
                    break;
                // An Opened slot shows its chosen chest content, with the icons tinted
                // activatedIconColor, and hides every overlay.
                case TreasureChestState.Opened:
                    this.skillCardIconImage.color = this.activatedIconColor;
                    this.skillCardIconImage.sprite = GetSkillCardIconSprite();
                    this.skillCardBackgroundIconImage.color = this.activatedIconColor;
                    this.skillCardBackgroundIconImage.sprite = GetSkillCardBackgroundIconSprite();
                    this.skillCardSlotBackgroundImage.sprite = GetSkillCardSlotBackgroundSprite();
                    this.treasureSlotSkillCardDoubleBadge.SetActive(false);
                    this.treasureSlotSkillCardPriceObject.SetActive(false);
                    if(this.treasureSlotSkillCardGiftObject != null)
                    {
                        this.treasureSlotSkillCardGiftObject.SetActive(false);
                    }
                    if(this.treasureSlotSkillCardVideoObject != null)
                    {
                        this.treasureSlotSkillCardVideoObject.SetActive(false);
                    }
                    SetState(false, isInit);
                    break;
                // The pulse loops forever: a 0.75 s wait, a 0.5 s grow to (1.1, 1.2), a 0.5 s
                // return to scale 1, then a 0.75 s wait, giving 2.5 s per loop.
                case TreasureChestState.ReadyToOpen:
                    this.skillCardSlotBackgroundImage.sprite = SpritePool.Instance.GetSkillCardSlotBackgroundSprite(5);
                    readyToOpenSequence = DOTween.Sequence();

                    readyToOpenSequence.Insert(0, this.treasureSlotSkillCardTitle.transform.DOScale(new Vector3(1.1f, 1.2f), 0.5f).SetEase(Ease.InOutQuint));
                    readyToOpenSequence.Insert(0.5f, this.treasureSlotSkillCardTitle.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutQuint));
                    readyToOpenSequence.OnComplete(() => this.treasureSlotSkillCardTitle.transform.localScale = Vector3.one);
                    readyToOpenSequence.PrependInterval(0.75f);
                    readyToOpenSequence.AppendInterval(0.75f);

                    readyToOpenSequence.SetLoops(-1);
                    readyToOpenSequence.Play();

                    // During the tutorial, slots with SlotId 1 or 2 show the gift overlay.
                    if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
                    {
                        if (this.slotData.SlotId == 1 || this.slotData.SlotId == 2)//free treasures for tutorial
                        {
                            if (this.treasureSlotSkillCardGiftObject != null)
                            {
                                treasureSlotSkillCardGiftObject.SetActive(true);
                            }
                        }
                    }
                    // The video overlay appears only when there is no TutorialController instance
                    // or the tutorial is not running.
                    if (TutorialController.Instance == null || !TutorialController.Instance.IsInTutorial) // do not show video card buttons inside the tutorial
                    {
                        if (this.slotData.IsVideoCard && this.treasureSlotSkillCardVideoObject != null)
                        {
                            this.treasureSlotSkillCardVideoObject.SetActive(true);
                        }
                    }

                    if (this.skillCardCanBeOpenedFX != null) this.skillCardCanBeOpenedFX.enableEmission = true;
                    SetState(true, isInit);
                    break;
                default:
                    break;
            }

            // The badge is re-evaluated on every redraw, so a shown badge replays its entry
            // animation each time.
            SetDoubleCardBadge();

            // The chest overload shows stars only for Opened slots and shows zero stars in every
            // other state.
            if (this.SlotData.Chest != null)
            {
                this.SetStars(SlotData.Chest);
            }

            this.SetupSkillCardSlotTitle(isInit);
        }
        /// <summary>
        /// A null argument falls back to the cached slot data. Its State is overwritten with Opened
        /// while the controller's current interaction is Opening, and with Locked otherwise, and an
        /// error is logged. isAfterPurchase true gives the animated redraw, and false gives the
        /// instant one.
        /// </summary>
        public void UpdateTreasureSlotSkillCard(SkillCardSlotData newStateData, bool isAfterPurchase)
        {
            if (newStateData == null)
            {
                newStateData = this.SlotData;
                if (TreasureRoomController.CurrentSlotAction.Interaction == TreasureRoomController.SlotInteraction.Opening)
                {
                    newStateData.State = TreasureChestState.Opened;
                }
                else
                {
                    newStateData.State = TreasureChestState.Locked;
                }
                Debug.LogError("Updating UiTreasureSlotSkillCard: given SkillCardSlotData of SlotId '" + this.SlotData.SlotId + "' in state '" + this.SlotData.State + "' is 'null', during interaction of type '" + TreasureRoomController.CurrentSlotAction + "' -> fallback to state '" + newStateData.State + "'");
            }

            // Replaces the cache, so later SlotData reads return this object rather than a fresh
            // lookup.
            this.SlotData = newStateData;

            // When the held skill data has SkillType 0, it is replaced with the result of
            // CopyValues on the chest content's skill data, with Amount set to 1; if the chest
            // offers no skill data, the old data stays.
            if (this.activeSkillData.SkillType == 0)
            {
                ActiveSkillData asd = this.SlotData.GetActiveSkillDataOfChestContent();
                if (asd != null)
                {
                    this.activeSkillData = asd.CopyValues();
                    this.activeSkillData.Amount = 1;
                }
            }

            DebugController.Log("UpdateTreasureSlotSkillCard " + isAfterPurchase);

            // The flag is inverted here: a post-purchase update redraws with animation (isInit
            // false).
            this.InitSkillCard(this.activeSkillData, !isAfterPurchase);
        }


        /// <summary>
        /// -1 means use activeSkillData.Stars. The first starCount star objects are shown: with 5
        /// stars and a count of 3, indices 0 to 2 are active and 3 to 4 are hidden. A count of 0 or
        /// less hides all of them.
        /// </summary>
        public void SetStars(int starCount = -1)
        {
            if (starCount == -1)
            {
                starCount = this.activeSkillData.Stars;
            }
            for (int i = 0; i < skillCardStars.Count; i++)
            {
                skillCardStars[i].SetActive(i < starCount);
            }
        }


        /// <summary>
        /// Only the double badge is hidden by this call.
        /// </summary>
        public void HideSkillCardObjects()
        {
            if (this.treasureSlotSkillCardDoubleBadge != null)
            {
                this.treasureSlotSkillCardDoubleBadge.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Overwrites the state on the object passed in, then runs the animated update. If null is
        /// passed, the setter clears the cache, so the next read fetches the controller's slot and
        /// that object's state is overwritten instead.
        /// </summary>
        public void UpdateCard(SkillCardSlotData skillCardSlotData, TreasureChestState treasureChestState)
        {
            this.SlotData = skillCardSlotData;
            this.SlotData.State = treasureChestState;
            this.UpdateTreasureSlotSkillCard(this.SlotData, true);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the controller-wide double mode alone makes this
        /// true, and slot data is consulted only when that mode is off.
        /// </summary>
        public bool IsDoubleCard()
        {
            return TreasureRoomController.IsDoubleCardMode || this.SlotData != null && this.SlotData.IsDoubleCard;
        }

        /// <summary>
        /// The controller and feedback events are static and hold this instance while subscribed;
        /// OnDisable removes each handler added here, so disabled cards ignore them.
        /// </summary>
        private void OnEnable()
        {
            TreasureRoomController.OnSkillCardSlotUpdated += HandleOnSkillCardSlotUpdated;
            TreasureRoomController.OnTreasureRoomCardModeChanged += HandleOnTreasureRoomCardModeChanged;
            TreasureRoomController.OnSkillCardPurchased += HandleOnSkillCardPurchased;

            UIFeedbackController.OnFeedbackScreenOpened += HandleOnFeedbackScreenOpened;
            UIFeedbackController.OnFeedbackScreenClosed += HandleOnFeedbackScreenClosed;
        }

        private void OnDisable()
        {
            TreasureRoomController.OnSkillCardSlotUpdated -= HandleOnSkillCardSlotUpdated;
            TreasureRoomController.OnTreasureRoomCardModeChanged -= HandleOnTreasureRoomCardModeChanged;
            TreasureRoomController.OnSkillCardPurchased -= HandleOnSkillCardPurchased;

            UIFeedbackController.OnFeedbackScreenOpened -= HandleOnFeedbackScreenOpened;
            UIFeedbackController.OnFeedbackScreenClosed -= HandleOnFeedbackScreenClosed;
        }

        /// <summary>
        /// Deactivates the FX object itself, which is separate from the emission flag that
        /// InitSkillCard toggles.
        /// </summary>
        private void HandleOnFeedbackScreenOpened()
        {
            if (this.skillCardCanBeOpenedFX != null)
            {
                this.skillCardCanBeOpenedFX.gameObject.SetActive(false);
            }
        }

        private void HandleOnFeedbackScreenClosed()
        {
            if (this.skillCardCanBeOpenedFX != null)
            {
                this.skillCardCanBeOpenedFX.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Every enabled card receives every slot update, so events for other slot ids are dropped
        /// here. Reading SlotData may trigger a fresh lookup, and the update is skipped only when
        /// that still yields null.
        /// </summary>
        private void HandleOnSkillCardSlotUpdated(SkillCardSlotData newStateData, bool isAfterPurchase)
        {
            if (this.SkillSlotId != newStateData.SlotId)
            {
                return;
            }
            if (this.SlotData == null)
            {
                DebugController.LogError("Unable to Update SkillCardSlot of Id " + this.SkillSlotId + ", SlotState is NULL!");
                return;
            }

            this.UpdateTreasureSlotSkillCard(newStateData, isAfterPurchase);
        }

        /// <summary>
        /// The badge is recomputed from SlotData.ShowDoubleCardBadge rather than from the passed
        /// mode flag.
        /// </summary>
        private void HandleOnTreasureRoomCardModeChanged(bool isDoubleCardMode)
        {
            SetDoubleCardBadge();
        }

        /// <summary>
        /// The price comes from a controller call with no slot argument, so every enabled card
        /// refreshes its price text on any purchase.
        /// </summary>
        private void HandleOnSkillCardPurchased(int slotIndex)
        {
            this.SetUnlockPrice();
        }

        /// <summary>
        /// When the badge is shown, each child Text restarts at alpha 0 and scale 0. It waits 0.25
        /// s, then fades in while growing to 1.2 over 0.25 s, shrinks back to 1 over the next 0.25
        /// s, and ends with a 0.25 s interval, 1 s in all. Each call starts new sequences.
        /// </summary>
        private void SetDoubleCardBadge()
        {
            if (this.SkillSlotId == -1)
            {
                return;
            }
            if (this.treasureSlotSkillCardDoubleBadge != null)
            {
                if (this.SlotData.ShowDoubleCardBadge())
                {
                    this.treasureSlotSkillCardDoubleBadge.SetActive(true);

                    Text[] txtComps = this.treasureSlotSkillCardDoubleBadge.GetComponentsInChildren<Text>();
                    for (int i = 0; i < txtComps.Length; i++)
                    {
                        Text txt = txtComps[i];
                        txt.color = new Color(1, 1, 1, 0);
                        txt.transform.localScale = Vector3.zero;
                        Sequence animSeq = DOTween.Sequence();
                        animSeq.Insert(0, txt.DOFade(1, 0.25f));
                        animSeq.Insert(0, txt.transform.DOScale(Vector3.one * 1.2f, 0.25f));
                        animSeq.Insert(0.25f, txt.transform.DOScale(Vector3.one, 0.25f));
                        animSeq.PrependInterval(0.25f);
                        animSeq.AppendInterval(0.25f);
                        animSeq.Play();
                    }
                }
                else
                {
                    // Reached only when ShowDoubleCardBadge returned false, so this call hides the
                    // badge.
                    this.treasureSlotSkillCardDoubleBadge.SetActive(this.SlotData.ShowDoubleCardBadge());
                }
            }
        }

        /// <summary>
        /// The instant path sets the text directly. The animated path fades out over 0.15 s, reads
        /// the title when the fade completes, so it reflects SlotData at that moment, then fades
        /// back in over 0.15 s after a 0.75 s delay.
        /// </summary>
        private void SetupSkillCardSlotTitle(bool isInit)
        {
            if (this.treasureSlotSkillCardTitle == null)
            {
                return;
            }
            this.treasureSlotSkillCardTitle.gameObject.SetActive(true);
            if (isInit)
            {
                this.treasureSlotSkillCardTitle.text = this.GetSkillCardSlotTitle();
            }
            else
            {
                this.treasureSlotSkillCardTitle.DOFade(0, 0.15f).OnComplete(() =>
                    {
                        this.treasureSlotSkillCardTitle.text = this.GetSkillCardSlotTitle();
                        this.treasureSlotSkillCardTitle.DOFade(1, 0.15f).SetDelay(0.75f);
                    });
            }
        }

        private void SetUnlockPrice()
        {
            if (this.treasureSlotSkillCardPriceText != null)
            {
                this.treasureSlotSkillCardPriceText.text = TreasureRoomController.GetCurrentSkillCardPrice().ToString();
            }
        }

        /// <summary>
        /// A star count of -1 or less is clamped to 0 before the int overload is called, so that
        /// overload's -1 default, which falls back to activeSkillData.Stars, is never triggered
        /// from here.
        /// </summary>
        private void SetStars(TreasureChest chest)
        {
            if (chest != null && SlotData.State == TreasureChestState.Opened)
            {
                int count = chest.GetChosenContentStars();
                SetStars(count <= -1 ? (0) : count);
            }
            else
            {
                SetStars(0);
            }
        }

        /// <summary>
        /// Chooses the icon from the type of the chosen chest content, and returns a new empty
        /// Sprite when there is no slot data or chest, or the type is unknown. For a potion,
        /// ProductID must parse as an int buff id, since int.Parse throws otherwise. A skill icon
        /// comes from activeSkillData, not from the chest entry.
        /// </summary>
        private Sprite GetSkillCardIconSprite()
        {
            if (this.SlotData == null || this.SlotData.Chest == null)
            {
                return new Sprite();
            }

            switch (this.SlotData.Chest.ChestContents[this.SlotData.Chest.ChosenContentIndex].Type)
            {
                case RewardType.Globes:
                    return SpritePool.Instance.GetCurrencySprite(RewardType.Globes);

                case RewardType.Gold:
                    return SpritePool.Instance.GetCurrencySprite(RewardType.Gold);

                case RewardType.Rubies:
                    return SpritePool.Instance.GetCurrencySprite(RewardType.Rubies);

                case RewardType.Potion:
                    return SpritePool.Instance.GetPotionSprite(BuffController.Instance.GetBuffByID(int.Parse(this.SlotData.Chest.ChestContents[this.SlotData.Chest.ChosenContentIndex].ProductID)).Effect.EffectType);

                case RewardType.Skill:
                    return SpritePool.Instance.GetActiveSkillSprite(this.activeSkillData.SkillType);

                default:
                    return new Sprite();
            }
        }

        /// <summary>
        /// Currency and potion contents share background sprite 4, and a skill uses its star count
        /// as the sprite index; a 3-star skill requests GetSkillCardBackgroundSprite(3).
        /// </summary>
        private Sprite GetSkillCardBackgroundIconSprite()
        {
            if (this.SlotData == null || this.SlotData.Chest == null)
            {
                return new Sprite();
            }

            switch (this.SlotData.Chest.ChestContents[this.SlotData.Chest.ChosenContentIndex].Type)
            {
                case RewardType.Gold:
                case RewardType.Rubies:
                case RewardType.Potion:
                case RewardType.Globes:
                    return SpritePool.Instance.GetSkillCardBackgroundSprite(4);

                case RewardType.Skill:
                    return SpritePool.Instance.GetSkillCardBackgroundSprite(this.activeSkillData.Stars);

                default:
                    return new Sprite();
            }
        }

        /// <summary>
        /// Same mapping as the background icon, applied to the slot background: sprite 4 for
        /// currency and potion, and the skill's star count for a skill.
        /// </summary>
        private Sprite GetSkillCardSlotBackgroundSprite()
        {
            if (this.SlotData == null || this.SlotData.Chest == null)
            {
                return new Sprite();
            }

            switch (this.SlotData.Chest.ChestContents[this.SlotData.Chest.ChosenContentIndex].Type)
            {
                case RewardType.Gold:
                case RewardType.Rubies:
                case RewardType.Potion:
                case RewardType.Globes:
                    return SpritePool.Instance.GetSkillCardSlotBackgroundSprite(4);

                case RewardType.Skill:
                    return SpritePool.Instance.GetSkillCardSlotBackgroundSprite(this.activeSkillData.Stars);

                default:
                    return new Sprite();
            }
        }

        /// <summary>
        /// The title depends on the state. Empty gives an empty string, and Locked and ReadyToOpen
        /// give localized labels. Opened gives the RndValue number for currency content and
        /// otherwise the localized key built from the ProductID, so a ProductID of "A" looks up
        /// "SkillCard.A.Title". Unknown states give "&lt;ERROR&gt;".
        /// </summary>
        private string GetSkillCardSlotTitle()
        {
            TreasureChestState st = this.SlotData.State;
            switch (st)
            {
                case TreasureChestState.Empty:
                    return string.Empty;

                case TreasureChestState.Locked:
                    return Helpers.GetLocalizedString("SkillCardSlot.State.Locked.Title");

                case TreasureChestState.ReadyToOpen:
                    return Helpers.GetLocalizedString("SkillCardSlot.State.Unlocked.Title");

                case TreasureChestState.Opened:
                    // Used in the lookup key when there is no chest or no chosen content, so the
                    // title still resolves to some key.
                    string chosenContentProductId = "<unknown>";
                    ChestContent chosenChestContent = null;
                    if (this.SlotData.Chest != null)
                    {
                        chosenChestContent = this.SlotData.Chest.GetChosenChestContent();
                        if (chosenChestContent != null)
                        {
                            chosenContentProductId = chosenChestContent.ProductID;
                        }
                    }
                    else
                    {
                        DebugController.LogWarning("Unable to set SkillCardSlot-Title, chest is null!");
                    }

                    if (chosenChestContent != null && chosenChestContent.IsCurrency())
                    {
                        return chosenChestContent.RndValue.ToString();
                    }

                    return Helpers.GetLocalizedString("SkillCard." + chosenContentProductId + ".Title");

                default:
                    return "<ERROR>";
            }
        }
    }
}
