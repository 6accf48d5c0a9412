/*
 * Builds the hero selection list by creating one hero card for each HeroIds value except None.
 * Awake clears the content container first, so the list holds only these freshly created cards, in
 * enum order.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using JalraRia.Hero;

namespace JalraRia.UI
{
    public class UIHeroSelectorList : MonoBehaviour
    {
        [SerializeField]
        GameObject heroCardsContent;

        [SerializeField]
        GameObject heroCardPref;

        void Awake()
        {
            Helpers.ClearSlot(heroCardsContent);

            foreach (global::Hero.HeroIds heroType in System.Enum.GetValues(typeof(global::Hero.HeroIds)))
            {
                if (heroType == global::Hero.HeroIds.None) continue;
                CreateHeroEntry(heroType);
            }
        }

        void CreateHeroEntry(global::Hero.HeroIds heroId)
        {
            GameObject heroCard = (GameObject)Instantiate(heroCardPref, Vector3.zero, gameObject.transform.rotation);
            // After parenting, the local position and scale are reset, so each card sits at the
            // container's origin at unit scale whatever the container's own transform is.
            heroCard.transform.SetParent(heroCardsContent.transform);
            heroCard.transform.localPosition = Vector3.zero;
            heroCard.transform.localScale = Vector3.one;

            UIHeroSkillCard heroCardInfo = heroCard.GetComponent<UIHeroSkillCard>();
            heroCardInfo.InitSkillCard(heroId);
        }
    }
}
