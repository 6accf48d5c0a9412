/*
 * A slot card shows one chosen active skill, or an empty placeholder when its skill type is None.
 * InitSkillCard fills the slot's colors, title, remove button and empty/filled visuals, and on a
 * non-initial fill restarts the appear animation. Static controller events, subscribed only while
 * the card is enabled, recolor the card and toggle its remove button when this skill's selection
 * changes. The appear effect object stays hidden until the appear tween finishes.
 */
using DG.Tweening;
using JalraRia.ActiveSkills;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public partial class UISelectedSkillCard : UISkillCard
    {
        [SerializeField]
        private Text selectedSkillCardText;

        [SerializeField]
        private GameObject goEmptySlot;

        [SerializeField]
        private GameObject goFilledSlot;

        [SerializeField]
        private GameObject selectedSkillCardAppearFx;

        [SerializeField]
        private Button selectedSkillCardRemoveButton = null;

        /// <summary>
        /// Handle to the running appear tween, kept so a refill can kill it before starting
        /// another.
        /// </summary>
        private Tweener selectedSkillCardAppearTweener = null;

        /// <summary>
        /// Appear tween length in seconds.
        /// </summary>
        private const float selectedSkillCardAppearTweenerDuration = 0.2f;

        public void ActionRemoveSkill()
        {
            // Removal goes through the shared controller, which then raises the selection event
            // that updates this card.
            SkillCardController.Instance.RemoveSkillFromSelection(this.activeSkillData);
        }

        public override void InitSkillCard(ActiveSkillData skillData, bool isInit)
        {
            if (!isInit)
            {
                // Shrinks the icon to 1% before the base setup so it starts nearly invisible; the
                // tween-finished callback restores full scale.
                this.skillCardIconImage.transform.localScale = Vector3.one * 0.01f;
            }

            base.InitSkillCard(skillData, isInit);

            // Icon, background and amount colors switch to the activated tint only when the
            // controller lists this ID as selected, while the health bar parts below are tinted
            // regardless.
            if (SkillCardController.Instance.GetCurrentSelectedSkillIds().Contains(skillData.ID))
            {
                this.skillCardIconImage.color = this.activatedIconColor;

                if (this.skillCardBackgroundIconImage != null)
                {
                    skillCardBackgroundIconImage.color = activatedIconColor;
                }

                if (this.skillCardAmountBackgroundImage != null)
                {
                    skillCardAmountBackgroundImage.color = activatedIconColor;
                }
            }

            if (this.selectedSkillCardHealthbarBackground != null)
            {
                this.selectedSkillCardHealthbarBackground.color = this.activatedIconColor;
            }
            if (this.selectedSkillCardHealthBar != null)
            {
                this.selectedSkillCardHealthBar.color = this.activatedIconColor;
            }

            // Reads activeSkillData after the base call rather than the skillData argument; type
            // None means the slot is empty.
            bool hasSkill = (this.activeSkillData.SkillType != ActiveSkillType.None);

            if(this.selectedSkillCardRemoveButton != null)
            {
                this.selectedSkillCardRemoveButton.gameObject.SetActive(hasSkill);
            }

            // The title key is built from the ID, so ID 7 becomes "SkillCard.7.Title".
            this.selectedSkillCardText.text = I2.Loc.ScriptLocalization.Get("SkillCard." + skillData.ID + ".Title");

            if(this.goEmptySlot != null)
            {
                this.goEmptySlot.SetActive(!hasSkill);
            }
                
            this.goFilledSlot.SetActive(hasSkill);

            // Animates only on a later refill that holds a skill; killing first keeps two appear
            // tweens from running at once.
            if(hasSkill && !isInit)
            {
                KillTween();
                AppearCard();
            }
        }

        public override void SetState(bool isFold = false, bool isInit = false)
        {
            base.SetState(isFold, isInit);
            // Clears the title after the base state change.
            this.selectedSkillCardText.text = string.Empty;
        }

        public bool IsThisSlotInUse()
        {
            // Null check first, so a slot with no data counts as unused.
            return this.activeSkillData != null && (this.activeSkillData.SkillType != ActiveSkillType.None);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Hides the appear effect so it can show again only after a new tween completes.
            if (selectedSkillCardAppearFx != null)
            { 
                selectedSkillCardAppearFx.SetActive(false);
            }

            // These static subscriptions are undone in OnDisable, so disabled cards stop reacting.
            SkillCardController.OnSkillCardSelectionStateChanged += HandleOnSkillCardSelectionStateChanged;
            SkillCardController.OnSkillCardAmountChanged += HandleOnSkillCardAmountChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SkillCardController.OnSkillCardSelectionStateChanged -= HandleOnSkillCardSelectionStateChanged;
            SkillCardController.OnSkillCardAmountChanged -= HandleOnSkillCardAmountChanged;
        }

        /// <summary>
        /// Empty override, so amount changes do not run the base handling on this card.
        /// </summary>
        protected override void HandleOnSkillCardAmountChanged(ActiveSkillData skillData)
        {
        }

        protected override void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool selected)
        {
            base.HandleOnSkillCardSelectionStateChanged(skillData, selected);

            // Events for other skills are ignored; matching is by ID.
            if (this.activeSkillData != null && this.activeSkillData.ID == skillData.ID)
            {
                if(selected)
                {
                    this.skillCardIconImage.color = this.activatedIconColor;
                   
                    if (this.skillCardBackgroundIconImage != null)
                    {
                        skillCardBackgroundIconImage.color = activatedIconColor;
                    }

                    if (this.skillCardAmountBackgroundImage != null)
                    {
                        skillCardAmountBackgroundImage.color = activatedIconColor;
                    }

                    if(this.selectedSkillCardHealthBar != null)
                    {
                        this.selectedSkillCardHealthBar.color = this.activatedIconColor;
                    }

                    if(this.selectedSkillCardHealthbarBackground != null)
                    {
                        this.selectedSkillCardHealthbarBackground.color = this.activatedIconColor;
                    }
                }

                if(this.selectedSkillCardRemoveButton != null)
                {
                    // The remove button is shown exactly when this skill is selected.
                    this.selectedSkillCardRemoveButton.gameObject.SetActive(selected);
                }

                if (!selected && this.selectedSkillCardAppearFx != null)
                {
                    this.selectedSkillCardAppearFx.SetActive(false);
                }
            }
        }

        private void OnSelectedSkillCardAppearTweenerFinished()
        {
            this.skillCardIconImage.transform.localScale = Vector3.one;

            if (this.selectedSkillCardAppearFx != null)
            {
                this.selectedSkillCardAppearFx.SetActive(true);
            }
        }

        private void KillTween()
        {
            if (this.selectedSkillCardAppearTweener != null)
            {
                // With false, DOTween stops the tween without completing it, so its end state is
                // not applied.
                this.selectedSkillCardAppearTweener.Kill(false);
            }
        }
    }
}
