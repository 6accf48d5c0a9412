/*
 * Extends the base skill card with a localized description and a title marker of one to three
 * stars. InitSkillCard runs the base setup first, then looks up the description under a key built
 * from the skill's ID, and shows the single star object that matches the skill's star count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIGambleSkillCard : UISkillCard
    {
        [SerializeField]
        Text gambleSkillCardInfoText;

        [SerializeField]
        GameObject gambleSkillCardTitleStar1Object;

        [SerializeField]
        GameObject gambleSkillCardTitleStar2Object;

        [SerializeField]
        GameObject gambleSkillCardTitleStar3Object;

        public override void InitSkillCard(ActiveSkills.ActiveSkillData skillData, bool isInit)
        {
            // Must run before the lookup below, which builds its key from the base member
            // activeSkillData rather than from the skillData argument.
            base.InitSkillCard(skillData, isInit);

            if (gambleSkillCardInfoText != null)
            {
                // An ID that prints as 7 gives the key "SkillCard.7.Description".
                gambleSkillCardInfoText.text = I2.Loc.ScriptLocalization.Get("SkillCard." + activeSkillData.ID.ToString() + ".Description");
            }

            SetTitleStars(skillData.Stars);
        }

        public Vector3 GetIconPosition()
        {
            return skillCardIconImage.transform.position;
        }

        void SetTitleStars(int stars)
        {
            // All three stars are hidden first, so at most one star object is active, and a count
            // outside 1 to 3 leaves none shown.
            gambleSkillCardTitleStar1Object.SetActive(false);
            gambleSkillCardTitleStar2Object.SetActive(false);
            gambleSkillCardTitleStar3Object.SetActive(false);

            switch(stars)
            {
                case 1:
                    {
                        gambleSkillCardTitleStar1Object.SetActive(true);
                        break;
                    }
                case 2:
                    {
                        gambleSkillCardTitleStar2Object.SetActive(true);
                        break;
                    }
                case 3:
                    {
                        gambleSkillCardTitleStar3Object.SetActive(true);
                        break;
                    }
            }
        }
    }
}
