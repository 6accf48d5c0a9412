using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The upgrades screen that holds the potion, skill card and treasure room pages (its hero
    /// page is the hero screen). It hands itself to the treasure room, whose rewards fly to this
    /// screen's counters and tabs.
    /// </summary>
    public class UIUpgradeScreen : MonoBehaviour
    {
        [SerializeField]
        private GuiShopPotionsMenu potionsMenu;

        [SerializeField]
        private UISkillCardMenu skillCardMenu;

        [SerializeField]
        private UiTreasureRoom treasureRoom;

        [SerializeField]
        private Transform goldTarget;

        [SerializeField]
        private Transform rubiesTarget;

        [SerializeField]
        private Transform globesTarget;

        [SerializeField]
        private Transform potionTarget;

        [SerializeField]
        private Transform skillCardTarget;

        private void Awake()
        {
            if (treasureRoom != null)
            {
                treasureRoom.Init(this);
            }
        }

        /// <summary>
        /// Shows the page of the given screen (Potions, SkillCardMenu or TreasureChamber) and hides
        /// the others.
        /// </summary>
        public void ShowPage(GameScreen page)
        {
            potionsMenu.gameObject.SetActive(page == GameScreen.Potions);
            skillCardMenu.gameObject.SetActive(page == GameScreen.SkillCardMenu);
            treasureRoom.gameObject.SetActive(page == GameScreen.TreasureChamber);
        }

        /// <summary>
        /// The side menu's tab toggles: a tab turned on opens its page, as the main screen opens
        /// them; a tab turned off does nothing.
        /// </summary>
        public void ActionShowHero(bool show)
        {
            ShowTab(show, GameScreen.Hero);
        }

        public void ActionShowSkillCards(bool show)
        {
            ShowTab(show, GameScreen.SkillCardMenu);
        }

        public void ActionShowPotions(bool show)
        {
            ShowTab(show, GameScreen.Potions);
        }

        public void ActionShowTreasureRoom(bool show)
        {
            ShowTab(show, GameScreen.TreasureChamber);
        }

        private static void ShowTab(bool show, GameScreen page)
        {
            if (show)
            {
                MainUIController.Instance.OpenScreen(GameScreen.Upgrades, page);
            }
        }

        /// <summary>
        /// Where a reward of the given type flies to: its counter, or the tab of its page. A type
        /// without a target (or an unset one) uses the screen's own position.
        /// </summary>
        public Vector3 GetChildObjectPosition(RewardType rewardType)
        {
            Transform target = null;
            switch (rewardType)
            {
                case RewardType.Gold:
                    target = goldTarget;
                    break;
                case RewardType.Rubies:
                    target = rubiesTarget;
                    break;
                case RewardType.Globes:
                    target = globesTarget;
                    break;
                case RewardType.Potion:
                    target = potionTarget;
                    break;
                case RewardType.Skill:
                    target = skillCardTarget;
                    break;
            }
            return target != null ? target.position : transform.position;
        }
    }
}
