using JalraRia.ActiveSkills;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// A card showing a potion (e.g. a level-up reward or the potion a rival used): its icon, the
    /// number of potions it gives and its title, on the fixed potion background.
    /// </summary>
    public class UIPotionSkillCard : UISkillCard
    {
        [SerializeField]
        private Text potionSkillCardTitleText;

        private Buff buff;

        /// <summary>
        /// isInit shows the card face up at once; otherwise it flips open.
        /// </summary>
        public void InitSkillCard(Buff potion, bool isInit)
        {
            buff = potion;
            if (buff == null)
            {
                return;
            }

            if (buff.Effect != null && SpritePool.Instance != null)
            {
                skillCardIconImage.sprite = SpritePool.Instance.GetPotionSprite(buff.Effect.EffectType);
            }
            else if (buff.Icon != null)
            {
                skillCardIconImage.sprite = buff.Icon;
            }

            if (SpritePool.Instance != null)
            {
                if (skillCardBackgroundIconImage != null)
                {
                    skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(4);
                }
                if (skillCardSlotBackgroundImage != null)
                {
                    skillCardSlotBackgroundImage.sprite = SpritePool.Instance.GetSkillCardSlotBackgroundSprite(4);
                }
            }

            skillCardIconImage.color = activatedIconColor;

            if (skillCardAmountText != null)
            {
                skillCardAmountText.text = buff.Usages > 1 ? "x" + buff.Usages : string.Empty;
            }
            if (skillCardAmountBackgroundImage != null)
            {
                skillCardAmountBackgroundImage.enabled = buff.Usages > 1;
            }

            if (potionSkillCardTitleText != null)
            {
                potionSkillCardTitleText.text = Helpers.GetLocalizedString(buff.Title);
            }

            SetState(false, isInit);
        }

        // A potion card holds no skill card data, so skill card events don't concern it.
        protected override void HandleOnSkillCardAmountChanged(ActiveSkillData skillData)
        {
        }

        protected override void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool selected)
        {
        }
    }
}
