/*
 * Shows a bonus skill card in a treasure slot and a percentage readout of the bonus item
 * probability that animates as it changes. ShowTreasureSlotBonusSkillCard marks the chest opened,
 * prepares a one-count copy of its skill and fades the card in. OnEnable subscribes to
 * TreasureRoomController events and starts a silent count-up; each probability change restarts the
 * Animate coroutine, which tweens the number, bounces the text and then loops a pulse chosen by
 * percentage band. A win forces a tween to 100, and a purchase swaps the card for the percentage
 * view. StopTweens runs before each new animation and on disable, so effects don't stack.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UITreasureSlotBonusSkillCard : UITreasureSlotSkillCard
    {
        public delegate void OnBonusItemProbabilityAnimationStartedHandler();
        /// <summary>
        /// Static, so subscribers hear every instance; raised only when Animate runs with
        /// withAudioEvent true, which happens on probability changes and not from OnEnable.
        /// </summary>
        public static event OnBonusItemProbabilityAnimationStartedHandler OnBonusItemProbabilityAnimationStarted;

        public delegate void OnBonusItemGameObjectDeactivatedHandler();
        /// <summary>
        /// Raised after a purchase has hidden the card objects and shown the percentage objects.
        /// </summary>
        public static event OnBonusItemGameObjectDeactivatedHandler OnBonusItemGameObjectDeactivated;


        [SerializeField]
        GameObject treasureSlotBonusSkillCardObjects;

        [SerializeField]
        GameObject treasureSlotBonusSkillCardPercentageObjects;

        [SerializeField]
        Text treasureSlotBonusSkillCardPercentageText;

        [SerializeField]
        GameObject treasureSlotSkillCardAppearFx;

        /// <summary>
        /// Last shown whole percentage, floor of probability times 100 (0.237 gives 23); the start
        /// value of the next count-up.
        /// </summary>
        float oldProbability;
        Sequence pulseSequence;
        /// <summary>
        /// Kept so StopTweens can stop an Animate coroutine that is still waiting.
        /// </summary>
        IEnumerator animateTask;

        [SerializeField]
        private Color colorMediumProbability = new Color(1.0f, 0.5f, 0.0f);
        [SerializeField]
        private Color colorHighProbability = Color.red;
        [SerializeField]
        private Color colorWonProbability = Color.green;

        public void ShowTreasureSlotBonusSkillCard(SkillCardSlotData skillCardSlotData)
        {
            skillCardSlotData.Chest.State = TreasureChestState.Opened;

            SlotData = skillCardSlotData;

            // Prepare skill card
            ActiveSkills.ActiveSkillData chestContent = SlotData.GetActiveSkillDataOfChestContent();
            if (chestContent != null)
            {
                // Amount is set on the CopyValues result, not on chestContent; if chestContent is
                // null, activeSkillData keeps its previous value.
                activeSkillData = chestContent.CopyValues();
                activeSkillData.Amount = 1;
            }

            InitSkillCard(activeSkillData, true);

            // Initialize without probability
            treasureSlotBonusSkillCardObjects.SetActive(true);
            // The percentage stays hidden until a skill card is purchased.
            treasureSlotBonusSkillCardPercentageObjects.SetActive(false);

            // Fade in background
            treasureSlotFilledBackgroundImage.gameObject.SetActive(true);
            // Alpha is zeroed first so DOFade runs from 0 to 1 over 0.25 s.
            treasureSlotFilledBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
            treasureSlotFilledBackgroundImage.DOFade(1, 0.25f);

            // Fade/bounce in card
            AppearCard();
        }


        void OnEnable()
        {
            TreasureRoomController.OnBonusItemProbabilityChanged += HandleOnBonusItemProbabilityChanged;
            TreasureRoomController.OnBonusItemWon += HandleOnBonusItemWon;
            TreasureRoomController.OnSkillCardPurchased += HandleOnSkillCardPurchased;

            SkillSlotId = 99;
            SetAppearFx(false);

            // Seeded with the current value, so the enable animation counts from a value to
            // itself: 0.35 gives 35, no bounce, a 0.5 s wait, then the medium pulse.
            oldProbability = Mathf.FloorToInt(TreasureRoomController.BonusItemProbability * 100);

            // Fade in text numbers
            StartProbabilityAnimation(false);
        }

        void OnDisable()
        {
            // Runs before unsubscribing so no coroutine or tween outlives the disabled card.
            StopTweens();

            TreasureRoomController.OnBonusItemProbabilityChanged -= HandleOnBonusItemProbabilityChanged;
            TreasureRoomController.OnBonusItemWon -= HandleOnBonusItemWon;
            TreasureRoomController.OnSkillCardPurchased -= HandleOnSkillCardPurchased;
        }


        /// <summary>
        /// On bonus item probability increased: Count up numbers
        /// </summary>
        void HandleOnBonusItemProbabilityChanged()
        {
            StartProbabilityAnimation(true);
        }

        void StartProbabilityAnimation(bool withAudioEvent)
        {
            // Stops a pending coroutine and resets the text so a fast second change starts from a
            // clean state.
            StopTweens();

            animateTask = Animate(withAudioEvent);
            StartCoroutine(animateTask);
        }


        /// <summary>
        /// On bonus item won: Special treatment!
        /// </summary>
        void HandleOnBonusItemWon(TreasureChest chest)
        {
            // A win overrides any count-up or pulse in progress.
            StopTweens();

            AnimateWon();
        }

        /// <summary>
        /// slotId is not read, so any purchase hides this card.
        /// </summary>
        void HandleOnSkillCardPurchased(int slotId)
        {
            SetAppearFx(false);
            treasureSlotBonusSkillCardObjects.SetActive(false);
            treasureSlotBonusSkillCardPercentageObjects.SetActive(true);

            if (OnBonusItemGameObjectDeactivated != null)
            {
                OnBonusItemGameObjectDeactivated();
            }
        }

        void OnTreasureSlotSkillCardAppearScaleComplete()
        {
            SetAppearFx(true);
        }

        IEnumerator Animate(bool withAudioEvent)
        {
            // Read once, before the wait, so changes during this run are picked up only by the
            // next one.
            int newProbalilty = Mathf.FloorToInt(TreasureRoomController.BonusItemProbability * 100);

            yield return new WaitForSeconds(0.01f);
            _ = DOTween.To(AnimateProbability, oldProbability, newProbalilty, 0.5f).SetEase(Ease.Linear);

            if (withAudioEvent && OnBonusItemProbabilityAnimationStarted != null)
            {
                OnBonusItemProbabilityAnimationStarted();
            }

            // The 1.2 scale yoyos twice at 0.5 s, taking 1 s, which matches the wait below;
            // oldProbability is only updated when the value changed.
            if ((int)oldProbability != newProbalilty)
            {
                _ = treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one * 1.2f, 0.5f).ChangeStartValue(Vector3.one).SetLoops(2, LoopType.Yoyo);

                oldProbability = newProbalilty;
                yield return new WaitForSeconds(1f);
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Below 20 there is no pulse: 15 kills it, 25 gives the medium band, 45 the high band,
            // 99 or more the won band.
            if (newProbalilty >= 20)
            {
                pulseSequence = AnimateProbabilityPulse(newProbalilty);
                // Loops forever after a 2 s delay until StopTweens kills it.
                pulseSequence.Play().SetLoops(-1).SetDelay(2f);
            }
            else
            {
                pulseSequence.Kill();
            }
        }

        void AnimateWon()
        {
            // Counts from the last shown value; oldProbability is not set to 100 here.
            _ = DOTween.To(AnimateProbability, oldProbability, 100, 0.5f).SetEase(Ease.Linear);

            pulseSequence = AnimateProbabilityPulse(100);
            // Played once, without loops, unlike the pulse in Animate.
            _ = pulseSequence.Play();
        }

        void StopTweens()
        {
            if (animateTask != null)
            {
                StopCoroutine(animateTask);
            }

            treasureSlotBonusSkillCardPercentageText.DOKill();
            pulseSequence.Kill();

            // Resets colour, scale and rotation so a pulse killed midway leaves no tint or
            // distortion.
            treasureSlotBonusSkillCardPercentageText.color = Color.white;
            treasureSlotBonusSkillCardPercentageText.rectTransform.localScale = Vector3.one;
            treasureSlotBonusSkillCardPercentageText.rectTransform.localRotation = Quaternion.identity;
        }

        void AnimateProbability(float probalilty)
        {
            // Rounds the tweened float, so 23.6 shows as "24%".
            treasureSlotBonusSkillCardPercentageText.text = Mathf.RoundToInt(probalilty) + "%";
        }

        /// <summary>
        /// Builds an unplayed sequence; every band grows and tints the text, then returns it to
        /// unit scale.
        /// </summary>
        Sequence AnimateProbabilityPulse(float probability)
        {
            Sequence sequence = DOTween.Sequence();

            // Won band: body 1.5 s plus 0.25 s on each side, 2 s in all; the colour is not tweened
            // back to white.
            if (probability >= 99)
            {
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one * 1.75f, 0.5f));
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.DOColor(colorWonProbability, 0.5f));
                _ = sequence.Insert(0, treasureSlotBonusSkillCardPercentageText.rectTransform.DOShakeRotation(0.75f, new Vector3(0, 0, 10), 20));
                _ = sequence.Insert(1, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one, 0.5f));

                _ = sequence.PrependInterval(0.25f);
                _ = sequence.AppendInterval(0.25f);

            }
            else if (probability >= 40)
            {
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one * 1.5f, 0.25f));
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.DOColor(colorHighProbability, 0.25f));
                _ = sequence.Insert(0, treasureSlotBonusSkillCardPercentageText.rectTransform.DOShakeRotation(0.5f, new Vector3(0, 0, 20), 30));
                _ = sequence.Insert(0.5f, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one, 0.25f));
                _ = sequence.Insert(0.5f, treasureSlotBonusSkillCardPercentageText.DOColor(Color.white, 0.25f));

                _ = sequence.PrependInterval(0.5f);
                _ = sequence.AppendInterval(0.5f);

            }
            else
            {
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one * 1.2f, 0.25f));
                _ = sequence.Insert(0f, treasureSlotBonusSkillCardPercentageText.DOColor(colorMediumProbability, 0.25f));
                _ = sequence.Insert(0.25f, treasureSlotBonusSkillCardPercentageText.rectTransform.DOScale(Vector3.one, 0.25f));
                _ = sequence.Insert(0.25f, treasureSlotBonusSkillCardPercentageText.DOColor(Color.white, 0.25f));

                _ = sequence.PrependInterval(0.5f);
                _ = sequence.AppendInterval(0.5f);
            }

            return sequence;
        }

        void SetAppearFx(bool activate)
        {
            // The effect object may be left unassigned; then this does nothing.
            if (treasureSlotSkillCardAppearFx != null)
            {
                treasureSlotSkillCardAppearFx.SetActive(activate);
            }
        }
    }
}
