/*
 * Shows the name, description and prices of whichever forge upgrade or hero skill was last
 * selected, and sets the buy/skip and rent buttons to match its state. While enabled it listens to
 * selection events from the forge and hero menus and to finish events from the upgrade and hero
 * skill controllers. On enable it also shows the next available combat upgrade. Both selection
 * paths fill the same text fields and then call a state-specific button update. That update always
 * goes through SetButtonInteractable, so a button's interactable flag and the tint of its child
 * graphics change together.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

//The Class manages the details for the selected Upgrade
//Details: Name, Description, Requirements for next Lvl etc.
public class GuiUpgradeDetails : MonoBehaviour {
    //UI Element to display the Upgrade Name
    [SerializeField]
    private Text textUpgradeName;

    //UI Element to display the Upgrade Description
    [SerializeField]
    private Text textUpgradeDescription;

    //Buy Button
    [SerializeField]
    private Button buttonBuyAndSkipUpgrade;

    /// <summary>
    /// Rent button whose child label shows the gold price; upgrades enable it only in Open state
    /// with network reachable, skills only when Open, affordable and online.
    /// </summary>
    [SerializeField]
    private Button rentSkillWithVideoButton;

    //Rent UpgradeButton
    [SerializeField]
    private Text rentSkillWithVideoButtonGoldText;

    /// <summary>
    /// Rubies skip price label; it is written only for upgrades in Open or Rented state and skills
    /// in Locked or Rented state, so in any other state it keeps the text of the previous
    /// selection.
    /// </summary>
    [SerializeField]
    private Text textSkipUpgradeForRubiesLabel;

    /// <summary>
    /// Selecting a hero skill clears the selected upgrade, and upgrade and hero skill finish events
    /// refresh only when their own selection matches the finished ID.
    /// </summary>
    private Upgrade selectedUpgrade;

    /// <summary>
    /// Set only by the hero skill selection path; HandleOnHeroSkillFinished compares its ID with
    /// the finished skill to decide whether to refresh the buttons.
    /// </summary>
    private HeroSkill selectedHeroSkill;
    /// <summary>
    /// Dark grey used for every Text and Image under a button that is not interactable.
    /// </summary>
    private readonly Color disabledColor = new Color(0.25f, 0.25f, 0.25f, 1f);

    /// <summary>
    /// Tint for enabled controls passed with isRent false, which is always the buy/skip button
    /// here.
    /// </summary>
    private readonly Color enabledColorBright = Color.white;

    //Color for Text on a darker color Button
    private readonly Color enabledColorDark = new Color(0.75f, 0.75f, 0.75f, 1f);

    /// <summary>
    /// Subscribes the four handlers that OnDisable removes again, then fills the panel right away
    /// instead of waiting for a selection event.
    /// </summary>
    private void OnEnable() {
        //Subscribe call back SelectedUpgrade
        GuiForgeMenu.OnSelectUpgrade += InitUpgradeDetails;

        GuiHeroMenu.OnSelectHeroSkill += InitUpgradeDetails;

        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;

        HeroSkillController.OnHeroSkillUpgradeFinished += HandleOnHeroSkillFinished;

        //Init: Display the Combat Army Upgrade Details
        var upgrade = UpgradeController.Instance.GetNextAvailableUpgrade(ArmyUpgradeCategory.Combat);
        // With no next combat upgrade the panel keeps whatever it showed before.
        if (upgrade != null) {
            InitUpgradeDetails(upgrade);
        }
    }

    /// <summary>
    /// The events are static, so without these removals they would keep calling into this component
    /// after it is disabled.
    /// </summary>
    private void OnDisable() {
        //Unsubscribe call back SelectedUpgrade
        GuiForgeMenu.OnSelectUpgrade -= InitUpgradeDetails;

        GuiHeroMenu.OnSelectHeroSkill -= InitUpgradeDetails;

        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;

        HeroSkillController.OnHeroSkillUpgradeFinished -= HandleOnHeroSkillFinished;
    }

    /// <summary>
    /// The nation id is ignored; only a matching upgrade ID refreshes, and the state is read again
    /// because finishing changes it.
    /// </summary>
    private void HandleOnUpgradeFinished(int nationid, int upgradeid) {
        if (selectedUpgrade != null && selectedUpgrade.ID == upgradeid) {
            UpdateUiForUpgradeState(selectedUpgrade.GetState());
        }
    }

    /// <summary>
    /// The whole skill is passed because the skill button logic reads its lock state, skill state
    /// and affordability, not one state value.
    /// </summary>
    private void HandleOnHeroSkillFinished(int nationid, int heroSkillId) {
        if (selectedHeroSkill != null && selectedHeroSkill.ID == heroSkillId) {
            UpdateUiForSkillState(selectedHeroSkill);
        }
    }

    //Init all Ui Elements to display all details of the upgrade
    private void InitUpgradeDetails(Upgrade upgrade) {
        //Save the Upgrade
        var armyUpgrade = upgrade as ArmyUpgrade;
        // Callers must pass an ArmyUpgrade, since the as-cast above yields null for any other type
        // and the title line would then throw; the base reference is kept for the finish handler
        // and for the CanUpgrade check in the Open state.
        selectedUpgrade = upgrade;

        //Set the title
        textUpgradeName.text = ScriptLocalization.Get(armyUpgrade.Title);

        //Set the buttons and actions
        rentSkillWithVideoButtonGoldText.text = armyUpgrade.GetUpgradePrice().ToString();

        // The instant skip price only applies while the upgrade can still be skipped, which here
        // means Open or Rented.
        if (armyUpgrade.GetState() == UpgradeState.Open || armyUpgrade.GetState() == UpgradeState.Rented) {
            textSkipUpgradeForRubiesLabel.text = armyUpgrade.GetInstantUpgradeSkipPrice().ToString();
        }

        textUpgradeDescription.text = ScriptLocalization.Get(armyUpgrade.Description);

        // Must run after selectedUpgrade is assigned, because the Open case calls CanUpgrade on
        // that field.
        UpdateUiForUpgradeState(armyUpgrade.GetState());
    }

    /// <summary>
    /// Fills the same labels as the upgrade overload, but from the skill's localization keys and
    /// its unlock and instant-buy prices.
    /// </summary>
    private void InitUpgradeDetails(HeroSkill heroSkill) {
        selectedHeroSkill = heroSkill;
        selectedUpgrade = null;
        //Set the title
        textUpgradeName.text = ScriptLocalization.Get(heroSkill.NameKey);
        textUpgradeDescription.text = ScriptLocalization.Get(heroSkill.DescriptionKey);

        rentSkillWithVideoButtonGoldText.text = heroSkill.UnlockPrice.ToString();

        // Locked or rented skills show the rubies price to buy and unlock them at once.
        if (heroSkill.SkillState == SkillState.Locked || heroSkill.SkillState == SkillState.Rented) {
            textSkipUpgradeForRubiesLabel.text = heroSkill.InstantBuyAndUnlockPrice.ToString();
        }

        UpdateUiForSkillState(heroSkill);
    }

    /// <summary>
    /// The buy/skip button is always set with isRent false and the rent button with isRent true, so
    /// they use the bright and dark enabled tints; a state not listed here throws.
    /// </summary>
    private void UpdateUiForUpgradeState(UpgradeState state) {
        switch (state) {
            case UpgradeState.Locked:
                SetButtonInteractable(buttonBuyAndSkipUpgrade, false, false);
                SetButtonInteractable(rentSkillWithVideoButton, false, true);
                break;
            // A done, finished or rented upgrade keeps buy/skip usable but cannot be rented again.
            case UpgradeState.Done:
            case UpgradeState.Finished:
            case UpgradeState.Rented:
                SetButtonInteractable(buttonBuyAndSkipUpgrade, true, false);
                SetButtonInteractable(rentSkillWithVideoButton, false, true);
                break;
            case UpgradeState.Premium:
                SetButtonInteractable(buttonBuyAndSkipUpgrade, false, false);
                SetButtonInteractable(rentSkillWithVideoButton, false, true);
                break;
            // Later calls override earlier ones; for example, Open, online, CanUpgrade true and
            // nothing upgrading enables both buttons, while being offline disables only rent.
            case UpgradeState.Open:
                SetButtonInteractable(buttonBuyAndSkipUpgrade, true, false);
                SetButtonInteractable(rentSkillWithVideoButton, true, true);

                if (Application.internetReachability != NetworkReachability.NotReachable) {
                    SetButtonInteractable(rentSkillWithVideoButton, true, true);
                }
                else {
                    SetButtonInteractable(rentSkillWithVideoButton, false, true);
                }

                // A running upgrade or failed CanUpgrade disables both buttons regardless of
                // network.
                if (!selectedUpgrade.CanUpgrade() || UpgradeController.Instance.IsUpgrading) {
                    SetButtonInteractable(buttonBuyAndSkipUpgrade, false, false);
                    SetButtonInteractable(rentSkillWithVideoButton, false, true);
                }
                break;
            // While upgrading, only the buy/skip button stays usable.
            case UpgradeState.Upgrading:
                SetButtonInteractable(buttonBuyAndSkipUpgrade, true, false);
                SetButtonInteractable(rentSkillWithVideoButton, false, true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Both buttons start disabled and each case enables only what applies, so the tutorial, a
    /// locked skill and any unlisted state all end with both disabled.
    /// </summary>
    private void UpdateUiForSkillState(HeroSkill heroSkill) {
        SetButtonInteractable(buttonBuyAndSkipUpgrade, false, false);
        SetButtonInteractable(rentSkillWithVideoButton, false, true);
        if (TutorialController.Instance.IsInTutorial) {
            return;
        }
        // Affordability is checked against the current nation and the hero it returns for this
        // skill's ID.
        var canAffordSkill = heroSkill.CanUpgrade(Player.Instance.CurrentNation,
            Player.Instance.CurrentNation.GetHeroByID(heroSkill.ID));
        if (heroSkill.LockState != LockState.Locked) {
            switch (heroSkill.SkillState) {
                case SkillState.Open:
                    SetButtonInteractable(buttonBuyAndSkipUpgrade, canAffordSkill, false);
                    // Renting needs both affordability and network reachability.
                    SetButtonInteractable(rentSkillWithVideoButton,
                        canAffordSkill && !(Application.internetReachability == NetworkReachability.NotReachable),
                        true);
                    // When a skill upgrade is running, buy is turned off but rent keeps the value
                    // set just above.
                    if (HeroSkillController.Instance.IsUpgradingSkill()) {
                        SetButtonInteractable(buttonBuyAndSkipUpgrade, false, false);
                    }
                    break;
                case SkillState.Upgrading:
                    // Only the skill that is actually upgrading gets its buy/skip button back; any
                    // other skill in this state stays disabled.
                    if (HeroSkillController.Instance.GetCurrentUpgradingSkill().ID == heroSkill.ID) {
                        SetButtonInteractable(buttonBuyAndSkipUpgrade, true, false);
                    }
                    break;
                case SkillState.Rented:
                    // A rented skill can be bought if affordable but not rented again.
                    SetButtonInteractable(buttonBuyAndSkipUpgrade, canAffordSkill, false);
                    SetButtonInteractable(rentSkillWithVideoButton, false, true);
                    break;
                case SkillState.Locked:
                case SkillState.Done:
                case SkillState.Premium:
                    break;
            }
        }
    }

    #region Descriptions

    //Returns a string describing all upgrade effects of a subUpgrade
    //and how much they have been increased together with other already finished upgrades
    private string GetListOfSubUpgradeEffects(SubUpgrade subUpgrade, ArmyUpgradeEffect accumulatedUpgradeEffects) {
        // Appends one line per effect type of the sub-upgrade, showing the enum name and the
        // accumulated value as a whole percent; for example, Attack 0.15 gives 15 for AttackPower.
        var subUpgradeText = string.Empty;
        float effectAmount = 0;

        var effectTypes = subUpgrade.GetListOfUpgradeEffectTypes();

        foreach (var effectType in effectTypes)
        {
            switch (effectType)
            {
                case UpgradeEffectType.AttackPower:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.Attack);
                    break;
                case UpgradeEffectType.Defense:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.Defense);
                    break;
                case UpgradeEffectType.Speed:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.Speed);
                    break;
                case UpgradeEffectType.GoldRate:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.Gold);
                    break;
                case UpgradeEffectType.XpRate:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.Xp);
                    break;
                case UpgradeEffectType.EnergyMax:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.EnergyMax);
                    break;
                case UpgradeEffectType.EnergyRegeneration:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.EnergyRegeneration);
                    break;
                case UpgradeEffectType.RangeAttackPower:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.RangeAttackPower);
                    break;
                case UpgradeEffectType.HeroSkillCoolDown:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.HeroSkillCoolDown);
                    break;
                case UpgradeEffectType.RangeAttackCoolDown:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.RangeAttackCoolDown);
                    break;
                case UpgradeEffectType.CameraZoom:
                    effectAmount = GetFormatedPercent(accumulatedUpgradeEffects.CameraZoom);
                    break;
                default:
                    // An unknown type only logs a warning; a line is still appended for it below.
                    DebugController.LogWarning("Unknown UpgradeEffectType '" + effectType +
                                               "', can not print Effect-Info List");
                    break;
            }
            subUpgradeText += "Erhöht " + effectType + " um " + effectAmount + "%\n";
        }
        return subUpgradeText;
    }

    /// <summary>
    /// Scales a fraction to percent and rounds to the nearest whole number, for example 0.126 to
    /// 12.6 to 13, returned as a float.
    /// </summary>
    private float GetFormatedPercent(float val) {
        return Mathf.RoundToInt(val * 100);
    }

    #endregion

    #region UI Button Setting

    /// <summary>
    /// Ignores a null button and always activates the button's object. It then tints every Text and
    /// Image under it, including its own Image, so the whole control reads as enabled or disabled.
    /// </summary>
    private void SetButtonInteractable(Button button, bool isInteractable, bool isRent) {
        if (button == null) {
            return;
        }

        button.gameObject.SetActive(true);
        button.interactable = isInteractable;

        var texts = button.GetComponentsInChildren<Text>();
        if (texts != null && texts.Length > 0) {
            for (var i = 0; i < texts.Length; i++) {
                // Interactable with isRent true gives the dark tint, interactable with isRent
                // false gives bright, and not interactable gives the disabled grey.
                var toset = isInteractable ? isRent ? enabledColorDark : enabledColorBright : disabledColor;
                texts[i].color = toset;
            }
        }

        var images = button.GetComponentsInChildren<Image>();
        if (images != null && images.Length > 0) {
            for (var i = 0; i < images.Length; i++) {
                var toset = isInteractable ? isRent ? enabledColorDark : enabledColorBright : disabledColor;
                images[i].color = toset;
            }
        }
    }

    #endregion
}
