/*
 * Drives one tile in the forge list for a single Upgrade: icon, level, the lock, new, progress and
 * rented ribbons, the premium and selection frames, and up to three sub-upgrade pips.
 * InitUpgradeSelector stores the upgrade and builds the tile. UpdateUpgradeSelector rebuilds it
 * from the stored upgrade without touching the selection frame, and for an Open upgrade it always
 * replays the unlock animation. While enabled the tile listens to forge selection and to the
 * controller's started, progress and finished events, each handled only for its own upgrade.
 * ActionSelectUpgrade reports this tile's upgrade to the forge menu. The rented ribbon is hidden
 * by a coroutine guarded by isRentScaleTweenActive, so only one hide runs at a time.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//The class manages the ui elements for one upgrade selection
//the details are displayed in GuiUpgradeDetails
public class GuiUpgradeSelector : MonoBehaviour {
    /// <summary>
    /// Optional; SetAnimation does nothing when it is not assigned.
    /// </summary>
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject RibbonLock;

    [SerializeField]
    private GameObject RibbonNew;

    [SerializeField]
    private GameObject RibbonProgress;

    [SerializeField]
    private GameObject RibbonRented;

    /// <summary>
    /// The three sub-upgrade pips; UpdateSubUpgradeDoneState turns them on according to the done
    /// count, and SetUpgradeSelector also hides their parent objects.
    /// </summary>
    [SerializeField]
    private Image SkillProgress1Done;

    [SerializeField]
    private Image SkillProgress2Done;

    [SerializeField]
    private Image SkillProgress3Done;

    [SerializeField]
    private Text TextLevel;

    [SerializeField]
    private Text TextSubUpgrades;

    [SerializeField]
    private Image ImageBackground;

    [SerializeField]
    private Image ImageFramePremium;

    /// <summary>
    /// Its fillAmount follows the progress value of each progress event for this tile's upgrade.
    /// </summary>
    [SerializeField]
    private Image ImageUnlockProgess;

    [SerializeField]
    private Image ImageSelectedFrame;

    [SerializeField]
    private Image ImageUpgradeIcon;

    [SerializeField]
    private Text TextNew;

    /// <summary>
    /// Enabled together with TextNew to play the new effect; every use checks it for null first.
    /// </summary>
    [SerializeField]
    private DOTweenVisualManager doTweenVisualManager;

    /// <summary>
    /// Assigned by InitUpgradeSelector; each event handler returns early while it is still null.
    /// </summary>
    public Upgrade Upgrade;

    /// <summary>
    /// Kept so a running rented-ribbon scale tween can be killed before a new one starts or after
    /// it ends.
    /// </summary>
    private Tweener scaleTweener;
    private Vector3 tweenScaleStartValue = Vector3.one;
    /// <summary>
    /// Scaling x to 0.001 squeezes the ribbon to a sliver while height and depth stay unchanged.
    /// </summary>
    private Vector3 tweenScaleEndValue = new Vector3(0.001f, 1, 1);

    //set if the fade out tween for the rent ribbon is running
    private bool isRentScaleTweenActive = false;

    /// <summary>
    /// Paired with OnDisable, so a disabled tile receives none of the static events.
    /// </summary>
    private void OnEnable() {
        GuiForgeMenu.OnSelectUpgrade += HandleOnSelectUpgrade;
        UpgradeController.OnUpgrade += HandlenOnUpgrade;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;
        UpgradeController.OnUpgradeStarted += HandleOnUpgradeStarted;
    }

    private void OnDisable() {
        GuiForgeMenu.OnSelectUpgrade -= HandleOnSelectUpgrade;
        UpgradeController.OnUpgrade -= HandlenOnUpgrade;
        UpgradeController.OnUpgradeStarted -= HandleOnUpgradeStarted;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;
    }

    /// <summary>
    /// Runs on every tile for every selection; each tile refreshes its own background, premium and
    /// rented display, and only the tile whose ID matches becomes selected.
    /// </summary>
    private void HandleOnSelectUpgrade(Upgrade up) {
        if (Upgrade == null)
        {
            return;
        }

        ImageBackground.enabled = true;
        ImageFramePremium.enabled = false;

        //only hide the rent ribbon if it should hide and the other ribbon are not able to show
        if (!isRentScaleTweenActive && RibbonRented.activeInHierarchy && Upgrade.GetState() == UpgradeState.Open)
        {
            // The hide starts only when no hide is running, the ribbon is visible and the upgrade
            // has become Open; otherwise the ribbon's visibility simply follows the Rented state.
            StartCoroutine(HideRentRibbon());
        }
        else
        {
            RibbonRented.SetActive(Upgrade.GetState() == UpgradeState.Rented);
        }

        if (Upgrade.GetState() == UpgradeState.Premium) {
            ImageFramePremium.enabled = true;
        }

        // The matching tile drops its new ribbon and plays StartSelect only when its frame was
        // off, so selecting it again does not retrigger the animation.
        if (up.ID == Upgrade.ID) {
            if (RibbonNew) {
                RibbonNew.gameObject.SetActive(false);
            }

            if (ImageSelectedFrame.enabled == false) {
                ImageSelectedFrame.enabled = true;
                SetAnimation("StartSelect");
            }
        }
        else {
            ImageSelectedFrame.enabled = false;
            // Other tiles clear the pending trigger, using the fast animator speed set in reset
            // mode.
            SetAnimation("StartSelect", true);
        }
    }

    /// <summary>
    /// On start the sub-upgrade count is cleared and the progress ribbon is shown.
    /// </summary>
    private void HandleOnUpgradeStarted(int nationID, int upgradeID) {
        if (Upgrade == null) {
            return;
        }
        if (upgradeID == Upgrade.ID) {
            if (TextSubUpgrades != null) {
                TextSubUpgrades.text = string.Empty;
            }

            if (RibbonProgress != null) {
                RibbonProgress.SetActive(true);
            }
        }
    }

    /// <summary>
    /// On finish the progress ribbon goes away, the pips and count refresh, the icon returns to
    /// full white and StartFinished plays.
    /// </summary>
    private void HandleOnUpgradeFinished(int nationid, int upgradeId) {
        if (Upgrade == null) {
            return;
        }
        if (upgradeId == Upgrade.ID) {
            if (RibbonProgress) {
                RibbonProgress.SetActive(false);
            }
            UpdateSubUpgradeDoneState();
            ImageUpgradeIcon.color = Color.white;
            SetAnimation("StartFinished");
        }
    }

    public void InitUpgradeSelector(Upgrade up, bool isSelectedUpgrade) {
        SetUpgradeSelector(up, isSelectedUpgrade, false);
    }

    public void UpdateUpgradeSelector() {
        SetUpgradeSelector(Upgrade, false, true);
    }

    //Sets all basic data for display of the upgrade
    private void SetUpgradeSelector(Upgrade up, bool isSelectedUpgrade, bool isUpdate) {
        // Both callers pass up equal to the stored Upgrade, so later uses of up and Upgrade refer
        // to the same object.
        if (!isUpdate) {
            Upgrade = up;
        }
        // Every indicator is reset first; the state switch below turns back on only what the
        // current state needs.
        RibbonProgress.SetActive(false);
        RibbonLock.SetActive(false);


        //reset done state things
        TextSubUpgrades.text = string.Empty;
        SkillProgress1Done.enabled = false;
        SkillProgress2Done.enabled = false;
        SkillProgress3Done.enabled = false;
        SkillProgress1Done.gameObject.transform.parent.gameObject.SetActive(false);
        SkillProgress2Done.gameObject.transform.parent.gameObject.SetActive(false);
        SkillProgress3Done.gameObject.transform.parent.gameObject.SetActive(false);

        // The sprite path is the UpgradeIcons resource folder plus the upgrade's Icon name.
        ImageUpgradeIcon.sprite = Resources.Load<Sprite>("UpgradeIcons/" + Upgrade.Icon);

        // The icon stays grey until at least one sub-upgrade counts as done.
        if (Upgrade.GetSubUpgradesCount() > 0) {
            ImageUpgradeIcon.color = Color.white;
        }
        else {
            ImageUpgradeIcon.color = Color.gray;
        }

        // TextNew is only touched when the tween manager exists, as in StartNewTween and
        // StopNewTween.
        if (doTweenVisualManager != null) {
            doTweenVisualManager.enabled = false;
            TextNew.enabled = false;
        }
        if (RibbonNew != null) {
            RibbonNew.SetActive(false);
        }

        ImageBackground.enabled = true;
        ImageFramePremium.enabled = false;

        //only hide the rent ribbon if it should hide and the other ribbon are not able to show
        if (!isRentScaleTweenActive && RibbonRented.activeInHierarchy && Upgrade.GetState() == UpgradeState.Open)
        {
            StartCoroutine(HideRentRibbon());
        }
        else
        {
            RibbonRented.SetActive(Upgrade.GetState() == UpgradeState.Rented);
        }

        if (up.GetState() == UpgradeState.Premium) {
            ImageFramePremium.enabled = true;
        }

        // Only the init path sets the selection frame; the update path keeps the current
        // selection.
        if (!isUpdate) {
            ImageSelectedFrame.enabled = isSelectedUpgrade;
        }

        // Tints are reset to full white each time, because the Locked case darkens them to 120
        // grey.
        ImageBackground.color = new Color32(255, 255, 255, 255);
        ImageFramePremium.color = new Color32(255, 255, 255, 255);

        switch (Upgrade.GetState()) {
            // A locked tile shows the level needed to unlock instead of progress.
            case UpgradeState.Locked:
                TextLevel.text = Upgrade.UnlockLevel.ToString();
                RibbonLock.SetActive(true);
                SkillProgress1Done.gameObject.transform.parent.gameObject.SetActive(false);
                SkillProgress2Done.gameObject.transform.parent.gameObject.SetActive(false);
                SkillProgress3Done.gameObject.transform.parent.gameObject.SetActive(false);
                ImageBackground.color = new Color32(120, 120, 120, 255);
                ImageFramePremium.color = new Color32(120, 120, 120, 255);
                break;
            case UpgradeState.Upgrading:
                TextSubUpgrades.text = string.Empty;
                RibbonProgress.SetActive(true);
                break;
            // When the unlock was already seen and this is an init, the tile goes straight to the
            // new effect; any other case, including every update, plays the unlock first.
            case UpgradeState.Open:
                //do unlock
                if (Upgrade.HasSeenUnlock && !isUpdate) {
                    StartNewTween();
                }
                else {
                    StartUnlock();
                }
                //update the done state
                UpdateSubUpgradeDoneState();
                break;
            case UpgradeState.Done:
            case UpgradeState.Finished:
            case UpgradeState.Rented:
            case UpgradeState.Premium:
                UpdateSubUpgradeDoneState();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the guard flag, waits 2 seconds, then scales the ribbon down over 0.3 seconds with an
    /// InBack ease, about 2.3 seconds in all. It then hides the ribbon and restores scale one so it
    /// shows at full size next time, and clears the flag last.
    /// </summary>
    private IEnumerator HideRentRibbon()
    {
        isRentScaleTweenActive = true;
        KillRentScaleTween();
        yield return new WaitForSeconds(2.0f);
        scaleTweener = DOTween.To(() => tweenScaleStartValue, SetRentRibbonScale, tweenScaleEndValue, 0.3f)
            .SetEase(Ease.InBack);
        yield return new WaitForSeconds(0.3f);
        KillRentScaleTween();
        RibbonRented.SetActive(false);
        SetRentRibbonScale(tweenScaleStartValue);
        isRentScaleTweenActive = false;
    }

    /// <summary>
    /// Setter that DOTween.To calls on each tween update.
    /// </summary>
    private void SetRentRibbonScale(Vector3 scaleTo)
    {
        RibbonRented.transform.localScale = scaleTo;
    }

    private void KillRentScaleTween()
    {
        if (scaleTweener != null)
        {
            scaleTweener.Kill();
        }
    }

    /// <summary>
    /// Shows the lock ribbon during the StartUnlock animation and marks the unlock as seen so later
    /// inits skip it. Invoke calls StartNewTween by name 0.8 seconds later, so renaming that method
    /// breaks the call.
    /// </summary>
    private void StartUnlock() {
        RibbonLock.SetActive(true);
        SetAnimation("StartUnlock");
        SkillProgress1Done.gameObject.transform.parent.gameObject.SetActive(false);
        SkillProgress2Done.gameObject.transform.parent.gameObject.SetActive(false);
        SkillProgress3Done.gameObject.transform.parent.gameObject.SetActive(false);

        Upgrade.HasSeenUnlock = true;
        Invoke("StartNewTween", 0.8f);
    }

    private void StartNewTween() {
        RibbonLock.SetActive(false);

        // When the upgrade is not new, only the lock ribbon is cleared.
        if (!Upgrade.IsNew) return;

        if (RibbonNew != null) {
            RibbonNew.SetActive(Upgrade.IsNew);
        }
        if (doTweenVisualManager != null) {
            doTweenVisualManager.enabled = true;
            TextNew.enabled = true;
        }
    }

    /// <summary>
    /// Called when progress arrives and when the tile is clicked, so the new effect stops once the
    /// player interacts.
    /// </summary>
    private void StopNewTween() {
        if (RibbonNew != null) {
            RibbonNew.SetActive(false);
        }
        if (doTweenVisualManager != null) {
            doTweenVisualManager.enabled = false;
            TextNew.enabled = false;
        }
    }

    /// <summary>
    /// Only an ArmyUpgrade gets the count and pips; for example, a first count of 2 lights pips one
    /// and two, and any value above 3 still lights all three.
    /// </summary>
    private void UpdateSubUpgradeDoneState() {
        SkillProgress1Done.enabled = false;
        SkillProgress2Done.enabled = false;
        SkillProgress3Done.enabled = false;

        if (Upgrade is ArmyUpgrade) {
            var armyUpgrade = (ArmyUpgrade)Upgrade;
            TextSubUpgrades.text = armyUpgrade.GetSubUpgradesCount() + " / " + armyUpgrade.GetSubUpgradeCount();
            if (armyUpgrade.GetSubUpgradesCount() > 0) {
                SkillProgress1Done.enabled = true;
            }
            if (armyUpgrade.GetSubUpgradesCount() > 1) {
                SkillProgress2Done.enabled = true;
            }
            if (armyUpgrade.GetSubUpgradesCount() > 2) {
                SkillProgress3Done.enabled = true;
            }
        }
    }

    //Event will be thrown, every second during upgrade progress
    private void HandlenOnUpgrade(int nationId, int upgradeId, float progress, System.TimeSpan timeLeft) {
        // Ignores events for other upgrades, when no player or current nation exists, or when the
        // event's nation differs from the player's.
        if (Upgrade == null || Upgrade.ID != upgradeId || Player.Instance == null ||
            Player.Instance.CurrentNation == null || Player.Instance.NationId != nationId) {
            return;
        }

        StopNewTween();
        if (ImageUnlockProgess) {
            ImageUnlockProgess.fillAmount = progress;
        }
    }

    //Start an Animation for Back and Frame Asset
    private void SetAnimation(string animationName, bool reset = false) {
        // Reset mode sets speed 1000 and clears the trigger; that speed stays until the next
        // non-reset call sets it back to 1.
        if (!animator) {
            return;
        }
        if (reset == false) {
            animator.speed = 1f;
            animator.SetTrigger(animationName);
        }
        else {
            animator.speed = 1000f;
            animator.ResetTrigger(animationName);
        }
    }

    /// <summary>
    /// The new effect stops on the tile before the forge menu receives the selected upgrade.
    /// </summary>
    public void ActionSelectUpgrade() {
        StopNewTween();
        GuiForgeMenu.Instance.ActionSelectedUpgrade(Upgrade);
    }
}
