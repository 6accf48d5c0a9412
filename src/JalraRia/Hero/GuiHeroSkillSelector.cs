using System.Collections;
using DG.Tweening;
using JalraRia.UI;
using JalraRia.UpgradeSystem;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.Hero {
    /// <summary>
    /// Holds references and methodes to show heros skillicon in the GUI.
    /// </summary>
    public class GuiHeroSkillSelector : MonoBehaviour {
        /// <summary>
        /// Animator component that animates: unlock animtions, startAnimation and ready for upgrading animation.
        /// </summary>
        [SerializeField]
        private Animator animator;
        /// <summary>
        /// Image of current skill icon.
        /// </summary>
        [SerializeField]
        private Image ImageSkill;
        /// <summary>
        /// Background image of GUI hero skill.
        /// </summary>
        [SerializeField]
        private Image imageBackground;
        /// <summary>
        /// Yellow background sprite.
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundYellowSprite;
        /// <summary>
        /// Red background sprite.
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundRedSprite;
        /// <summary>
        /// Blue background sprite.
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundBlueSprite;
        /// <summary>
        /// Teleporter background sprite
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundTeleporterSprite;
        /// <summary>
        /// Voodoo background sprite
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundVoodooSprite;
        /// <summary>
        /// Terror goat background sprite
        /// </summary>
        [SerializeField]
        private Sprite imageBackgroundTerrorGoatSprite;
        /// <summary>
        /// Premium frame around the icon.
        /// </summary>
        [SerializeField]
        private Image imagePremiumFrame;
        /// <summary>
        /// Yellow premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumYellowSprite;
        /// <summary>
        /// Red premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumRedSprite;
        /// <summary>
        /// Blue premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumBlueSprite;
        /// <summary>
        /// Teleporter premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumTeleporterSprite;
        /// <summary>
        /// Voodoo premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumVoodooSprite;
        /// <summary>
        /// Terror goat premium frame sprite.
        /// </summary>
        [SerializeField]
        private Sprite imagePremiumTerrorGoatSprite;
        /// <summary>
        /// Image of wooden frame around current skill icon. Only active when selected.
        /// </summary>
        [SerializeField]
        private Image imageSelectedFrame;
        /// <summary>
        /// Ribbon that is positioned over the skill while it is locked.
        /// </summary>
        [SerializeField]
        private GameObject UnlockRibbon;
        /// <summary>
        /// Ribbon that is positioned over the skill upgrade if the skill can be upgraded.
        /// </summary>
        [SerializeField]
        private GameObject UpgradeNewRibbon;
        /// <summary>
        /// Shown while the skill is rented; when the skill turns Open again it shrinks away through
        /// HideRentRibbon.
        /// </summary>
        [SerializeField]
        private GameObject RentedRibbon;
        /// <summary>
        /// Text with unlock level of skill.
        /// </summary>
        [SerializeField]
        private Text TextUnlockLevel;
        /// <summary>
        /// Text saying "New!"
        /// </summary>
        [SerializeField]
        private Text TextNew;
        /// <summary>
        /// Do tween component that sets the text lightblue and green vice versa and decides the speed.
        /// </summary>
        [SerializeField]
        private DG.Tweening.DOTweenVisualManager doTweenVisualManager;
        /// <summary>
        /// Kept so a running shrink can be killed before a new one starts and once it ends.
        /// </summary>
        private DG.Tweening.Tweener scaleTweener;
        /// <summary>
        /// Skill associated with this GUI object.
        /// </summary>
        public HeroSkill HeroSkill = new HeroSkill();

        private Vector3 tweenScaleStartValue = Vector3.one;
        /// <summary>
        /// A scale of 0.001 on x collapses the ribbon to almost no width while the height is kept.
        /// </summary>
        private Vector3 tweenScaleEndValue = new Vector3(0.001f, 1, 1);
        private bool isRentScaleTweenActive = false;
        /// <summary>
        /// Set only on the first setup; updates reuse it.
        /// </summary>
        private int heroID;
        /// <summary>
        /// Cached because StartNewTween may run later through Invoke and reads it then.
        /// </summary>
        private bool canUpgrade;

        #region Public
        /// <summary>
        /// Tells the hero menu to select the skill.
        /// </summary>
        public void ActionSelectSkill() {
            // Tapping a skill clears its "New" marker and ribbon.
            StopNewTween();
            GuiHeroMenu guiHeroMenu = GetComponentInParent<GuiHeroMenu>();
            if (guiHeroMenu != null)
                guiHeroMenu.ActionSelectSkill(HeroSkill);
        }

        /// <summary>
        /// Sets up the skill selector with the associated skill.
        /// </summary>
        /// <param name="skill"> hero skill </param>
        /// <param name="hID"> associated hero id </param>
        public void InitSkillSelector(HeroSkill skill, int hID) {
            SetSkillSelector(skill, hID, false);
        }

        /// <summary>
        /// Reuses the stored skill and hero id. Unlike InitSkillSelector, an Open skill always
        /// replays the unlock animation here.
        /// </summary>
        public void UpdateSkillSelector() {
            SetSkillSelector(HeroSkill, heroID, true);
        }

       private void SetSkillSelector(HeroSkill skill, int hID, bool isUpdate) {
            if (!isUpdate)
                heroID = hID;

            // Frame sprites are set even when skill is null.
            SetFrameImages(hID);

            if(animator != null) {
                // Resetting runs at animator speed 1000, so any running start animation ends
                // almost at once and no pending trigger fires later.
                SetAnimation("StartIdle", true);
                SetAnimation("StartFinished", true);
                SetAnimation("StartUnlock", true);
                SetAnimation("StartSelect", true);
            }

            // Clears the New markers before the skill state decides whether to show them again.
            StopNewTween();

            if (skill != null) {
                HeroSkill = skill;

                Hero hero = Player.Instance.CurrentNation.GetHeroByID(hID);
                // The hero id must resolve to a hero and IapUnlocked must hold a value, otherwise
                // this line throws.
                canUpgrade = skill.CanUpgrade(Player.Instance.CurrentNation, (bool)hero.IapUnlocked);
                if(skill.LockState == LockState.Unlocked) {
                    switch(skill.SkillState) {
                        case SkillState.Open:
                            // On the first setup, an Open skill whose unlock was already seen only
                            // shows New; otherwise the unwrap animation plays.
                            if(skill.HasSeenUnlock && !isUpdate) {
                                StartNewTween();                                
                            }
                            else {
                                    StartUnlock();
                            }
                            // Open and Upgrading skills stay gray; only Done, Rented and Premium
                            // are drawn in full color.
                            ImageSkill.color = Color.gray;
                            break;
                        case SkillState.Upgrading:
                            UnlockRibbon.SetActive(false);
                            ImageSkill.color = Color.gray;
                            break;
                        case SkillState.Done:
                        case SkillState.Rented:
                        case SkillState.Premium:
                            UnlockRibbon.SetActive(false);
                            ImageSkill.color = Color.white;
                            break;
                    }
                    TextUnlockLevel.text = string.Empty;                    
                }
                else {
                    ImageSkill.color = Color.gray;
                    UnlockRibbon.SetActive(true);
                    SetAnimation("StartIdle", false);
                    // The "D" format gives the plain integer, so 12 becomes "12".
                    TextUnlockLevel.text = skill.UnlockLevel.ToString("D");
                }

                ImageSkill.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);
                imageBackground.enabled = true;
                // The premium frame is turned off here and turned on again below only for Premium
                // skills.
                imagePremiumFrame.enabled = false;
               
                // If the ribbon is still visible after the rent ended (state Open), it shrinks
                // away after a delay. Otherwise its visibility simply follows the Rented state.
                if (!isRentScaleTweenActive && RentedRibbon.activeInHierarchy && HeroSkill.SkillState == SkillState.Open) {
                    StartCoroutine(HideRentRibbon());
                } else {
                    RentedRibbon.SetActive(HeroSkill.SkillState == SkillState.Rented);
                }

                if (HeroSkill.SkillState == SkillState.Premium) {
                    imagePremiumFrame.enabled = true;
                }
                // Setup always clears the selection frame; HandleOnSelectHeroSkill sets it again.
                imageSelectedFrame.enabled = false;
                
            }
        }
        #endregion
        #region Base methodes
        void OnEnable() {
            GuiHeroMenu.OnSelectHeroSkill += HandleOnSelectHeroSkill;
            HeroSkill.OnHeroSkillChanged += HandleOnHeroSkillChanged;
            HeroSkillController.OnHeroSkillUpgradeFinished += HandleOnHeroSkillUpgradeFinished;
            
        }

        void OnDisable() {
            GuiHeroMenu.OnSelectHeroSkill -= HandleOnSelectHeroSkill;
            HeroSkill.OnHeroSkillChanged -= HandleOnHeroSkillChanged;
            HeroSkillController.OnHeroSkillUpgradeFinished -= HandleOnHeroSkillUpgradeFinished;
        }

        #endregion
        #region Private
        

        /// <summary>
        /// Starts the unwrap animation, when the skill gets unlocked
        /// </summary>
        private void StartUnlock() {
            // Without an animator there is no ribbon and no unwrap, and HasSeenUnlock is not set
            // here, but New still starts after 0.5 s.
            if (animator != null) {
                UnlockRibbon.SetActive(true);
                SetAnimation("StartUnlock");
                // HasSeenUnlock is set 2 s after the unwrap starts. Invoke looks methods up by
                // name, so renaming either target stops it without a compile error.
                Invoke("MarkUnlockAnimationAsSeen", 2);
            }

            // StartNewTween hides the unlock ribbon, so the ribbon is visible for only about 0.5 s
            // of the unwrap.
            Invoke("StartNewTween", 0.5f);
        }

        /// <summary>
        /// Invoked to mark unlock animation as played.
        /// </summary>
        private void MarkUnlockAnimationAsSeen() {
            HeroSkill.HasSeenUnlock = true;
        }

        /// <summary>
        /// Starts the new tween for signalising the skill is premium or got unlocked.
        /// </summary>
        private void StartNewTween() {
            // The unlock ribbon is hidden even for skills that are not new.
            UnlockRibbon.SetActive(false);

            if (!HeroSkill.IsNew) {
                return;
            }

            if(UpgradeNewRibbon != null) {
                // The ribbon needs a new, upgradable and unlocked skill; the New text shows for
                // any new skill.
                UpgradeNewRibbon.SetActive(HeroSkill.IsNew && canUpgrade && HeroSkill.LockState == LockState.Unlocked);
            }

            // The New text is switched only together with the visual manager; without the manager
            // the text is left as it is.
            if (doTweenVisualManager != null) {
                doTweenVisualManager.enabled = true;
                TextNew.enabled = true;
            }
        }

        /// <summary>
        /// Stops the tween for signalising the skill is premium or got unlocked.
        /// </summary>
        private void StopNewTween() {
            if (UpgradeNewRibbon != null) {
                UpgradeNewRibbon.SetActive(false);
            }

            if (doTweenVisualManager != null) {
                doTweenVisualManager.enabled = false;
                TextNew.enabled = false;
            }
        }
        /// <summary>
        /// Event handler that is called when a hero skill is selected.
        /// Handles selected/not selected changes.
        /// </summary>
        /// <param name="hs"> selected skill </param>
        private void HandleOnSelectHeroSkill(HeroSkill hs) {
            // Every selector refreshes its premium and rent visuals on each selection. Here the
            // rented ribbon is set directly, without the shrink.
            imageBackground.enabled = true;
            imagePremiumFrame.enabled = false;
            RentedRibbon.SetActive(HeroSkill.SkillState == SkillState.Rented);

            if (HeroSkill.SkillState == SkillState.Premium) {
                imagePremiumFrame.enabled = true;
            }

            // Matched by skill ID only.
            if (HeroSkill.ID == hs.ID) {
                if (UpgradeNewRibbon != null) {
                    UpgradeNewRibbon.SetActive(false);
                }

                // The select animation fires only on the change from unselected, so repeated taps
                // don't replay it.
                if (!imageSelectedFrame.enabled) {
                    imageSelectedFrame.enabled = true;
                    SetAnimation("StartSelect", false);
                }
                
            }
            else {
                imageSelectedFrame.enabled = false;
                SetAnimation("StartSelect", true);
            }
        }
        /// <summary>
        /// Event handler that is called when hero skill state changes.
        /// Initializes skill selector with updated values.
        /// </summary>
        /// <param name="skill"> changed skill </param>
        private void HandleOnHeroSkillChanged(HeroSkill skill) {
            // Both the skill ID and the hero ID must match. Because this goes through
            // InitSkillSelector, an Open skill whose unlock was already seen shows New instead of
            // replaying the unlock.
            if (HeroSkill.ID == skill.ID && skill.HeroID == heroID) {
                InitSkillSelector(skill, skill.HeroID);
            }
        }

        private void HandleOnHeroSkillUpgradeFinished(int theHeroID, int theSkillID) {
            if (heroID == theHeroID && HeroSkill.ID == theSkillID) {
                SetAnimation("StartFinished", false);
            }
        }

        private void SetFrameImages(int heroId) {
            // Ids 100 to 105 each pick a background and premium frame pair; any other id keeps the
            // previous sprites.
            switch (heroId) {
                case 100:
                    imageBackground.sprite = imageBackgroundRedSprite;
                    imagePremiumFrame.sprite = imagePremiumRedSprite;
                    break;
                case 102:
                    imageBackground.sprite = imageBackgroundYellowSprite;
                    imagePremiumFrame.sprite = imagePremiumYellowSprite;
                    break;
                case 101:
                    imageBackground.sprite = imageBackgroundBlueSprite;
                    imagePremiumFrame.sprite = imagePremiumBlueSprite;
                    break;
                case 104:
                    imageBackground.sprite = imageBackgroundTeleporterSprite;
                    imagePremiumFrame.sprite = imagePremiumTeleporterSprite;
                    break;
                case 103:
                    imageBackground.sprite = imageBackgroundVoodooSprite;
                    imagePremiumFrame.sprite = imagePremiumVoodooSprite;
                    break;
                case 105:
                    imageBackground.sprite = imageBackgroundTerrorGoatSprite;
                    imagePremiumFrame.sprite = imagePremiumTerrorGoatSprite;
                    break;
            }
        }

        /// <summary>
        /// Any earlier shrink is killed, then the routine waits 2 s and shrinks over 0.3 s with an
        /// InBack ease. The ribbon is gone about 2.3 s after the start.
        /// </summary>
        private IEnumerator HideRentRibbon() {
            KillRentScaleTween();
            yield return new WaitForSeconds(2);
            scaleTweener = DG.Tweening.DOTween.To(() => tweenScaleStartValue, SetRentRibbonScale, tweenScaleEndValue, 0.3f)
                             .SetEase(DG.Tweening.Ease.InBack);
            yield return new WaitForSeconds(0.3f);
            KillRentScaleTween();
            RentedRibbon.SetActive(false);
            // The scale is restored after hiding, so the ribbon appears at full size the next time
            // it is shown.
            SetRentRibbonScale(tweenScaleStartValue);
            isRentScaleTweenActive = false;
        }

        private void SetRentRibbonScale(Vector3 scaleTo) {
            RentedRibbon.transform.localScale = scaleTo;
        }

        private void KillRentScaleTween() {
            if(scaleTweener != null) {
                scaleTweener.Kill();
            }
        }

        /// <summary>
        /// Sets an animvation to be true or active, or resets it to false.
        /// </summary>
        /// <param name="animationName"> animation name </param>
        /// <param name="reset"> true if animation should be set to false </param>
        private void SetAnimation(string animationName, bool reset = false) {
            if (!animator) {
                return;
            }

            if (!reset) {
                // Speed 1 plays triggered animations at normal pace. Resetting sets speed 1000, so
                // a 1 s clip ends in 1 ms. That speed lasts until the next trigger is set.
                animator.speed = 1;
                animator.SetTrigger(animationName);
            }
            else {
                animator.speed = 1000;
                animator.ResetTrigger(animationName);
            }
        }
        #endregion
    }
}
