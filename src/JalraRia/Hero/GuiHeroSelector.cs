using I2.Loc;
using JalraRia.UI;
using JalraRia.UpgradeSystem;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.Hero {
    /// <summary>
    /// Part of the hero selection menu. Represents one selectable hero.
    /// </summary>
    public class GuiHeroSelector : MonoBehaviour {
        /// <summary>
        /// The referenced hero.
        /// </summary>
        public Hero Hero;
        /// <summary>
        /// Ribbon shown when user needs to reach a certain level.
        /// </summary>
        [SerializeField]public GameObject RibbonLock;
        /// <summary>
        /// Ribbon shown when user doesn't own the hero yet.
        /// </summary>
        [SerializeField]public GameObject RibbonNotOwned;

        /// <summary>
        /// Hero image.
        /// </summary>
        [SerializeField]
        private Image imageHero;
        /// <summary>
        /// Image behind hero image.
        /// </summary>
        [SerializeField]
        private Image imageBackground;
        /// <summary>
        /// Hero selected frame image.
        /// </summary>
        [SerializeField]
        private Image imageSelectedFrame;
        /// <summary>
        /// Gold background image, shown when hero is selected.
        /// </summary>
        [SerializeField]
        private Sprite spriteGoldBackground;
        /// <summary>
        /// Gold frame image, shown when hero is selected.
        /// </summary>
        [SerializeField]
        private Sprite spriteGoldSelectedFrame;
        /// <summary>
        /// Default hero background image.
        /// </summary>
        [SerializeField]
        private Sprite spriteBackground;
        /// <summary>
        /// Default hero selected image.
        /// </summary>
        [SerializeField]
        private Sprite spriteSelectedFrame;
        /// <summary>
        /// Text describing at what level the player can use the hero.
        /// </summary>
        [SerializeField]
        private Text textHeroUnlockLevel;

        #region Unity event methodes

        /// <summary>
        /// Paired with the removal in OnDisable so a disabled selector gets no hero updates.
        /// </summary>
        void OnEnable() {
            Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
        }

        void OnDisable() {
            Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
        }
        #endregion

        #region Crossing methodes

        /// <summary>
        /// Changed images background color to gold and selected image to gold selected, if
        /// the referenced hero is selected.
        /// </summary>
        /// <param name="isActive"> if hero is selected </param>
        public void SetHeroActive(bool isActive) {
            // Only sprites are swapped here; the colors set in InitHero are kept, so a dimmed hero
            // stays dimmed when selected.
            if (isActive) {
                imageBackground.sprite = spriteGoldBackground;
                imageSelectedFrame.sprite = spriteGoldSelectedFrame;
            } else {
                imageBackground.sprite = spriteBackground;
                imageSelectedFrame.sprite = spriteSelectedFrame;
            }
        }

        /// <summary>
        /// Initializes the hero selector with a new hero and checks its unlock and owned state and level.
        /// </summary>
        /// <param name="newhero"> the new hero </param>
        public void InitHero(Hero newhero) {
            Hero = newhero;

            // Loads "Resources/HeroIcons/<Icon>_small"; for Icon "x" that is "HeroIcons/x_small".
            imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + newhero.Icon + "_small");
          
            // show unlock level for locked heroes, otherwise the hero's name
            if ((Level.PlayerLevel < newhero.UnlockLevel) && (Hero.LockState == LockState.Locked)) {
                // Shown only while the player is below the unlock level and the hero is still
                // locked; UnlockLevel 5 at player level 3 gives "Level 5".
                textHeroUnlockLevel.text = "Level " + newhero.UnlockLevel.ToString();
            } else {                
                // Split() with no arguments splits on whitespace, so only the first word of the
                // localized name is shown; "Red Beard" becomes "Red".
                textHeroUnlockLevel.text = ScriptLocalization.Get(newhero.NameKey).Split()[0];
            }

            // Reset to full brightness first, because a reused selector may still be dimmed from
            // the previous hero.
            imageBackground.color = new Color(1, 1, 1);
            imageSelectedFrame.color = new Color(1, 1, 1);
            imageHero.color = new Color(1, 1, 1);

            // Show ribbons for locked and not owned heroes
            if (Hero.LockState == LockState.Locked) {
                // Locked heroes and unlocked but not-owned heroes are both dimmed to half
                // brightness (0.5 on each channel).
                RibbonLock.SetActive(true);
                imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
                imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
                imageHero.color = new Color(0.5f, 0.5f, 0.5f);

            } else {
                RibbonLock.SetActive(false);

                // Ownership is only checked once the hero is unlocked.
                if (Hero.Ownership == OwnedState.NotOwned) {
                    RibbonNotOwned.SetActive(true);
                    imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
                    imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
                    imageHero.color = new Color(0.5f, 0.5f, 0.5f);
                } else {
                    RibbonNotOwned.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Tells the hero menu to select hero.
        /// </summary>
        public void ActionSelectHero() {
            // The menu is looked up among the parents at tap time; with no GuiHeroMenu above, the
            // tap is ignored.
            GuiHeroMenu guiHeroMenu = GetComponentInParent<GuiHeroMenu>();
            if(guiHeroMenu != null)
                guiHeroMenu.ActionSelectHero(Hero);
        }
        #endregion

        #region Event callbacks
        /// <summary>
        /// Updates the GUI hero selector with the opdated values from the given hero.
        /// </summary>
        /// <param name="h"> updated hero </param>
        /// <param name="levelUp"> hero is a level higher now </param>
        void HandleOnHeroValuesChanged(Hero h, bool levelUp) {
            // The event fires for every hero, so only the selector whose Id matches rebuilds
            // itself.
            if (Hero.Id == h.Id) {
                InitHero(h);
            }
        }
        #endregion

    }

}
