using JalraRia.ActiveSkills;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// A card showing a currency reward (gold, rubies or globes): the currency's icon and the
    /// rolled amount, on the fixed background of non-skill rewards.
    /// </summary>
    public class UICurrencySkillCard : UISkillCard
    {
        [SerializeField]
        private Text currencySkillCardTitleText;

        public void InitSkillCard(Inapp_Billing.ChestContent chestContent)
        {
            if (chestContent == null)
            {
                return;
            }

            // A content not rolled yet shows the amount it will pay.
            if (chestContent.RndValue == 0)
            {
                chestContent.SetRandomValue();
            }

            if (SpritePool.Instance != null)
            {
                skillCardIconImage.sprite = SpritePool.Instance.GetCurrencySprite(chestContent.Type);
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
                skillCardAmountText.text = chestContent.RndValue.ToString();
            }
            if (currencySkillCardTitleText != null)
            {
                currencySkillCardTitleText.text = Helpers.GetLocalizedString("RewardType." + chestContent.Type);
            }
        }

        // A currency card holds no skill card data, so skill card events don't concern it.
        protected override void HandleOnSkillCardAmountChanged(ActiveSkillData skillData)
        {
        }

        protected override void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool selected)
        {
        }
    }
}
