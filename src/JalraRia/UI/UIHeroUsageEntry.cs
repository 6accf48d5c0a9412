/*
 * Fills one row of a hero usage list with the hero's sprite, localized name and a fill bar for its
 * share of usage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIHeroUsageEntry : MonoBehaviour
    {
        [SerializeField] private Image heroImage;
        [SerializeField] private Text heroNameText;
        [SerializeField] private Image heroUsageFillbar;

        public void Init(global::Hero hero, float progress)
        {
            global::Hero.HeroIds heroId = (global::Hero.HeroIds) hero.Id;

            heroImage.sprite = SpritePool.Instance.GetHeroSprite(heroId);
            heroNameText.text = Helpers.GetLocalizedHeroNameFormHeroId(heroId);
            // Unity clamps fillAmount to 0..1, so out-of-range progress shows as empty or full.
            heroUsageFillbar.fillAmount = progress;
        }
    }
}
