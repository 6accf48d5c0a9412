using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.UI;
using UnityEngine;

/// <summary>
/// Decides which Fjord dialog (FjordUIDialog) the player gets outside the tutorial: the cloud
/// save question once, the rating dialog once the game has been started often enough, otherwise
/// a welcome at app start. IsFjordDialogOpen stays set while such a dialog is open; FjordUIDialog
/// clears it when the dialog is answered or closed.
/// </summary>
public class FjordDialogController : MonoBehaviour
{
    /// <summary>
    /// Outside the tutorial FjordUIDialog shows only dialog index 1; the trigger picks the text.
    /// </summary>
    private const int dialogIndex = 1;

    private const string cloudSaveDialogSeenKey = "FjordCloudSaveDialogSeen";
    private const string ratingDialogShownKey = "FjordRatingDialogShown";

    /// <summary>
    /// Set in Awake; the last instance to wake wins.
    /// </summary>
    public static FjordDialogController Instance;

    /// <summary>
    /// App starts (OptionController.AppStartCounter) before the player is asked for a rating.
    /// </summary>
    [SerializeField]
    private int appStartsBeforeRatingDialog = 5;

    private bool videoAdFailedToLoad;

    public bool IsFjordDialogOpen { get; set; }

    /// <summary>
    /// Whether the rewarded video ad has loaded, or failed to; without an ads controller there is
    /// none to wait for.
    /// </summary>
    public bool IsVideoAdLoadedOrFailed
    {
        get
        {
            if (AdsController.Instance == null || videoAdFailedToLoad)
            {
                return true;
            }
            return AdsController.Instance.IsRewardedVideoReady();
        }
    }

    public bool HasSeenCloudSaveDialog()
    {
        return ObscuredPrefs.GetInt(cloudSaveDialogSeenKey, 0) != 0;
    }

    /// <summary>
    /// Asks once whether the save game shall be kept in the cloud; FjordUIDialog turns the answer
    /// into SaveController.EnableCloudSave.
    /// </summary>
    public void ShowCloudSaveDialog()
    {
        if (ShowDialog(Enums.FjordDialogTrigger.CloudSave, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TwoButtons))
        {
            ObscuredPrefs.SetInt(cloudSaveDialogSeenKey, 1);
        }
    }

    /// <summary>
    /// At app start, when no other welcome panel came up: the rating dialog when it is due, else
    /// the welcome dialog. Nothing during the tutorial.
    /// </summary>
    public void CheckToOpenFjordWelcomeDialog()
    {
        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        if (IsRatingDialogDue())
        {
            if (ShowDialog(Enums.FjordDialogTrigger.RatingStep1, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TwoButtons))
            {
                ObscuredPrefs.SetInt(ratingDialogShownKey, 1);
            }
            return;
        }

        ShowDialog(Enums.FjordDialogTrigger.AppStart, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
    }

    /// <summary>
    /// The second rating step, after a low rating in the first.
    /// </summary>
    public void ShowRatingStep2Dialog()
    {
        ShowDialog(Enums.FjordDialogTrigger.RatingStep2, Enums.FjordDialogCharacter.SoldierWorried, Enums.FjordDialogLayout.TwoButtons);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        AdsController.OnRewardedVideoFailedToLoad += HandleOnRewardedVideoFailedToLoad;
    }

    private void OnDisable()
    {
        AdsController.OnRewardedVideoFailedToLoad -= HandleOnRewardedVideoFailedToLoad;
    }

    private void HandleOnRewardedVideoFailedToLoad()
    {
        videoAdFailedToLoad = true;
    }

    private bool IsRatingDialogDue()
    {
        if (ObscuredPrefs.GetInt(ratingDialogShownKey, 0) != 0)
        {
            return false;
        }
        return OptionController.Instance != null && OptionController.Instance.AppStartCounter >= appStartsBeforeRatingDialog;
    }

    /// <summary>
    /// False when there is no dialog screen to show it on.
    /// </summary>
    private bool ShowDialog(Enums.FjordDialogTrigger trigger, Enums.FjordDialogCharacter character, Enums.FjordDialogLayout layout)
    {
        if (FjordUIDialog.Instance == null)
        {
            DebugController.LogWarning("FjordDialogController: no FjordUIDialog to show the " + trigger + " dialog");
            return false;
        }

        IsFjordDialogOpen = true;
        FjordUIDialog.Instance.ShowFjordDialog(dialogIndex, trigger, character, layout);
        return true;
    }
}
