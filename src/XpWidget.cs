/*
 * Listens for leaderboard point changes while enabled and holds a coroutine that shows a "+N"
 * label and plays a source-specific animator trigger. The coroutine waits for the animator to
 * initialize, returns it to the idle state if needed, fires the trigger, then disables the
 * animator after five seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class XpWidget : MonoBehaviour
{
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Text PointsText;

	private void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable keeps the static event from calling a
		// disabled widget.
		LeaderboardController.OnPlayerPointsChanged += HandleOnPlayerPointsChanged;
		animator.enabled = false;
	}

	private void OnDisable()
	{
		LeaderboardController.OnPlayerPointsChanged -= HandleOnPlayerPointsChanged;
	}

	private void HandleOnPlayerPointsChanged(LeaderboardController.PointIncreaseSource source, int points)
	{
		// Passes only for positive points that are either 40 or more or from a non-zero source, so
		// 30 points from the zero-valued source is ignored.
		if (!(animator == null) && !(PointsText == null) && points >= 1 && (points >= 40 || source != 0))
		{
		}
	}

	private IEnumerator DoCollectAnimation(LeaderboardController.PointIncreaseSource source, int points)
	{
		while (!animator.isInitialized)
		{
			yield return new WaitForFixedUpdate();
		}
		// "D" formats 25 as "+25".
		PointsText.text = "+" + points.ToString("D");
		// When not idle, it triggers idle and waits two seconds before the source trigger.
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.Points_Panel_Idle_Anim"))
		{
			animator.SetTrigger("StartIdle");
			yield return new WaitForSeconds(2f);
		}
		switch (source)
		{
		case LeaderboardController.PointIncreaseSource.EnemyKilled:
			// Enemy kills show the balancing value per kill instead of the passed points.
			PointsText.text = "+" + Balancing.Instance.PointsPerKill.ToString("D");
			animator.SetTrigger("StartEnemyKilled");
			break;
		case LeaderboardController.PointIncreaseSource.MeleeAttack:
			animator.SetTrigger("StartMeleeAttack");
			break;
		case LeaderboardController.PointIncreaseSource.Mercenary:
			if (points >= 40)
			{
				animator.SetTrigger("StartMercenary");
			}
			break;
		case LeaderboardController.PointIncreaseSource.RangeAttack:
			animator.SetTrigger("StartRangeAttack");
			break;
		}
		// The animator stays off until something enables it again.
		yield return new WaitForSeconds(5f);
		animator.enabled = false;
	}
}
