using DG.Tweening;
using JalraRia.LiveMission;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Announcer of the battle HUD: a live mission that starts is announced with its title, then the
/// mission's points fly from the announcement to the score pot. OnFlyingAnimationComplete is
/// raised when they arrive.
/// </summary>
public class GuiAnnouncer : MonoBehaviour
{
	public delegate void OnFlyingAnimationCompleteHandler();

	public static event OnFlyingAnimationCompleteHandler OnFlyingAnimationComplete;

	[SerializeField]
	private GameObject announcementPanel;

	[SerializeField]
	private Text announcementText;

	[SerializeField]
	private RectTransform flyingPoints;

	[SerializeField]
	private RectTransform flyingTarget;

	[SerializeField]
	private float announcementTime = 2f;

	[SerializeField]
	private float flyingTime = 1f;

	private void OnEnable()
	{
		LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
	}

	private void OnDisable()
	{
		LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
		CancelInvoke("StartFlyingAnimation");
	}

	private void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
	{
		announcementText.text = I2.Loc.ScriptLocalization.Get("LiveMission." + liveMissionData.LiveMissionType + ".Title");
		announcementPanel.SetActive(true);
		flyingPoints.gameObject.SetActive(false);
		// A mission that starts during an announcement starts it over.
		CancelInvoke("StartFlyingAnimation");
		Invoke("StartFlyingAnimation", announcementTime);
	}

	private void StartFlyingAnimation()
	{
		announcementPanel.SetActive(false);
		flyingPoints.position = announcementText.transform.position;
		flyingPoints.gameObject.SetActive(true);
		flyingPoints.DOMove(flyingTarget.position, flyingTime).SetEase(Ease.InSine).OnComplete(FinishFlyingAnimation);
	}

	private void FinishFlyingAnimation()
	{
		flyingPoints.gameObject.SetActive(false);
		if (OnFlyingAnimationComplete != null)
		{
			OnFlyingAnimationComplete();
		}
	}
}
