/*
 * Keeps the in-game skill bar in step with the player's selected skill cards, hero skill and match
 * state. The bar has a left and a right card slot, a hero slot, and a range attack button that an
 * arrow festival mission always shows. SetCurrentActiveSkillTypes reads the selection into
 * leftActiveSkillType, rightActiveSkillType and heroActiveSkillType, and InitSkillButtons places
 * buttons from those fields, so it must run after the selection changes. Static events from camera
 * zooms, the terror goat, live missions, skill cards and tutorial dialogs either rebuild the bar
 * or call HideAllButtons with a list of buttons to keep.
 */
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JalraRia.Hero;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using JalraRia.FX;

namespace JalraRia.UI
{
    public class UISkillButtonController : MonoBehaviour
    {
        #region events
        /// <summary>
        /// Listeners are told that the skill buttons were rebuilt after a respawn.
        /// </summary>
        public delegate void OnResetSkillButtonHandler();
        /// <summary>
        /// Raised only from InitSkillButtons when afterRespawn is true and the build did not stop
        /// early for LastManStanding or the golden goat.
        /// </summary>
        public static event OnResetSkillButtonHandler OnResetSkillButton;
        #endregion
        #region public variables
        #endregion
        #region private variables
        /// <summary>
        /// The five card skill buttons are RectTransforms whose parent GameObject is what gets
        /// shown, hidden and given a key code; the RectTransform itself is only re-anchored and
        /// positioned.
        /// </summary>
        [SerializeField]
        RectTransform skillSwordButtonObject;

        [SerializeField]
        RectTransform skillSplitButtonObject;

        [SerializeField]
        RectTransform skillDragonButtonObject;

        [SerializeField]
        RectTransform skillShieldButtonObject;

        [SerializeField]
        RectTransform skillRangeAttackButtonObject;

        /// <summary>
        /// Speed has no button of its own: one of these objects fills the slot on the side that
        /// holds Speed.
        /// </summary>
        [SerializeField]
        GameObject skillSpeedLeftGameObject;

        [SerializeField]
        GameObject skillSpeedRightGameObject;

        /// <summary>
        /// Placeholders shown in a slot that has no button; ShowButton turns the matching side off
        /// whenever it places or finds a button there.
        /// </summary>
        [SerializeField]
        GameObject skillEmptyLeftGameObject;

        [SerializeField]
        GameObject skillEmptyRightGameObject;

        [SerializeField]
        GameObject heroSkillEmptyGameObject;

        /// <summary>
        /// Hero skill buttons are matched to heroActiveSkillType by the type each button reports,
        /// so each skill type needs its own entry here.
        /// </summary>
        [SerializeField]
        UISkillButton[] heroSkillButtons;

        [SerializeField]
        Image heroIconBackgroundImage;

        [SerializeField]
        Sprite heroIconSprite;

        [SerializeField]
        Sprite heroIconLockSprite;

        /// <summary>
        /// Slot contents, filled by SetCurrentActiveSkillTypes from the first and second selected
        /// skill cards; None marks an empty slot.
        /// </summary>
        ActiveSkillType leftActiveSkillType;

        ActiveSkillType rightActiveSkillType;

        /// <summary>
        /// The serialized value is replaced in Awake, and again whenever SetCurrentActiveSkillTypes
        /// runs.
        /// </summary>
        [SerializeField]
        ActiveSkillType heroActiveSkillType;

        /// <summary>
        /// Default keys for the left, right and hero slots, passed to whichever button takes that
        /// slot through SetButtonKeyCode.
        /// </summary>
        [SerializeField]
        KeyCode leftSkillKeyCode = KeyCode.W;

        [SerializeField]
        KeyCode rightSkillKeyCode = KeyCode.E;

        [SerializeField]
        KeyCode heroSkillKeyCode = KeyCode.R;

        /// <summary>
        /// Offset from the bottom corner anchor of a slot; GetSkillButtonPosition negates x for the
        /// right side.
        /// </summary>
        private Vector3 skillButtonPosition = new Vector3(165f, 68f, 0);
        #endregion
        #region mono methods
        void Awake()
        {
            // Fills the slot fields before any event handler can call InitSkillButtons, so
            // SkillCardController and Player instances must already exist here.
            SetCurrentActiveSkillTypes();
        }

