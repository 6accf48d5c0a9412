/*
 * Mid-round leave dialog. Enabling it shows the current points against the points needed to win.
 * Continuing clears the canceled flag and restores match input; leaving cancels the game and logs
 * the mode that was left.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuiLeaveGame : MonoBehaviour 
{
    [SerializeField] private Text TextTitle;
    [SerializeField] private Text TextPoints;

    public void ActionContinueGame()
    {
        GameController.Instance.GameCanceled = false;
        InputController.Instance.IsInMatch = true;
        GUIController.Instance.ActionContinueGame();
    }

    public void ActionLeaveGame()
    {
        GameController.Instance.CancelGame(true);

        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Battle)
            AnalyticsController.Instance.LogEvent("CancelBattleAction");
        else
            AnalyticsController.Instance.LogEvent("CancelTrainingAction");
    }

    void OnEnable()
    {
        InitScreen();
    }

    void InitScreen()
    {
        // Example: 7 points of 10 needed gives "7/10", inserted at [value] in the localized
        // "Points" text.
        string pointsText = GameController.Instance.GamePoints + "/" + Balancing.Instance.PointsNeededToWinRound;
        TextPoints.text = ScriptLocalization.Get("Points").Replace("[value]", pointsText);
    }
}
