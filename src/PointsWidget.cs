/*
 * Shows the local player's round points out of the points needed to win, along with their rank and
 * swarm colour. Point changes tween the displayed number from the last shown value to the new one.
 * A "+n" badge is played through the animator, which is switched off again 2 seconds after its
 * trigger. Leaderboard changes refresh the rank, and they rescan the swarm groups for the player's
 * colour only when the user id differs from the one last handled.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class PointsWidget : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Text currentRang;
    [SerializeField]
    private Text TextPoints;
    [SerializeField]
    private Text TextPointsMax;
    [SerializeField]
    private Text TextPointsAdd;

    [SerializeField]
    private Image playerColorImage;

    [SerializeField]
    private float delay = 0.25f;
    [SerializeField]
    private float duration = 0.25f;
    #endregion

    #region Private Variables
    private int oldLeaderId;
    /// <summary>
    /// Starts null, so the first leaderboard event always sets the colour.
    /// </summary>
    private string oldOwnId;
    /// <summary>
    /// Updated by AnimateText on each tween step, so an interrupted tween leaves this at the last
    /// displayed value.
    /// </summary>
    private int lastPoints;
    #endregion

    #region OnEnable OnDisale
    void OnEnable()
    {
        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
        GameController.OnGamePointsChanged += HandlerOnGamePointsChanged;

        int points = (int)GameController.Instance.GamePoints;

        // Only a zero score resets the counter and hides the badge; otherwise earlier state is
        // kept.
        if(points == 0)
        {
            lastPoints = 0;

            if (animator != null)
            {
                animator.enabled = false;
            }
            TextPointsAdd.transform.parent.gameObject.SetActive(false);
        }

        TextPoints.text = points.ToString("D");
        TextPointsMax.text = "/ " + Balancing.Instance.PointsNeededToWinRound.ToString("D");
    }

    void OnDisable()
    {
        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
        GameController.OnGamePointsChanged -= HandlerOnGamePointsChanged;
        TextPointsAdd.transform.parent.gameObject.SetActive(false);
    }
    #endregion

    #region Private
    private void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {     
        currentRang.text = LeaderboardController.Instance.CalcCurrentPlayerRank(PhotonNetwork.player.userId).ToString();

        if (oldOwnId != PhotonNetwork.player.userId)
        {
            Color swarmColor = Color.white;
            // If several groups match, the last one wins; with no match the colour stays white.
            foreach (SwarmGroupController sgc in SwarmsController.Instance.GetAllSwarmGroups())
            {
                PhotonPlayer sgcPlayer = sgc.photonView.owner;
                if (sgcPlayer != null)
                {
                    if (sgcPlayer.userId == PhotonNetwork.player.userId)
                    {
                        swarmColor = sgc.GroupColor;
                    }
                }
            }
            Color32 swarmColorHEX = swarmColor;
            playerColorImage.color = swarmColorHEX;

            oldOwnId = PhotonNetwork.player.userId;
        }
    }


    private void HandlerOnGamePointsChanged(int points)
    {
        // The difference is taken from the displayed value. Example: shown 40 mid-tween, new 55
        // gives "+15" and a tween from 40 to 55.
        int addPoints = points - lastPoints;
        // Killing by id keeps two tweens from writing the text at once.
        DOTween.Kill("AnimatePoints");
        DOTween.To(AnimateText, lastPoints, points, duration).SetId("AnimatePoints").SetEase(Ease.InOutSine).SetDelay(delay);

        if (animator == null || TextPointsAdd == null)
        {
            return;
        }

        TextPointsAdd.text = "+" + addPoints.ToString("D");

        if (animator.enabled == false)
        {
            animator.enabled = true;
        }
        // Cancels both pending DoStartCollect and DisableAnimator. Rapid changes therefore restart
        // the 0.1 s wait, and the animator is not switched off during a newer collect animation.
        CancelInvoke();
        Invoke("DoStartCollect", 0.1f);
    }

    private void DisableAnimator()
    {
        animator.enabled = false;
    }

    private void DoStartCollect()
    {
        animator.SetTrigger("StartCollect");
        Invoke("DisableAnimator", 2.0f);
    }

    private void AnimateText(float points)
    {
        // The int cast truncates each tween step, for example 41.7 is shown as 41.
        TextPoints.text = ((int)points).ToString("D");
        lastPoints = (int)points;
    }
    #endregion
}
