/*
 * Keeps the logo and the waiting panel in one of two layouts: centred, or both shifted 150 units
 * to the right. The layout changes in response to five static events from the network, GUI,
 * leaderboard, game and main-screen controllers. Enabling always starts from the centred layout.
 * Only the room-connect and join-click handlers shift right, and only when the current screen is
 * not the lobby. The other handlers move just the logo back to the origin.
 */
using UnityEngine;

public class MoveLogoToRightSide : MonoBehaviour
{
    #region Variables
    [SerializeField] private RectTransform logoRectTransform;
    [SerializeField] private RectTransform waitingPanelRectTransform;
    #endregion

    #region OnEnable OnDisable
    void OnEnable()
    {
        NetworkController.OnPrepareToConnectToRoom += HandleOnPrepareToConnectToRoom;
        GUIController.OnGamePanelOpenClose += HandleOnGamePanelOpenClose;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;
        GuiMainscreen.OnJoinLobbyOrTrainingClick += HandleOnJoinLobbyOrTrainingClick;

        // The centred layout puts the logo at the origin and the waiting panel 190 units below it.
        logoRectTransform.localPosition = Vector3.zero;
        waitingPanelRectTransform.localPosition = new Vector3(0.0f, -190.0f, 0.0f);
    }

    void OnDisable()
    {
        // Static events hold a reference to each subscribed handler, so every subscription made in
        // OnEnable is removed here.
        NetworkController.OnPrepareToConnectToRoom -= HandleOnPrepareToConnectToRoom;
        GUIController.OnGamePanelOpenClose -= HandleOnGamePanelOpenClose;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
        GuiMainscreen.OnJoinLobbyOrTrainingClick -= HandleOnJoinLobbyOrTrainingClick;
    }
    #endregion

    #region Private
    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        // The winner is ignored; a finished round resets the logo the same way a game panel change
        // does.
        HandleOnGamePanelOpenClose(false);
    }

    private void HandleOnPrepareCancelGame()
    {
        logoRectTransform.localPosition = Vector3.zero;
    }

    private void HandleOnPrepareToConnectToRoom()
    {
        // In the lobby both elements stay centred. On any other screen both move to x 150, and the
        // panel keeps its -190 offset under the logo.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Lobby)
        {
            logoRectTransform.localPosition = Vector3.zero;
            waitingPanelRectTransform.localPosition = new Vector3(0.0f, -190.0f, 0.0f);
        }
        else
        {
            logoRectTransform.localPosition = new Vector3(150.0f, 0.0f, 0.0f);
            waitingPanelRectTransform.localPosition = new Vector3(150.0f, -190.0f, 0.0f);
        }
    }

    private void HandleOnGamePanelOpenClose(bool isAnyGamePanelOpen)
    {
        // The flag is ignored, and only the logo is reset, so a waiting panel shifted to x 150
        // stays there.
        logoRectTransform.localPosition = Vector3.zero;
    }
    private void HandleOnJoinLobbyOrTrainingClick(bool joinLobby)
    {
        // The flag is ignored; the layout depends only on the current screen.
        HandleOnPrepareToConnectToRoom();
    }
    #endregion
}
