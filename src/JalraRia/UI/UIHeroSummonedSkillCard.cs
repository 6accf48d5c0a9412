/*
 * Shows the player's current hero as a skill card, or a "summon hero" state when there is none,
 * and keeps that in step with the game. OnEnable subscribes to the current-hero-changed and
 * hero-timer-ended events and builds the initial state, and OnDisable unsubscribes and stops the
 * pulse. Each event goes through SetTimer, which flips between the hero card objects and the
 * summon-hero objects according to whether a hero is present. InitSkillCard fills the icon,
 * background sprites and title. StartSummonHeroAnimation raises a static event and loops a pulse
 * built by AnimateProbabilityPulse on the summon text, which StopTweens kills through the shared
 * pulseSequence field.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JalraRia.ActiveSkills;
using JalraRia.Hero;

namespace JalraRia.UI
{
    public class UIHeroSummonedSkillCard : UISkillCard
    {
        [SerializeField] private GameObject slotSkillCardObjects;
        [SerializeField] private GameObject slotSkillCardTopObjects;
        [SerializeField] private GameObject slotSkillCardSummonHeroTopObjects;
        [SerializeField] private Text slotSkillCardSummonText;
        [SerializeField] private GameObject slotSkillCardAppearFx;
        [SerializeField] private Text slotSkillCardHeroTitleText;

        /// <summary>
        /// Serialized default tint that the summon text pulses to; the inspector value replaces it.
        /// </summary>
        [SerializeField] private Color colorSummonHero = new Color(1, 0.5f, 0);

        /// <summary>
        /// Holds the looping pulse so StopTweens can kill it when the card is disabled.
        /// </summary>
        private Sequence pulseSequence;
        [SerializeField] protected global::Hero.HeroIds currentHero;

        public delegate void OnSummonHeroAnimationStartedHandler();

        public static event OnSummonHeroAnimationStartedHandler OnSummonHeroAnimationStarted;

        /// <summary>
        /// Sets the icon from the hero id that is passed in. The star-based background sprites come
        /// from the active hero skill data of the player's current nation's current hero, not from
        /// the parameter.
        /// </summary>
        public void InitSkillCard(global::Hero.HeroIds hero)
        {
            currentHero = hero;

            // Hides the amount badge, since the hero card does not show a count.
            skillCardAmountBackgroundImage.enabled = false;
            skillCardAmountText.text = string.Empty;
            skillCardIconImage.sprite = SpritePool.Instance.GetHeroSprite(currentHero);
            if (skillCardBackgroundIconImage != null)
            {
                skillCardBackgroundIconImage.sprite =
                    SpritePool.Instance.GetSkillCardBackgroundSprite(
                        SkillCardController.Instance.GetHeroSkillDataById(
                                Player.Instance.CurrentNation.GetCurrentHero().GetActiveHeroSkillDataId())
                            .Stars);
            }

            if (skillCardSlotBackgroundImage != null)
            {
                skillCardSlotBackgroundImage.sprite =
                    SpritePool.Instance.GetSkillCardSlotBackgroundSprite(
                        SkillCardController.Instance.GetHeroSkillDataById(
                                Player.Instance.CurrentNation.GetCurrentHero().GetActiveHeroSkillDataId())
                            .Stars);
            }

            // Builds a localization key from the enum name: it inserts a dot at index 4 and then
            // turns each underscore into a dot, so a name "AbcdEf_Gh" becomes "Abcd.Ef.Gh". Insert
            // throws if the name is shorter than four characters. Only the text before the first
            // space of the localized string is kept as the title.
            slotSkillCardHeroTitleText.text = I2.Loc.ScriptLocalization.Get(currentHero.ToString().Insert(4, ".").Replace("_", ".")).Split(" ".ToCharArray()[0])[0];
        }

        /// <summary>
        /// Subscribes before the early return, so the card still receives hero changes while no
        /// nation exists yet. OnDisable removes both handlers in every case.
        /// </summary>
        private void OnEnable()
        {
            Nation.OnCurrentHeroChanged += HandleOnCurrentHeroChanged;
            HeroTimer.OnHeroTimerEnded += HandleOnHeroTimerEnded;

            SetAppearFx(false);

            if (Player.Instance == null || Player.Instance.CurrentNation == null)
            {
                return;
            }

            // Runs first to set the visibility of the card and the summon objects. InitSkillCard
            // then fills the card only when a hero exists.
            SetTimer(Player.Instance.CurrentNation.GetCurrentHero());
            if (Player.Instance.CurrentNation.GetCurrentHero() != null)
            {
                InitSkillCard((global::Hero.HeroIds) Player.Instance.CurrentNation.GetCurrentHero().Id);
            }
            else
            {
                slotSkillCardObjects.SetActive(false);
            }
        }


        private void OnDisable()
        {
            StopTweens();
            Nation.OnCurrentHeroChanged -= HandleOnCurrentHeroChanged;
            HeroTimer.OnHeroTimerEnded -= HandleOnHeroTimerEnded;
        }

        /// <summary>
        /// A non-null hero rebuilds the card and fades the slot background from transparent to
        /// opaque over 0.25s. SetTimer then applies the final visibility, which hides the card
        /// again if the hero is null.
        /// </summary>
        private void HandleOnCurrentHeroChanged(global::Hero hero)
        {
            if (hero != null)
            {
                InitSkillCard((global::Hero.HeroIds) hero.Id);
                AppearCard();

                slotSkillCardObjects.SetActive(true);
                if (slotSkillCardTopObjects != null)
                {
                    slotSkillCardTopObjects.SetActive(true);
                }

                if (slotSkillCardSummonHeroTopObjects != null)
                {
                    slotSkillCardSummonHeroTopObjects.SetActive(false);
                }

                // Show Skill cards slot
                skillCardSlotBackgroundImage.gameObject.SetActive(true);
                skillCardSlotBackgroundImage.color = new Color(1, 1, 1, 0);
                skillCardSlotBackgroundImage.DOFade(1, 0.25f);
            }

            SetTimer(hero);
        }

        /// <summary>
        /// The hero id is ignored, and the end of the timer is handled the same as having no hero.
        /// </summary>
        private void HandleOnHeroTimerEnded(int heroId)
        {
            SetTimer(null);
        }

        
        /// <summary>
        /// With a hero, the card and its top objects are active and the summon-hero top is
        /// inactive. Without one, it is the other way round. The top objects are optional, so each
        /// is null-checked.
        /// </summary>
        private void SetTimer(global::Hero hero)
        {
            slotSkillCardObjects.SetActive(hero != null);
            if (slotSkillCardTopObjects != null)
            {
                slotSkillCardTopObjects.SetActive(hero != null);
            }

            if (slotSkillCardSummonHeroTopObjects != null)
            {
                slotSkillCardSummonHeroTopObjects.SetActive(hero == null);
            }
        }


        /// <summary>
        /// The static event fires only when audio is requested and has subscribers. The pulse then
        /// loops forever (-1 loops) after a 2s delay, and only if the summon text is assigned.
        /// </summary>
        private void StartSummonHeroAnimation(bool withAudioEvent)
        {
            if (withAudioEvent && OnSummonHeroAnimationStarted != null)
            {
                OnSummonHeroAnimationStarted();
            }

            if (slotSkillCardSummonText == null)
            {
                return;
            }

            pulseSequence = AnimateProbabilityPulse();
            pulseSequence.Play().SetLoops(-1).SetDelay(2);
        }


        private void StopTweens()
        {
            pulseSequence.Kill();
        }

        /// <summary>
        /// Prepending shifts the inserted tweens back by 0.5s. In each 1.5s loop the text waits
        /// 0.5s, grows to 1.2x and tints over 0.25s, returns to 1x and white over 0.25s, then waits
        /// 0.5s.
        /// </summary>
        private Sequence AnimateProbabilityPulse()
        {
            var sequence = DOTween.Sequence();
            sequence.Insert(0, slotSkillCardSummonText.rectTransform.DOScale(Vector3.one * 1.2f, 0.25f));
            sequence.Insert(0, slotSkillCardSummonText.DOColor(colorSummonHero, 0.25f));
            sequence.Insert(0.25f, slotSkillCardSummonText.rectTransform.DOScale(Vector3.one, 0.25f));
            sequence.Insert(0.25f, slotSkillCardSummonText.DOColor(Color.white, 0.25f));
            sequence.PrependInterval(0.5f);
            sequence.AppendInterval(0.5f);

            return sequence;
        }


        private void SetAppearFx(bool activate)
        {
            if (slotSkillCardAppearFx != null)
            {
                slotSkillCardAppearFx.SetActive(activate);
            }
        }
    }
}
