/*
 * Moves a player dot along a horizontal track to show progress toward a tutorial mission target.
 * Each update tweens the first dot to an x between minBoundX and maxBoundX based on the progress
 * ratio. Mission creation or completion tweens every dot back to minBoundX.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// UI component of Tutorial mission score race.
    /// </summary>
    public class UITutorialMissionScoreRace : MonoBehaviour
    {
        [SerializeField] private List<Image> playerDots = new List<Image>(8);

        /// <summary>
        /// Local x range of the track: minBoundX is the position for zero progress and maxBoundX
        /// the position for a full target.
        /// </summary>
        [SerializeField] private int minBoundX = -75;
        [SerializeField] private int maxBoundX = 65;

        private Tweener playerDotMoveTweener;

        private void OnEnable()
        {
            MissionController.OnMissionCreated += HandleOnMissionCreated;
            MissionController.OnMissionUpdate += HandleOnMissionUpdate;
            MissionController.OnMissionComplete += HandleOnMissionComplete;
        }

        private void OnDisable()
        {
            MissionController.OnMissionCreated -= HandleOnMissionCreated;
            MissionController.OnMissionUpdate -= HandleOnMissionUpdate;
            MissionController.OnMissionComplete -= HandleOnMissionComplete;
        }

        private void HandleOnMissionCreated(Mission mission)
        {
            ResetDots();
        }

        private void HandleOnMissionUpdate(Mission mission)
        {
            KillPlayerDotTween();

            // calculating x-position of gap
            float currentValue = Mathf.Clamp((float)mission.CurrentValue / (float)mission.TargetValue, 0f, 1f);
            // The ratio is clamped to 0..1, so passing the target keeps the dot at the end. For
            // example, 5 of 10 gives 0.5, which is mapped from the 0..1 range onto -75..65 with
            // the default bounds; each call starts a new 0.5 s move.
            playerDots[0].transform.DOLocalMoveX(Helpers.FXLinear(currentValue, 0f, 1f, minBoundX, maxBoundX, true), 0.5f);
        }

        private void HandleOnMissionComplete(Mission mission)
        {
            ResetDots();
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        ///  PRIVATE METHODS
        /////////////////////////////////////////////////////////////////////////////////////////

        private void ResetDots()
        {
            KillPlayerDotTween();

            for(int i = 0; i < playerDots.Count; i++)
            {
                Image playerDot = playerDots[i];
                playerDot.rectTransform.DOLocalMoveX(minBoundX, 0.5f);

                // Only dots after the first fade back to white; the first dot keeps its color.
                if(i > 0)
                    playerDots[i].DOColor(Color.white, 0.5f);
            }
        }

        private void KillPlayerDotTween()
        {
            if(playerDotMoveTweener != null)
                playerDotMoveTweener.Kill();
        }
    }
}