        void OnEnable()
        {
            // Every subscription here has a matching removal in OnDisable, so a disabled or
            // destroyed controller does not stay on these static events.
            GUIController.OnShowInGameUI += HandleOnShowInGameUI;
            // The lightning strike's zoom-in event uses the same rebuild as the teleport zoom-in.
            ActiveHeroSkillLightningStrike.OnZoomInCameraForRangeAttack += HandleOnZoomInCameraForHeroSkill;
            ActiveHeroSkillLightningStrike.OnZoomOutCameraForRangeAttack+= HandleOnZoomOutCameraForLightningStrike;
            ActiveHeroSkillTeleport.OnZoomOutCameraForTeleporter += HandleOnZoomOutCameraForTeleporter;
            ActiveHeroSkillTeleport.OnZoomInCameraForTeleport += HandleOnZoomInCameraForHeroSkill;
            ActiveSkillRangeAttack.OnZoomOutCameraForRangeAttack += HandleOnZoomOutCameraForRangeAttack;
            ActiveSkillRangeAttack.OnZoomInCameraForRangeAttack += HandleOnZoomInCameraForRangeAttack;
            TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
            LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
            LiveMissionGoldenGoat.OnPlayerBecomeGoldenGoat += HandleOnPlayerBecomeGoldenGoat;
            SkillCardController.OnSkillCardBroken += HandleOnSkillCardBroken;
            SkillCardController.OnSkillCardSelectionStateChanged += HandleOnSkillCardSelectionStateChanged;

            FjordUIDialog.OnTutorialDialogOpened += HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;

            // The hero icon is chosen again on each enable, so unlocking the hero logic shows up
            // the next time this object is enabled.
            if (HeroSkillController.Instance.IsHeroLogicUnlocked())
            {
                heroIconBackgroundImage.sprite = heroIconSprite;
            }
            else
            {
                heroIconBackgroundImage.sprite = heroIconLockSprite;
            }
        }

        void OnDisable()
        {
            GUIController.OnShowInGameUI -= HandleOnShowInGameUI;
            ActiveHeroSkillLightningStrike.OnZoomInCameraForRangeAttack -= HandleOnZoomInCameraForHeroSkill;
            ActiveHeroSkillLightningStrike.OnZoomOutCameraForRangeAttack -= HandleOnZoomOutCameraForLightningStrike;
            ActiveHeroSkillTeleport.OnZoomOutCameraForTeleporter -= HandleOnZoomOutCameraForTeleporter;
            ActiveHeroSkillTeleport.OnZoomInCameraForTeleport -= HandleOnZoomInCameraForHeroSkill;
            ActiveSkillRangeAttack.OnZoomOutCameraForRangeAttack -= HandleOnZoomOutCameraForRangeAttack;
            ActiveSkillRangeAttack.OnZoomInCameraForRangeAttack -= HandleOnZoomInCameraForRangeAttack;
            TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
            LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
            LiveMissionGoldenGoat.OnPlayerBecomeGoldenGoat -= HandleOnPlayerBecomeGoldenGoat;
            SkillCardController.OnSkillCardBroken -= HandleOnSkillCardBroken;
            SkillCardController.OnSkillCardSelectionStateChanged -= HandleOnSkillCardSelectionStateChanged;

            FjordUIDialog.OnTutorialDialogOpened -= HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
        }
        #endregion
        #region event handler
        /// <summary>
        /// Re-read the selection before rebuilding, because the buttons are placed from the cached
        /// slot fields and an added or removed card changes them.
        /// </summary>
        void HandleOnSkillCardSelectionStateChanged(ActiveSkillData activeSkillData, bool isAddedToSelectedSkillCards)
        {
            HideAllButtons();
            SetCurrentActiveSkillTypes();
            InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType(),true);
        }

