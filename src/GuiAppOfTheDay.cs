/*
 * Fills an app-of-the-day panel each time it is enabled, from the data object held by
 * FyberController. With no data it hides ButtonInOut and leaves the texts as they were.
 * ActionGetApp passes the same cached data to AppOfTheDayController, so it relies on OnEnable
 * having run first. The icon arrives later through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiAppOfTheDay : MonoBehaviour
{
	[SerializeField]
	private GameObject ButtonInOut;

	[SerializeField]
	private Text TextAppTitle;

	[SerializeField]
	private Text TextAppDescription;

	[SerializeField]
	private Text TextAppReward;

	[SerializeField]
	private Image ImageApp;

	private AppOfTheDayData appData;

	public void ActionGetApp()
	{
		AppOfTheDayController.Instance.OpenAppOfTheDay(this.appData);
	}

	public void OnEnable()
	{
		this.appData = FyberController.Instance.Data;
		if (this.appData == null)
		{
			this.ButtonInOut.SetActive(false);
			return;
		}

		this.TextAppTitle.text = this.appData.Title;
		this.TextAppDescription.text = this.appData.Description;
		string reward = I2.Loc.ScriptLocalization.Get("AppOfTheDay.Reward");
		// The localized template's "[value]" placeholder is swapped for the reward number; for
		// example, a RewardValue of 50 yields "50" in its place.
		this.TextAppReward.text = reward.Replace("[value]", this.appData.RewardValue.ToString());
		if (!string.IsNullOrEmpty(this.appData.IconURL))
		{
			base.StartCoroutine(this.LoadIcon(this.appData.IconURL));
		}

		if (MainUIController.Instance.CurrentGameScreen == GameScreen.Offerwall)
		{
			// SendMessage with default options logs an error if no component on this GameObject
			// has a MoveVisible method.
			this.gameObject.SendMessage("MoveVisible");
		}
	}

	private IEnumerator LoadIcon(string iconUrl)
	{
		WWW wwwRequest = new WWW(iconUrl);
		// Polls once per frame end until the download finishes; on an error the existing sprite
		// stays.
		while (!wwwRequest.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		if (string.IsNullOrEmpty(wwwRequest.error))
		{
			this.ImageApp.sprite = Sprite.Create(wwwRequest.texture, new Rect(0, 0, wwwRequest.texture.width, wwwRequest.texture.height), new Vector2(0.5f, 0.5f));
		}
	}
}
