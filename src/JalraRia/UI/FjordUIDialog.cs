/*
 * Drives one on-screen dialog panel used for tutorial steps and for prompts such as notification
 * opt-in, cloud save and a two-step app rating flow. A show call records the dialog index, trigger
 * and layout, picks a portrait and speaker name, raises OnTutorialDialogOpened, and after half a
 * second types the localized description with a DOTween tween. The continue button and rating
 * stars appear only when that tween ends or a tap skips it. Accept and Reject branch on the stored
 * trigger: they call other controllers, then hide the panel, reopen it with a follow-up index or
 * advance it. During tutorials, closing raises OnTutorialDialogClosed and leaves the panel active
 * instead of hiding it.
 */
using System;
using DG.Tweening;
using I2.Loc;
using JalraRia.AlvaRia.Sound;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class FjordUIDialog : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Awake; the last instance to wake replaces any earlier one.
        /// </summary>
        public static FjordUIDialog Instance;

        /// <summary>
        /// Extra backdrop that is only turned on for the tutorial indices listed in
        /// ShowTutorialDialog; both show entry points first turn it off.
        /// </summary>
        [SerializeField]
        GameObject menuBlackBackground;
        [SerializeField]
        GameObject blackBackground;
        /// <summary>
        /// SetAlignment mirrors this horizontally with an x scale of -1 on every show.
        /// </summary>
        [SerializeField]
        Transform buttonStoneTransform;
        [SerializeField]
        GameObject dialog;

        #region Dialog-Buttons
        /// <summary>
        /// Tap target; SetButtons hides it for rating triggers and shows it otherwise, and
        /// OnCompleteShowText hides it again for the TwoButtons layout and rating triggers.
        /// </summary>
        [SerializeField]
        GameObject dialogButton;
        /// <summary>
        /// Only ever visible in a debug build with the TwoButtons layout; SetButtons switches its
        /// label between a skip-tutorial text and a later text.
        /// </summary>
        [SerializeField]
        GameObject buttonReject;
        [SerializeField]
        Text textRejectButton;
        [SerializeField]
        GameObject buttonContinue;
        [SerializeField]
        GameObject goDialogCharacter;
        [SerializeField]
        RectTransform rectTransformButton;
        #endregion

        [SerializeField]
        Text dialogDescription;
        [SerializeField]
        Text dialogCharacter;

        #region Rating Stars
        /// <summary>
        /// Filled in order by SetStarSprites: entries below the chosen rating get the active
        /// sprite, the rest the inactive one.
        /// </summary>
        [SerializeField]
        Image[] stars;
        [SerializeField]
        GameObject ratingStars;

        [SerializeField]
        Sprite activateStarSprite;

        [SerializeField]
        Sprite deactivateStarSprite;

        /// <summary>
        /// Last star count picked, 1 to 5, or 0 until any star is clicked; it is only assigned in
        /// SetStarSprites, so a pick carries over into later rating dialogs. Accept on either
        /// rating step compares it against 4.
        /// </summary>
        int currentRating = 0;
        #endregion

        public delegate void OnTutorialDialogClosedHandler(int dialogIndex);

        public delegate void OnTutorialDialogOpenedHandler(int dialogIndex);

        /// <summary>
        /// Both events pass CurrentDialogIndex; Closed is raised only from CloseDialog while a
        /// tutorial, hero or map tutorial is running.
        /// </summary>
        public static event OnTutorialDialogClosedHandler OnTutorialDialogClosed;
        public static event OnTutorialDialogOpenedHandler OnTutorialDialogOpened;

        /// <summary>
        /// Set by ShowDialog before the opened event; ShowText uses it in the localization key, and
        /// both events pass it on.
        /// </summary>
        public int CurrentDialogIndex { get; private set; }

        #region Tween values for text
        /// <summary>
        /// Seconds the DOText tween takes to type out the whole description.
        /// </summary>
        [SerializeField]
        float TextTweenDuration;
        #endregion

        /// <summary>
        /// Portrait objects; ShowDialog turns all six off, then enables at most one of them
        /// according to the character.
        /// </summary>
        [SerializeField]
        GameObject dialogHeroNurgrim;
        [SerializeField]
        GameObject dialogHeroBjorn;
        [SerializeField]
        GameObject dialogHeroMjolnar;
        [SerializeField]
        GameObject dialogHeroFreja;
        [SerializeField]
        GameObject dialogHeroBoatongo;
        [SerializeField]
        GameObject dialogHeroVahl;

        /// <summary>
        /// Decides the description key, the button labels and what Accept and Reject do; it is
        /// replaced on each show that gets past the early return in ShowDialog.
        /// </summary>
        Enums.FjordDialogTrigger currentTrigger;
        /// <summary>
        /// Looked up on this object or a parent in Awake; it is enabled while a dialog is shown so
        /// the panel's buttons receive input, and disabled by HideDialog.
        /// </summary>
        GraphicRaycaster graphicRaycaster;
        /// <summary>
        /// Full localized description, kept so a tap can jump to the finished text while the tween
        /// is still typing.
        /// </summary>
        private string descText;
        /// <summary>
        /// Together with dialogClickCounter this decides what a continue tap does: a first tap
        /// during typing finishes the text, the next tap closes.
        /// </summary>
        private bool isDialogTextAnimationComplete;
        private int dialogClickCounter;
        private Enums.FjordDialogLayout currentDialogLayout;

        #region Public methods
        /// <summary>
        /// Two-tap continue handler. Trace: a tap while the text is typing finds counter 0 and the
        /// flag false, so the counter becomes 1, the full text is written and OnCompleteShowText
        /// shows the buttons and sets the flag; the next tap then closes. If typing had already
        /// finished, the first tap closes directly.
        /// </summary>
        public void ActionCloseDialog()
        {
            // Stops the typing tween before either branch, so it cannot keep overwriting the text
            // or later run OnCompleteShowText a second time.
            DOTween.Kill(dialogDescription);
            if (dialogClickCounter == 1 || isDialogTextAnimationComplete)
            {
                // Text and tap state are reset before CloseDialog, so the next dialog starts empty
                // and again needs the two-tap sequence.
                dialogDescription.text = string.Empty;
                descText = string.Empty;
                isDialogTextAnimationComplete = false;
                dialogClickCounter = 0;
                CloseDialog();
            }
            else if (dialogClickCounter < 1)
            {
                dialogClickCounter++;
                dialogDescription.text = descText;
                OnCompleteShowText();
            }
        }

        /// <summary>
        /// Decline handler whose effect depends on the trigger stored by the last show. Only the
        /// notification case keeps the panel up, by showing a follow-up dialog with index 161.
        /// </summary>
        public void ActionReject()
        {
            switch (currentTrigger)
            {
                case Enums.FjordDialogTrigger.Notification:
                    RemoteNotificationController.Instance.ChangedNotificationSettings(false);
                    ShowFjordDialog(161, Enums.FjordDialogTrigger.Notification, Enums.FjordDialogCharacter.SoldierWorried, Enums.FjordDialogLayout.TapContinue);
                    break;
                case Enums.FjordDialogTrigger.CloudSave:
                    // The controller's open flag is cleared here because HideDialog does not touch
                    // it.
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    SaveController.Instance.EnableCloudSave(false);
                    HideDialog();
                    break;
                case Enums.FjordDialogTrigger.RatingStep1:
                case Enums.FjordDialogTrigger.RatingStep2:
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    HideDialog();
                    break;
                case Enums.FjordDialogTrigger.Tutorial:
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    // The tutorial is skipped before the panel is hidden.
                    TutorialController.Instance.SkipTutorial();
                    HideDialog();
                    break;
                default:
                    DebugController.LogWarning("Unhandled case for ActionReject of Trigger '" + currentTrigger + "'");
                    break;
            }
        }

        /// <summary>
        /// Confirm handler that mirrors ActionReject. In the rating flow, a rating below 4 moves
        /// step one on to step two, and step two then opens a mail message; 4 or 5 stars on either
        /// step opens the store rating page. Example: 3 stars on step one requests step two, where
        /// Accept opens mail; 5 stars on step one opens the rating page and hides.
        /// </summary>
        public void ActionAccept()
        {
            switch (currentTrigger)
            {
                case Enums.FjordDialogTrigger.Notification:
                    RemoteNotificationController.Instance.ChangedNotificationSettings(true);
                    ShowFjordDialog(162, Enums.FjordDialogTrigger.Notification, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                    break;
                case Enums.FjordDialogTrigger.CloudSave:
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    SaveController.Instance.EnableCloudSave(true);
                    HideDialog();
                    break;
                case Enums.FjordDialogTrigger.RatingStep1:
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    // A rating of 0, with no star clicked, counts as below 4 and takes the
                    // step-two path.
                    if (currentRating < 4)
                        FjordDialogController.Instance.ShowRatingStep2Dialog();
                    else
                    {
                        OpenRatingPage();
                        HideDialog();
                    }
                    break;
                case Enums.FjordDialogTrigger.RatingStep2:
                    FjordDialogController.Instance.IsFjordDialogOpen = false;
                    if (currentRating < 4)
                        OpenMailClient();
                    else
                        OpenRatingPage();
                    HideDialog();
                    break;
                case Enums.FjordDialogTrigger.Tutorial:
                    // In a tutorial, Accept behaves exactly like a continue tap, including the
                    // first-tap text skip.
                    ActionCloseDialog();
                    break;
                default:
                    DebugController.LogWarning("Unhandled case for ActionAccept of Trigger '" + currentTrigger + "'");
                    break;
            }
        }

        /// <summary>
        /// Sets active sprite to 1 star and deactive sprite for all others.
        /// </summary>
        public void ActionOnStar1Click()
        {
            SetStarSprites(1);
        }

        /// <summary>
        /// Sets active sprite to 2 stars and deactive sprite for all others.
        /// </summary>
        public void ActionOnStar2Click()
        {
            SetStarSprites(2);
        }

        /// <summary>
        /// Sets active sprite to 3 stars and deactive sprite for all others.
        /// </summary>
        public void ActionOnStar3Click()
        {
            SetStarSprites(3);
        }

        /// <summary>
        /// Sets active sprite to 4 stars and deactive sprite for all others.
        /// </summary>
        public void ActionOnStar4Click()
        {
            SetStarSprites(4);
        }

        /// <summary>
        /// Sets active sprite to 5 stars and deactive sprite for all others.
        /// </summary>
        public void ActionOnStar5Click()
        {
            SetStarSprites(5);
        }

        private void CheckForUpgradeDone()
        {
            if (UpgradeController.Instance.CheckSpecificUpgradeForState(9, UpgradeState.Done) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(9, UpgradeState.Rented) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(9, UpgradeState.Premium))
            {
                ShowTutorialDialog(17, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
            }
        }
        #endregion

        #region Show / Hide Dialog
        /// <summary>
        /// Hides the dialog backgrounds, invokes callback OnTutorialDialogClosed while in a tutorial, otherwise hides dialog.
        /// </summary>
        public void CloseDialog()
        {
            // Does nothing if the panel is already hidden, so a repeated close raises no second
            // event.
            if (dialog.activeInHierarchy)
            {
                menuBlackBackground.SetActive(false);
                blackBackground.SetActive(false);
                FjordDialogController.Instance.IsFjordDialogOpen = false;
                // In any tutorial mode the panel itself stays active and only the closed event is
                // raised with the current index; with no subscriber, nothing else changes.
                if (TutorialController.Instance.IsInTutorial || TutorialController.Instance.IsPlayingHeroTutorial
                    || TutorialController.Instance.IsPlayingMapTutorial)
                {
                    if (OnTutorialDialogClosed != null)
                    {
                        OnTutorialDialogClosed(CurrentDialogIndex);
                    }
                } else
                    {
                    HideDialog();
                }
            }
        }

        /// <summary>
        /// Hides dialog.
        /// </summary>
        public void HideDialog()
        {
            // Each reference is null-checked. Unlike CloseDialog, this raises no event and leaves
            // the controller's open flag to its callers.
            if (dialog != null)
            {
                dialog.SetActive(false);
            }

            if (menuBlackBackground != null)
            {
                menuBlackBackground.SetActive(false);
            }

            if (blackBackground != null)
            {
                blackBackground.SetActive(false);
            }

            if (graphicRaycaster != null)
            {
                graphicRaycaster.enabled = false;
            }
        }

        /// <summary>
        /// activeInHierarchy is also false when a parent is inactive, not only when the panel
        /// itself is hidden.
        /// </summary>
        public bool IsDialogOpen()
        {
            return dialog.activeInHierarchy;
        }

        /// <summary>
        /// Shows the Fjord dialog.
        /// </summary>
        /// <param name="dialogIndex">Dialog index.</param>
        public void ShowFjordDialog(int dialogIndex, Enums.FjordDialogTrigger trigger, Enums.FjordDialogCharacter character = Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout layout = Enums.FjordDialogLayout.TapContinue)
        {
            // Entry point outside tutorials: it uses the plain backdrop without the menu backdrop,
            // and passes the layout through unchanged. Backdrops are set before ShowDialog makes
            // its tutorial check, so they change even if that check returns early.
            blackBackground.SetActive(true);
            menuBlackBackground.SetActive(false);
            ShowDialog(dialogIndex, character, trigger, layout);
        }

        /// <summary>
        /// Shows the tutorial dialog.
        /// </summary>
        /// <param name="dialogIndex">Dialog index.</param>
        public void ShowTutorialDialog(int dialogIndex, Enums.FjordDialogCharacter character = Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout layout = Enums.FjordDialogLayout.TapContinue)
        {
            // As in ShowFjordDialog, the backdrops are set before ShowDialog's tutorial check
            // runs.
            blackBackground.SetActive(true);
            menuBlackBackground.SetActive(false);
            // The listed indices also raise the menu backdrop together with the plain one; all
            // other indices keep it off.
            switch (dialogIndex)
            {
                case 7:
                case 30:
                case 300:
                case 301:
                case 302:
                case 303:
                case 31:
                case 32:
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                    menuBlackBackground.SetActive(true);
                    break;
                default:
                    break;
            }

            // The layout argument is overridden, so every tutorial dialog uses TwoButtons: the tap
            // target is hidden once the text finishes, and the reject button shows in debug
            // builds.
            layout = Enums.FjordDialogLayout.TwoButtons;
            ShowDialog(dialogIndex, character, Enums.FjordDialogTrigger.Tutorial, layout);
        }
        #endregion

        #region Private methods
        private void ShowDialog(int dialogIndex = 0, Enums.FjordDialogCharacter character = Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogTrigger trigger = Enums.FjordDialogTrigger.Tutorial, Enums.FjordDialogLayout layout = Enums.FjordDialogLayout.TapContinue)
        {
            // Outside a tutorial, hero or map tutorial only dialog index 1 is shown; every other call
            // returns here without changing any state.
            if (!TutorialController.Instance.IsInTutorial 
                && dialogIndex != 1 
                && !TutorialController.Instance.IsPlayingHeroTutorial
                && !TutorialController.Instance.IsPlayingMapTutorial)
            {
                return;
            }

            DebugController.Log("ShowDialog(" + dialogIndex + ", " + character + ", " + trigger + ", " + layout + "), TutorialStep: " + TutorialController.Instance.CurrentTutorialStep);
            // Tap state is reset first, so taps on the new dialog follow the two-tap rule from the
            // start.
            isDialogTextAnimationComplete = false;
            dialogClickCounter = 0;
            // The raycaster must be on for any button in the panel to be clickable; Awake and
            // HideDialog turn it off.
            graphicRaycaster.enabled = true;
            CurrentDialogIndex = dialogIndex;
            currentDialogLayout = layout;
            currentTrigger = trigger;
            // SetButtons runs after the trigger and layout are stored because it reads both;
            // passing false hides continue and the stars until the text finishes.
            SetButtons(false);
            dialog.SetActive(true);
            if (SwarmGroupController.Instance != null)
            {
                // Indices 4 through 7 leave the swarm where it is; every other index moves its
                // center one unit along x from the current group center.
                if (dialogIndex < 4 || dialogIndex > 7)
                {
                    SwarmGroupController.Instance.MoveToSwarmCenter(SwarmGroupController.Instance.GetGroupCenter() + new Vector3(1, 0, 0));
                }
            }
            // All portraits are turned off first so that only the one chosen below is visible; a
            // character with no case leaves none.
            dialogHeroNurgrim.SetActive(false);
            dialogHeroBjorn.SetActive(false);
            dialogHeroMjolnar.SetActive(false);
            dialogHeroFreja.SetActive(false);
            dialogHeroBoatongo.SetActive(false);
            dialogHeroVahl.SetActive(false);
            goDialogCharacter.SetActive(true);
            dialogDescription.text = string.Empty;
            // The Soldier, Hunir and Nurgrim cases replace the *PlayerName* token in the speaker
            // name, while the Hero cases use the localized name as is.
            switch (character)
            {
                case Enums.FjordDialogCharacter.SoldierNeutral:
                    dialogHeroFreja.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.SoldierHappy:
                    dialogHeroFreja.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.SoldierWorried:
                    dialogHeroFreja.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.Hunir:
                    dialogHeroNurgrim.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Hunir").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.HunirBeaten:
                    dialogHeroNurgrim.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Hunir").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.Nurgrim:
                    dialogHeroNurgrim.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Hero.Vikings.Nurgrim").Replace("*PlayerName*", Player.Instance.PlayerName);
                    break;
                case Enums.FjordDialogCharacter.HeroNurgrim:
                    dialogHeroNurgrim.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Nurgrim");
                    break;
                case Enums.FjordDialogCharacter.HeroBjorn:
                    dialogHeroBjorn.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Bjorn");
                    break;
                case Enums.FjordDialogCharacter.HeroMjolnar:
                    dialogHeroMjolnar.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Mjolnar");
                    break;
                case Enums.FjordDialogCharacter.HeroOpponentMjolnar:
                    dialogHeroMjolnar.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Mjolnar");
                    break;
                case Enums.FjordDialogCharacter.HeroBoatongo:
                    dialogHeroBoatongo.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Boatongo");
                    break;
                case Enums.FjordDialogCharacter.HeroVaal:
                    dialogHeroVahl.SetActive(true);
                    dialogCharacter.text = ScriptLocalization.Get("Tutorial.Vaal");
                    break;
                default:
                    break;
            }
            SetAlignment();

            // Raised for every dialog that gets this far, not only tutorial ones, before the text
            // starts typing.
            if (OnTutorialDialogOpened != null)
            {
                OnTutorialDialogOpened(CurrentDialogIndex);
            }
            // Any tween and any pending ShowText from the previous dialog are cancelled, so a
            // quick reopen cannot type the old text into the new one.
            DOTween.Kill(dialogDescription);
            dialogDescription.text = string.Empty;
            CancelInvoke("ShowText");
            // Text starts after half a second; ShowText reads the index and trigger as they stand
            // at that moment.
            Invoke("ShowText", 0.5f);
            PlaySoundForCharacter(character);
        }

        /// <summary>
        /// Characters with no case here, such as most Hero portraits, only log a warning and play
        /// nothing.
        /// </summary>
        private void PlaySoundForCharacter(Enums.FjordDialogCharacter character)
        {
            var audio = AudioLocator.GetAudio();
            switch (character)
            {
                case Enums.FjordDialogCharacter.Hunir:
                case Enums.FjordDialogCharacter.Nurgrim:
                    audio.PlaySound(SoundId.HeroNurgrimTap03);
                    break;
                case Enums.FjordDialogCharacter.HunirBeaten:
                    audio.PlaySound(SoundId.BattleLoss);
                    break;
                case Enums.FjordDialogCharacter.SoldierHappy:
                    audio.PlaySound(SoundId.HeroTeleporterAppear2);
                    break;
                case Enums.FjordDialogCharacter.SoldierNeutral:
                    audio.PlaySound(SoundId.HeroTeleporterAppear3);
                    break;
                case Enums.FjordDialogCharacter.SoldierWorried:
                    audio.PlaySound(SoundId.VikingLoss01);
                    break;
                case Enums.FjordDialogCharacter.HeroOpponentMjolnar:
                    audio.PlaySound(SoundId.HeroMjolnarSelect);
                    break;
                case Enums.FjordDialogCharacter.HeroVaal:
                    audio.PlaySound(SoundId.HeroTerrorGoatSelect);
                    break;
                default:
                    DebugController.LogWarning("No sound defined for: " + character);
                    break;
            }
        }

        /// <summary>
        /// Builds the localization key from the trigger and index. Example: trigger Tutorial with
        /// index 30 reads Tutorial.30.Description, and Notification with index 161 reads
        /// FjordDialog.Notification.Description161.
        /// </summary>
        private void ShowText()
        {
            descText = string.Empty;
            Enums.FjordDialogTrigger currentTrigger = this.currentTrigger;
            // A trigger with no case leaves descText empty; the tween then types nothing but still
            // completes and shows the buttons.
            switch (currentTrigger)
            {
                case Enums.FjordDialogTrigger.Tutorial:
                    descText = ScriptLocalization.Get("Tutorial." + CurrentDialogIndex + ".Description");
                    break;
                case Enums.FjordDialogTrigger.AppStart:
                    // The int overload excludes the maximum, so one of five variants with suffixes
                    // 1 to 5 is picked.
                    int randomText = UnityEngine.Random.Range(1, 6);
                    descText = ScriptLocalization.Get("FjordDialog." + currentTrigger + ".Description" + randomText);
                    break;
                case Enums.FjordDialogTrigger.CloudSave:
                case Enums.FjordDialogTrigger.RatingStep1:
                case Enums.FjordDialogTrigger.RatingStep2:
                    descText = ScriptLocalization.Get("FjordDialog." + currentTrigger + ".Description");
                    break;
                case Enums.FjordDialogTrigger.Notification:
                case Enums.FjordDialogTrigger.NameChange:
                    descText = ScriptLocalization.Get("FjordDialog." + currentTrigger + ".Description" + CurrentDialogIndex);
                    break;
            }

            // global variables
            descText = descText.Replace("[PlayerName]", Player.Instance.PlayerName);

            // OnComplete fires only if the tween runs to its end; a skipping tap kills the tween
            // and calls OnCompleteShowText itself.
            dialogDescription.DOText(descText, TextTweenDuration).OnComplete(OnCompleteShowText);
        }

        /// <summary>
        /// Enables buttons when animation is finished.
        /// </summary>
        private void OnCompleteShowText()
        {
            // Reached from the tween end or from a skipping tap; the flag makes the next tap close
            // the dialog.
            SetButtons(true);
            isDialogTextAnimationComplete = true;
            // Once the text is done, the tap target is removed for two-button and rating dialogs,
            // so their explicit buttons become the way forward.
            if (currentDialogLayout == Enums.FjordDialogLayout.TwoButtons ||
                currentTrigger == Enums.FjordDialogTrigger.RatingStep1 ||
                currentTrigger == Enums.FjordDialogTrigger.RatingStep2)
            {
                dialogButton.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the buttons, Continue and Jump Tutorial.
        /// </summary>
        /// <param name="show"></param>
        private void SetButtons(bool show)
        {
            // Only continue and the stars depend on show; the tap target and the reject button
            // follow the trigger and layout alone.
            if (dialogButton != null)
            {
                if (currentTrigger == Enums.FjordDialogTrigger.RatingStep1 ||
                    currentTrigger == Enums.FjordDialogTrigger.RatingStep2)
                {
                    dialogButton.SetActive(false);
                }
                else
                {
                    dialogButton.SetActive(true);
                }
            }

            if (buttonReject != null)
            {
                // Reject appears only in a debug build, and only with the TwoButtons layout.
                buttonReject.SetActive(Debug.isDebugBuild && currentDialogLayout == Enums.FjordDialogLayout.TwoButtons);
                if (currentTrigger == Enums.FjordDialogTrigger.Tutorial)
                {
                    textRejectButton.text = ScriptLocalization.Get("Button.Tutorial.Skip");
                }
                else
                {
                    textRejectButton.text = ScriptLocalization.Get("Button.Later");
                }
            }

            if (buttonContinue != null)
            {
                buttonContinue.SetActive(show);

                if (currentTrigger == Enums.FjordDialogTrigger.RatingStep1 ||
                    currentTrigger == Enums.FjordDialogTrigger.RatingStep2)
                {
                    // Labels the first Text under the Continue button, which SetButtons(false) has
                    // just hidden, so inactive ones count.
                    buttonContinue.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get("Button.Rate");
                }
                else
                {
                    buttonContinue.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get("Button.Continue");
                }
            }

            if (ratingStars != null)
            {
                // Stars show only after the text finishes, and only for the two rating triggers.
                ratingStars.SetActive(show && 
                    (currentTrigger == Enums.FjordDialogTrigger.RatingStep1 ||
                    currentTrigger == Enums.FjordDialogTrigger.RatingStep2));
            }
        }

        /// <summary>
        /// Set Alignment for dialog
        /// </summary>
        private void SetAlignment()
        {
            // Applies the same fixed left alignment and mirrored stone on every show, whatever the
            // character.
            goDialogCharacter.SetActive(true);
            dialogCharacter.alignment = TextAnchor.UpperLeft;
            dialogDescription.alignment = TextAnchor.UpperLeft;
            buttonStoneTransform.localScale = new Vector3(-1, 1, 1);
        }

        /// <summary>
        /// Records the rating and repaints every star. Example: starIndex 3 with five images gives
        /// active sprites at 0, 1 and 2 and inactive ones at 3 and 4.
        /// </summary>
        private void SetStarSprites(int starIndex)
        {
            currentRating = starIndex;

            for (int a = 0; a < stars.Length; ++a)
            {
                if (a < starIndex)
                    stars[a].sprite = activateStarSprite;
                else
                    stars[a].sprite = deactivateStarSprite;
            }
        }
        #endregion

        #region Unity methods
        private void Awake()
        {
            // Hides the panel and disables input at load; a GraphicRaycaster must exist on this
            // object or a parent, or the last line throws.
            Instance = this;
            dialog.SetActive(false);
            blackBackground.SetActive(false);
            graphicRaycaster = gameObject.GetComponentInParent<GraphicRaycaster>();
            graphicRaycaster.enabled = false;
        }
        #endregion
        
        /// <summary>
        /// Opens Android rating page.
        /// </summary>
        private void OpenRatingPage()
        {
            // Called from both rating steps when the rating is 4 or higher.
            AndroidNativeUtility.OpenAppRatingPage("https://play.google.com/store/apps/details?id=com.example.TinyArmy");
        }

        /// <summary>
        /// Opens Mail Client with predefined subject, body, and email.
        /// </summary>
        private static void OpenMailClient()
        {
            // Called only when a rating below 4 is confirmed on step two.
            AndroidSocialGate.SendMail(ScriptLocalization.Get("AppRating.Email.Subject"), ScriptLocalization.Get("AppRating.Email.Body"), ScriptLocalization.Get("AppRating.Email.Subject"), "support@game.example");
        }
    }
}