        void HandleOnSkillCardBroken(ActiveSkillData activeSkillData)
        {
            // The effects are placed using the slot fields that still hold the broken card, so
            // they run before SetCurrentActiveSkillTypes overwrites them.
            SetSkillBrokenFx(activeSkillData);
            HideAllButtons();
            SetCurrentActiveSkillTypes();

            // During the tutorial the bar is left hidden after a card breaks.
            if(!TutorialController.Instance.IsInTutorial)
            {
                InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType(), true);
            }
        }
        void SetSkillBrokenFx(ActiveSkillData activeSkillData)
        {
            //SkillBreakingFx
            GameObject pooledSkillsBreakingFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.BreakableSkillFx);
            // The effect is placed at the first child of the empty placeholder on the side that
            // held the broken card; if the type matches neither slot, the object keeps the
            // position it came with from the pool.
            if (pooledSkillsBreakingFx != null)
            {
                pooledSkillsBreakingFx.transform.SetParent(gameObject.transform);
                if(activeSkillData.SkillType == leftActiveSkillType)
                {
                    pooledSkillsBreakingFx.transform.position = skillEmptyLeftGameObject.transform.GetChild(0).position;
                }
                if (activeSkillData.SkillType == rightActiveSkillType)
                {
                    pooledSkillsBreakingFx.transform.position = skillEmptyRightGameObject.transform.GetChild(0).position;
                }
                pooledSkillsBreakingFx.transform.localScale = Vector3.one;
                pooledSkillsBreakingFx.SetActive(true);
            }

            //DissolveFx
            GameObject pooledDissolveFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.SkillButtonDissolveFx);
            // The dissolve effect is told which side it plays on; a card in the right slot, or in
            // no slot, leaves this false.
            bool isLeftSide = false;
            if (pooledDissolveFx != null)
            {
                pooledDissolveFx.transform.SetParent(gameObject.transform);
                if (activeSkillData.SkillType == leftActiveSkillType)
                {
                    pooledDissolveFx.transform.position = skillEmptyLeftGameObject.transform.GetChild(0).position;
                    isLeftSide = true;
                }
                if (activeSkillData.SkillType == rightActiveSkillType)
                {
                    pooledDissolveFx.transform.position = skillEmptyRightGameObject.transform.GetChild(0).position;  
                }
                // Skin the dissolving copy with the broken card's skill sprite and the frame for
                // its star count so it looks like the button that disappears.
                DissolveSkillButton dissolveSkillButton = pooledDissolveFx.GetComponent<DissolveSkillButton>();
                if(dissolveSkillButton!= null)
                {
                    dissolveSkillButton.SetSkillImage(SpritePool.Instance.GetActiveSkillSprite(activeSkillData.SkillType));
                    dissolveSkillButton.SetSkillFrameImage(SpritePool.Instance.GetSkillCardBackgroundSprite(activeSkillData.Stars));
                    dissolveSkillButton.StartDissolveAnimation(isLeftSide);
                }
                
                pooledDissolveFx.transform.localScale = Vector3.one;
                pooledDissolveFx.SetActive(true);
            }
            
        }
        /// <summary>
        /// afterRespawn is passed on so InitSkillButtons can apply its respawn-only rules and raise
        /// OnResetSkillButton.
        /// </summary>
        void HandleOnShowInGameUI(bool afterRespawn)
        {
            SetCurrentActiveSkillTypes();
            InitSkillButtons(afterRespawn, LiveMissionController.Instance.GetCurrentLiveMissionType(),true);
        }

        /// <summary>
        /// Zooming back in rebuilds the bar without animation from the cached slot fields,
        /// restoring what the zoom-out hid.
        /// </summary>
        void HandleOnZoomInCameraForRangeAttack()
        {
            InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType());
        }

        /// <summary>
        /// While a card range attack is aimed, every button except the range attack button is
        /// hidden; for a hero range attack nothing is kept.
        /// </summary>
        void HandleOnZoomOutCameraForRangeAttack(bool isHeroRangeAttack, int zoomFaktor)
        {
            List<GameObject> stayActiveButtonList = new List<GameObject>();
            if (!isHeroRangeAttack)
            {
                stayActiveButtonList.Add(skillRangeAttackButtonObject.transform.parent.gameObject);
            }
            HideAllButtons(stayActiveButtonList);
        }

        /// <summary>
        /// Only the teleporter hero button stays visible while aiming. If no hero skill is set,
        /// GetHeroSkillButton gives null, which matches no button, so everything is hidden.
        /// </summary>
        void HandleOnZoomOutCameraForTeleporter(int zoomFactor)
        {
            List<GameObject> stayActiveButtonList = new List<GameObject>();
            stayActiveButtonList.Add(GetHeroSkillButton(ActiveSkillType.Teleporter));
            HideAllButtons(stayActiveButtonList);
        }

        void HandleOnZoomOutCameraForLightningStrike(bool isHeroRangeAttack, int zoomFactor)
        {
            List<GameObject> stayActiveButtonList = new List<GameObject>();
            stayActiveButtonList.Add(GetHeroSkillButton(ActiveSkillType.LightningStrike));
            HideAllButtons(stayActiveButtonList);
        }

        void HandleOnZoomInCameraForHeroSkill()
        {
            InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType());
        }

        /// <summary>
        /// Terror goat changes from other groups are ignored; only the group whose id equals the
        /// local player's id affects this bar.
        /// </summary>
        void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
        {
            if (terrorGoat.GroupId != PhotonNetwork.player.ID)
            {
                return;
            }

            // Active: hide everything but the terror goat hero button. Inactive: rebuild the
            // normal bar.
            if (!isActive)
            {
                InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType());
            }
            else
            {
                List<GameObject> stayActiveButtonList = new List<GameObject>();
                stayActiveButtonList.Add(GetHeroSkillButton(ActiveSkillType.TerrorGoat));
                HideAllButtons(stayActiveButtonList);
            }
        }

        void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
        {
            LiveMissionType currentLiveMissionType = liveMissionData.LiveMissionType;
            // While the terror goat is active the bar stays reduced to its button, so a mission
            // start must not rebuild it.
            if (IsTerrorGoatActive())
            {
                return;
            }

            // When the local swarm is already the golden goat, the buttons are left as they are
            // instead of being rebuilt.
            if (currentLiveMissionType == LiveMissionType.GoldenGoat && SwarmGroupController.Instance != null && SwarmGroupController.Instance.IsGoldenGoat)
            {
                return;
            }

            InitSkillButtons(false, currentLiveMissionType);
        }

        void HandleOnLiveMissionFinished(string winnerName, int winnerId)
        {
            if (IsTerrorGoatActive())
            {
                return;
            }

            // The arrow festival showed the range attack button whatever was selected, so it is
            // hidden at mission end unless RangeAttack is a selected card.
            List<ActiveSkillType> currentSelectedSkillTypes = SkillCardController.Instance.GetCurrentSelectedSkillTypes();
            if (currentSelectedSkillTypes == null || (currentSelectedSkillTypes != null && !currentSelectedSkillTypes.Contains(ActiveSkillType.RangeAttack)))
            {
                HideButton(skillRangeAttackButtonObject.transform.parent.gameObject);
            }
            SetCurrentActiveSkillTypes();
            // LiveMissionType.None is passed because the mission is over, so the normal,
            // non-festival layout is built with animation.
            InitSkillButtons(false, LiveMissionType.None,true);
        }
        void HandleOnTutorialDialogOpened(int dialogIndex)
        {
            // Only dialog index 6 shows the left placeholder; other indices are ignored.
            if (dialogIndex != 6)
                return;

            skillEmptyLeftGameObject.SetActive(true);
        }

        /// <summary>
        /// Only the close of dialog index 9 rebuilds the bar.
        /// </summary>
        void HandleOnTutorialDialogClosed(int dialogIndex)
        {
            if (dialogIndex != 9)
                return;

            InitSkillButtons(false, LiveMissionController.Instance.GetCurrentLiveMissionType(), true);

            // The left placeholder is turned off after the rebuild, which itself turns it on
            // first.
            skillEmptyLeftGameObject.SetActive(false);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Copies the first two selected skill types into the left and right slots. With fewer than
        /// two selected, the slot that is not reached is set to None. Then it resolves the
        /// current hero's skill type, falling back to None when there is no hero.
        /// </summary>
        void SetCurrentActiveSkillTypes()
        {
            // The list is read without a null check, so SkillCardController must return a list
            // here.
            List<ActiveSkillType> currentSelectedSkillTypes = SkillCardController.Instance.GetCurrentSelectedSkillTypes();
            leftActiveSkillType = ActiveSkillType.None;
            rightActiveSkillType = ActiveSkillType.None;
            for (int i = 0; i < currentSelectedSkillTypes.Count; i++)
            {
                if (i == 0)
                {
                    leftActiveSkillType = currentSelectedSkillTypes[0];
                }
                else
                {
                    rightActiveSkillType = currentSelectedSkillTypes[1];
                }
            }
            // When a hero exists, its active skill id is looked up in the skill card data to get
            // the type the hero slot shows.
            global::Hero currentHeroData = Player.Instance.CurrentNation.GetCurrentHero();
            if (currentHeroData != null)
            {
                int activeHeroSkillId = currentHeroData.GetActiveHeroSkillDataId();

                ActiveSkillData activeHeroSkillData = SkillCardController.Instance.GetHeroSkillDataById(activeHeroSkillId);

                heroActiveSkillType = activeHeroSkillData.SkillType;
            }
            else
            {
                heroActiveSkillType = ActiveSkillType.None;
            }
        }

        /// <summary>
        /// Only the local player's golden goat change clears the bar; other players are ignored.
        /// </summary>
        void HandleOnPlayerBecomeGoldenGoat(int playerId)
        {
            if (playerId != PhotonNetwork.player.ID)
            {
                return;
            }

            HideAllButtons();
        }

        /// <summary>
        /// Builds the bar from the cached slot fields. Placeholders are switched on first and each
        /// placed button turns its side's placeholder off. animateButtons only affects buttons that
        /// were hidden before, since ShowButton returns early for visible ones.
        /// </summary>
        void InitSkillButtons(bool afterRespawn, LiveMissionType currentLiveMissionType, bool animateButtons = false)
        {
            skillEmptyLeftGameObject.SetActive(true);
            // The right slot is not used in the tutorial, so its placeholder stays hidden there.
            skillEmptyRightGameObject.SetActive(!TutorialController.Instance.IsInTutorial);

            if (afterRespawn)
            {
                // After a respawn in LastManStanding the bar is cleared and stays empty, and
                // OnResetSkillButton is not raised.
                if (currentLiveMissionType == LiveMissionType.LastManStanding)
                {
                    HideAllButtons();
                    return;
                }
                else if (currentLiveMissionType == LiveMissionType.None)
                {
                    // After a respawn outside any mission the range attack button may still be up
                    // from a festival, so it is hidden unless it gets re-shown below.
                    HideButton(skillRangeAttackButtonObject.transform.parent.gameObject);
                }
            }

            if (currentLiveMissionType == LiveMissionType.GoldenGoat &&
                SwarmGroupController.Instance != null && SwarmGroupController.Instance.IsGoldenGoat)
            {
                HideAllButtons();
                return;
            }

            // A Speed slot shows its speed object instead of a placeholder, because
            // GetSelectedSkillButton has no button for Speed.
            if (leftActiveSkillType == ActiveSkillType.Speed)
            {
                skillEmptyLeftGameObject.SetActive(false);
                skillSpeedLeftGameObject.SetActive(true);
            }

            if (rightActiveSkillType == ActiveSkillType.Speed)
            {
                skillEmptyRightGameObject.SetActive(false);
                skillSpeedRightGameObject.SetActive(true);
            }

            List<ActiveSkillType> currentSelectedSkillTypes = SkillCardController.Instance.GetCurrentSelectedSkillTypes();
            // In the arrow festival only RangeAttack, Split and Speed stay; the range attack
            // button always takes a slot. Example: left Speed, right Split: isSplitAvailable is
            // true and the left is not Split, so range attack goes left over the speed object and
            // Split goes right.
            if (currentLiveMissionType == LiveMissionType.ArrowFestival)
            {
                // Clear both slots' speed and empty objects so the range attack button and Split
                // are laid out on a blank bar; Speed is restored below if Split is absent.
                skillSpeedLeftGameObject.SetActive(false);
                skillSpeedRightGameObject.SetActive(false);
                skillEmptyLeftGameObject.SetActive(false);
                skillEmptyRightGameObject.SetActive(false);
                bool isRangeAttackActive = leftActiveSkillType == ActiveSkillType.RangeAttack || rightActiveSkillType == ActiveSkillType.RangeAttack;
                bool isSplitAvailable = leftActiveSkillType == ActiveSkillType.Split || rightActiveSkillType == ActiveSkillType.Split;
                bool isSpeedAvailable = leftActiveSkillType == ActiveSkillType.Speed || rightActiveSkillType == ActiveSkillType.Speed;
                // Sword, Schild, Dragon and any other card type are hidden for the festival; None
                // and Speed have no button to hide.
                if (leftActiveSkillType != ActiveSkillType.RangeAttack &&
                    leftActiveSkillType != ActiveSkillType.Split &&
                    leftActiveSkillType != ActiveSkillType.Speed && leftActiveSkillType != ActiveSkillType.None)
                {
                    HideButton(GetSelectedSkillButton(leftActiveSkillType).transform.parent.gameObject);
                }

                if (rightActiveSkillType != ActiveSkillType.RangeAttack &&
                    rightActiveSkillType != ActiveSkillType.Split &&
                    rightActiveSkillType != ActiveSkillType.Speed && rightActiveSkillType != ActiveSkillType.None)
                {
                    HideButton(GetSelectedSkillButton(rightActiveSkillType).transform.parent.gameObject);
                }
                // Range attack takes the RangeAttack card's own slot if selected; otherwise the
                // side opposite Split, then opposite Speed; with neither, the left slot. It is
                // always animated.
                if (isRangeAttackActive)
                {
                    ShowButton(skillRangeAttackButtonObject, leftActiveSkillType == ActiveSkillType.RangeAttack,true);
                }
                else if (isSplitAvailable)
                {
                    ShowButton(skillRangeAttackButtonObject, leftActiveSkillType != ActiveSkillType.Split,true);
                }
                else if (isSpeedAvailable)
                {
                    ShowButton(skillRangeAttackButtonObject, leftActiveSkillType != ActiveSkillType.Speed,true);
                }
                else
                {
                    ShowButton(skillRangeAttackButtonObject, true,true);
                }

                if (isSplitAvailable)
                {
                    ShowButton(skillSplitButtonObject, leftActiveSkillType == ActiveSkillType.Split,animateButtons);
                }
                else
                {
                    // Without Split, a selected Speed card gets its speed object back on its side,
                    // since both were turned off above.
                    if (currentSelectedSkillTypes.Contains(ActiveSkillType.Speed))
                    {
                        if (leftActiveSkillType == ActiveSkillType.Speed)
                        {
                            skillSpeedLeftGameObject.SetActive(true);
                        }
                        else
                        {
                            skillSpeedRightGameObject.SetActive(true);
                        }
                    }
                }

                // Hero skills are not available during the festival.
                HideHeroButtons();
                if (afterRespawn && OnResetSkillButton != null)
                {
                    OnResetSkillButton();
                }
            }
            else
            {
                // Outside the festival each remaining card is placed on its own side; None and
                // Speed are skipped, since Speed was handled above with its object.
                if (leftActiveSkillType != ActiveSkillType.None &&
                    leftActiveSkillType != ActiveSkillType.Speed)
                {
                    ShowButton(GetSelectedSkillButton(leftActiveSkillType),true,animateButtons);
                }
                if (rightActiveSkillType != ActiveSkillType.None &&
                    rightActiveSkillType != ActiveSkillType.Speed)
                {
                    ShowButton(GetSelectedSkillButton(rightActiveSkillType),false,animateButtons);
                }
                SetHeroSkillButton();

                if (afterRespawn && OnResetSkillButton != null)
                {
                    OnResetSkillButton();
                }
            }
        }

        /// <summary>
        /// Shows the hero button whose type matches heroActiveSkillType without animation and binds
        /// the hero key. If no button matches, nothing is shown and the hero placeholder is left as
        /// it was.
        /// </summary>
        void SetHeroSkillButton()
        {
            // In the tutorial the hero slot is fully hidden, placeholder included.
            if (TutorialController.Instance.IsInTutorial)
            {
                heroSkillEmptyGameObject.SetActive(false);
                return;
            }

            if (heroActiveSkillType != ActiveSkillType.None)
            {
                foreach (UISkillButton heroSkillButton in heroSkillButtons)
                {
                    if (heroSkillButton.GetActiveSkillType() == heroActiveSkillType)
                    {
                        heroSkillEmptyGameObject.SetActive(false);
                        ShowButton(heroSkillButton.gameObject, false);
                        SetButtonKeyCode(heroSkillButton.gameObject, heroSkillKeyCode);
                        break;
                    }
                }
            }
            else
            {
                heroSkillEmptyGameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the five card buttons, all hero buttons and every placeholder and speed object,
        /// except buttons in stayActiveButtonList; the list is compared against the parent
        /// GameObjects, so callers pass those.
        /// </summary>
        void HideAllButtons(List<GameObject> stayActiveButtonList = null)
        {
            HideButton(skillSwordButtonObject.transform.parent.gameObject, stayActiveButtonList);
            HideButton(skillSplitButtonObject.transform.parent.gameObject, stayActiveButtonList);
            HideButton(skillDragonButtonObject.transform.parent.gameObject, stayActiveButtonList);
            HideButton(skillShieldButtonObject.transform.parent.gameObject, stayActiveButtonList);
            HideButton(skillRangeAttackButtonObject.transform.parent.gameObject, stayActiveButtonList);
            skillSpeedLeftGameObject.SetActive(false);
            skillSpeedRightGameObject.SetActive(false);
            skillEmptyLeftGameObject.SetActive(false);
            skillEmptyRightGameObject.SetActive(false);
            heroSkillEmptyGameObject.SetActive(false);
            foreach (UISkillButton heroSkillButton in heroSkillButtons)
            {
                HideButton(heroSkillButton.gameObject, stayActiveButtonList);
            }
        }

        /// <summary>
        /// Used by the arrow festival layout, which keeps the card buttons but removes every hero
        /// button.
        /// </summary>
        void HideHeroButtons()
        {
            foreach (UISkillButton heroSkillButton in heroSkillButtons)
            {
                HideButton(heroSkillButton.gameObject);
            }
        }

        void HideButton(GameObject button, List<GameObject> stayActiveButtonList = null)
        {
            // Buttons that are not active in the hierarchy, including those under an inactive
            // parent, are skipped, so Hide only runs on visible buttons.
            if (!button.activeInHierarchy)
            {
                return;
            }
            if (stayActiveButtonList!=null && stayActiveButtonList.Contains(button))
            {
                return;
            }
            // The button GameObject must carry a UISkillButton; this is not checked here.
            button.GetComponent<UISkillButton>().Hide();
        }

        /// <summary>
        /// Places a card button in the left or right slot. If it is already visible it only clears
        /// that side's placeholder and returns, keeping its current anchor, position and key.
        /// </summary>
        void ShowButton(RectTransform skillButtonRectTransform, bool leftSide, bool animateButton = false)
        {
            if(skillButtonRectTransform.transform.parent.gameObject.activeInHierarchy)
            {
                if (leftSide)
                {
                    skillEmptyLeftGameObject.SetActive(false);
                }
                else
                {
                    skillEmptyRightGameObject.SetActive(false);
                }
                return;
            }
            if (leftSide)
            {
                skillEmptyLeftGameObject.SetActive(false);
                SetButtonKeyCode(skillButtonRectTransform.transform.parent.gameObject, leftSkillKeyCode);
            }
            else
            {
                skillEmptyRightGameObject.SetActive(false);
                SetButtonKeyCode(skillButtonRectTransform.transform.parent.gameObject, rightSkillKeyCode);
            }
            // Anchor at the bottom-left corner (x 0) or bottom-right corner (x 1) so the offset
            // below is measured from that corner.
            skillButtonRectTransform.anchorMin = new Vector2(leftSide ? 0 : 1, 0);
            skillButtonRectTransform.anchorMax = new Vector2(leftSide ? 0 : 1, 0);
            
            // The factor is 1 for left and -1 for right: with the default offset, left gives (165,
            // 68, 0) and right gives (-165, 68, 0), the same distance inward from each corner.
            Vector3 posotion = GetSkillButtonPosition(!leftSide ? -1 : 1);
            skillButtonRectTransform.anchoredPosition3D = posotion;
            ShowButton(skillButtonRectTransform.transform.parent.gameObject, animateButton);
        }

        /// <summary>
        /// Activates the button; Show runs only when animateButton is true and the button was not
        /// already active, so a visible button is never animated again.
        /// </summary>
        void ShowButton(GameObject button, bool animateButton)
        {
            if (button.activeInHierarchy)
            {
                return;
            }
            button.SetActive(true);

            if(!animateButton)
            {
                return;
            }
            UISkillButton skillButton = button.GetComponent<UISkillButton>();
            if (skillButton != null)
            {
                skillButton.Show();
            }
        }

        void ShowAllEmptySlots()
        {
            if (TutorialController.Instance.IsInTutorial)
            {
                return;
            }
            skillEmptyLeftGameObject.SetActive(true);
            skillEmptyRightGameObject.SetActive(true);
            heroSkillEmptyGameObject.SetActive(false);
        }

        /// <summary>
        /// Buttons without a UISkillButton keep whatever key they had.
        /// </summary>
        void SetButtonKeyCode(GameObject go, KeyCode keyCode)
        {
            UISkillButton skillButton = go.GetComponent<UISkillButton>();
            if(skillButton!= null)
            {
                skillButton.SetKeyCode(keyCode);
            }
        }

        /// <summary>
        /// Maps a card type to its button. Speed, None and any other type return null, so callers
        /// must filter them out first.
        /// </summary>
        RectTransform GetSelectedSkillButton(ActiveSkillType activeSkillType)
        {
            if (activeSkillType == ActiveSkillType.Sword)
            {
                return skillSwordButtonObject;
            }
            if (activeSkillType == ActiveSkillType.Schild)
            {
                return skillShieldButtonObject;
            }
            if (activeSkillType == ActiveSkillType.Dragon)
            {
                return skillDragonButtonObject;
            }
            if (activeSkillType == ActiveSkillType.RangeAttack)
            {
                return skillRangeAttackButtonObject;
            }
            if (activeSkillType == ActiveSkillType.Split)
            {
                return skillSplitButtonObject;
            }
            return null;
        }

        /// <summary>
        /// Returns the first hero button whose type equals heroSkillType, which need not be the
        /// hero's current skill type; null when no hero skill is set or nothing matches.
        /// </summary>
        GameObject GetHeroSkillButton(ActiveSkillType heroSkillType)
        {
            if (heroActiveSkillType == ActiveSkillType.None)
            {
                return null;
            }
            foreach (UISkillButton heroSkillButton in heroSkillButtons)
            {
                if (heroSkillType == heroSkillButton.GetActiveSkillType())
                {
                    return heroSkillButton.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the default offset and scales only x, so the stored offset itself never changes.
        /// </summary>
        private Vector3 GetSkillButtonPosition(int xFactor)
        {
            Vector3 position = skillButtonPosition;
            position.x *= xFactor;
            return position;
        }

        /// <summary>
        /// False when there is no SwarmGroupController or no group terror goat; true only while the
        /// group's terror goat reports itself active.
        /// </summary>
        bool IsTerrorGoatActive()
        {
            if (SwarmGroupController.Instance == null)
            {
                return false;
            }
            TerrorGoat terrorGoat = SwarmGroupController.Instance.GroupTerrorGoat;
            if (terrorGoat != null && terrorGoat.IsTerrorGoatActive())
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
