/*
 * Presents one hero as a selectable card and keeps all hero cards in step through the static
 * OnHeroCardSelected event. Selecting a card raises that event. Every enabled card, including the
 * sender, handles it: the matching card gets a pulsing highlight and the others return to the
 * default background. InitSkillCard fills the card and, when animate is true, auto-selects the
 * nation's current hero, or Vikings_Nurgrim when none is set. Star choices raised by
 * UIHeroSkillSummonDetails update the stored star count and the background sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalraRia.UI
{
    public class UIHeroSkillCard : UISkillCard
    {
		public delegate void OnHeroCardSelectedHandler(global::Hero.HeroIds selectedHero);
        /// <summary>
        /// Static, so one event is shared by every card and every listener; subscribers receive the
        /// selected hero's ID.
        /// </summary>
        public static event OnHeroCardSelectedHandler OnHeroCardSelected;

        [SerializeField]
        GameObject goEmptySlot;

        [SerializeField]
        GameObject goFilledSlot;

        [SerializeField]
        GameObject selectedPotionCardFx;

        [SerializeField]
        Text heroSkillCardTitleText;

        [SerializeField]
        protected global::Hero.HeroIds currentHero;

        /// <summary>
        /// Star tier used for background sprites; it stays 1 until the card is set up as the
        /// current hero or a star is chosen, and IAP-unlocked heroes use 3.
        /// </summary>
        int currentStars = 1;

        public void ActionSelectCard()
        {
            // The null check skips raising the event when nothing is subscribed; the highlight
            // call below still runs.
            if(OnHeroCardSelected != null)
            {
                OnHeroCardSelected(currentHero);
            }

            QuickPunchHighlightCard();
        }

        public void InitSkillCard(global::Hero.HeroIds hero, bool animate = true)
        {
            currentHero = hero;
            // A None hero shows the empty slot and returns at once, skipping all other setup.
            bool isEmpty = currentHero == global::Hero.HeroIds.None;

            if (goEmptySlot != null && goFilledSlot != null)
            {
                goEmptySlot.SetActive(isEmpty);
                goFilledSlot.SetActive(!isEmpty);
            }

            if (isEmpty) return;

            if(selectedPotionCardFx != null)
            {
                selectedPotionCardFx.SetActive(false);
            }

            if (skillCardAmountBackgroundImage != null)
            {
                skillCardAmountBackgroundImage.enabled = false;
            }

            if (skillCardAmountText != null)
            {
                skillCardAmountText.text = string.Empty;
            }

            skillCardIconImage.sprite = SpritePool.Instance.GetHeroSprite(currentHero);

            global::Hero heroData = Player.Instance.CurrentNation.GetHeroByID((int)currentHero);
            if (imageBannerPurchased != null)
            {
                // The purchased banner appears only when the nation has this hero and its
                // IapUnlocked flag is set.
                imageBannerPurchased.gameObject.SetActive(heroData != null && heroData.IapUnlocked);
            }

            if (Player.Instance.CurrentNation.GetCurrentHero() != null)
            {
                if ((int)currentHero == Player.Instance.CurrentNation.GetCurrentHero().Id)
                {
                    // For the current hero, an IAP-unlocked hero gets 3 stars; otherwise the count
                    // is the star rating of the hero's active skill data.
                    currentStars = heroData.IapUnlocked ? 3 : ActiveSkills.SkillCardController.Instance.GetHeroSkillDataById(Player.Instance.CurrentNation.GetCurrentHero().GetActiveHeroSkillDataId()).Stars;

                    // With animate false, the card is filled without raising the selection event,
                    // so no other card reacts.
                    if (animate)
                    {
                        ActionSelectCard();
                    }
                }
            }
            else if (currentHero == global::Hero.HeroIds.Vikings_Nurgrim)
            {
                if (animate)
                {
                    ActionSelectCard();
                }
            }

            // Cards that are not the current hero keep their earlier currentStars, which defaults
            // to 1.
            SetStars(currentStars);

            if(heroSkillCardTitleText != null)
            {
                heroSkillCardTitleText.text = Helpers.GetLocalizedHeroNameFormHeroId(currentHero);
            }
        }

        public void SetStars(int stars)
        {
            if(skillCardBackgroundIconImage != null)
            {
                skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(stars);
            }

            if (skillCardSlotBackgroundImage != null)
            {
                skillCardSlotBackgroundImage.sprite = SpritePool.Instance.GetSkillCardSlotBackgroundSprite(stars);
            }
        }

        void OnEnable()
        {
            // The card subscribes to its own static event, so the card that raises a selection
            // also runs the handler and lights its own highlight.
            OnHeroCardSelected += HandleOnHeroCardSelected;
            UIHeroSkillSummonDetails.OnHeroSkillStarSelected += HandleOnHeroSkillStarSelected;
        }

        void OnDisable()
        {
            OnHeroCardSelected -= HandleOnHeroCardSelected;
            UIHeroSkillSummonDetails.OnHeroSkillStarSelected -= HandleOnHeroSkillStarSelected;
        }

        void HandleOnHeroSkillStarSelected(global::Hero.HeroIds selectedHero, int star)
        {
            global::Hero heroData = Player.Instance.CurrentNation.GetHeroByID((int)currentHero);
            // Runs on every card, matching or not; a non-IAP card given star 2 here stores 2 and
            // shows the 2-star background if it is selected later.
            currentStars = heroData.IapUnlocked ? 3 : star;

			if (currentHero == selectedHero)
			{
			    if(skillCardBackgroundIconImage != null)
			    {
				    skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(heroData.IapUnlocked ? 3 : star);
			    }
			}
			else
			{
			    if(skillCardBackgroundIconImage != null)
			    {
				    // Non-matching cards show the 1-star background, or the 3-star one when
				    // IAP-unlocked.
				    skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(heroData.IapUnlocked ? 3 : 1);
			    }
			}
        }

        void HandleOnHeroCardSelected(global::Hero.HeroIds selectedHero)
        {
            global::Hero heroData = Player.Instance.CurrentNation.GetHeroByID((int)currentHero);

            if (currentHero == selectedHero)
            {
                selectedPotionCardFx.SetActive(true);

                // Clean up
                selectedPotionCardFx.transform.DOKill(true);
                selectedPotionCardFx.GetComponentInChildren<Image>().DOKill(true);

                // Reset color so we have a correct start
                selectedPotionCardFx.GetComponentInChildren<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.4f);

                // Fades alpha from 0.4 to 1 and back, one second each way, forever; the next tween
                // pulses the scale between 1 and 1.03 on the same rhythm.
                selectedPotionCardFx.GetComponentInChildren<Image>().DOFade(1.0f, 1.0f).ChangeStartValue(0.4f).SetLoops(-1, LoopType.Yoyo);
                selectedPotionCardFx.transform.DOScale(1.03f, 1.0f).ChangeStartValue(1.0f).SetLoops(-1, LoopType.Yoyo);

                if(skillCardBackgroundIconImage != null)
                {
                    skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(currentStars);
                }
            }
            else
            {
                selectedPotionCardFx.SetActive(false);

                if(skillCardBackgroundIconImage != null)
                {
                    skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(heroData.IapUnlocked ? 3 : 1);
                }
            }
        }
    }
}
