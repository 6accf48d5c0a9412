using DG.Tweening;
using UnityEngine;

/// <summary>
/// An effect that flies from a conquered hex tile to the UI: to the ruby counter for a tile's
/// ruby reward, or to the own player's name and on along the progression bar for conquered
/// energy. It goes back to its pool when it arrives.
/// </summary>
public class HexMapToUiConquerFx : MonoBehaviour
{
	public enum PathTargetType
	{
		OwnPlayer,
		Ruby
	}

	private Tween currentTween;

	/// <summary>
	/// One flight from start to end in duration seconds.
	/// </summary>
	public void Init(Vector3 startPosition, Vector3 endPosition, float duration, PathTargetType targetType)
	{
		StartFlight(startPosition);
		currentTween = transform.DOMove(endPosition, duration).SetEase(Ease.InOutSine).OnComplete(FinishFlight);
	}

	/// <summary>
	/// Flies to the own player (end), waits delay seconds there, then goes on from secondStart to
	/// secondEnd: duration for the first leg, secondDuration for the second.
	/// </summary>
	public void Init(Vector3 startPosition, Vector3 endPosition, Vector3 secondStartPosition, Vector3 secondEndPosition,
		float duration, float delay, float secondDuration)
	{
		StartFlight(startPosition);
		currentTween = transform.DOMove(endPosition, duration).SetEase(Ease.InOutSine).OnComplete(() =>
		{
			// Holding the end position for the pause.
			currentTween = transform.DOMove(endPosition, delay).OnComplete(() =>
			{
				transform.position = secondStartPosition;
				currentTween = transform.DOMove(secondEndPosition, secondDuration).SetEase(Ease.InOutSine).OnComplete(FinishFlight);
			});
		});
	}

	private void StartFlight(Vector3 startPosition)
	{
		if (currentTween != null)
		{
			currentTween.Kill(false);
		}
		transform.position = startPosition;
	}

	private void FinishFlight()
	{
		currentTween = null;
		if (FXPool.Instance != null)
		{
			FXPool.Instance.FreePooledObject(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
