/*
 * Fills one offerwall row from offer data, loads its icon from a URL in the background, and on
 * selection opens the offer's link and logs the choice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GuiOfferwallItem : MonoBehaviour
{
	private string targetURL;

	#region Inspector-Variables
	[SerializeField]
	Text offerTitleText;
	[SerializeField]
	Text offerDescriptionText;
	[SerializeField]
	Text rewardText;

	[SerializeField]
	Image imageOfferIcon;
	#endregion // Inspector-Variables
	
	#region Methods
	
	public void InitOffer(AppOfTheDayData data){
		rewardText.text = data.RewardValue.ToString();
		offerDescriptionText.text = data.Description;
		offerTitleText.text = data.Title;
		// Stored because StartOfferAction may run much later, after the data object is gone.
		targetURL = data.URL;
		StartCoroutine(DownloadOfferIcon(data.IconURL));
	}
	
	public void StartOfferAction(){
		Application.OpenURL(targetURL);
		// The logged gold amount is read back from the row text, so it is exactly what the player
		// saw.
		AnalyticsController.Instance.LogEvent("OfferwallOfferSelected", "OfferTitle", offerTitleText.text, "Gold", rewardText.text);
	}
	
	#endregion // Methods

	IEnumerator DownloadOfferIcon(string url) {
		WWW www = new WWW (url);
		yield return www;
		
		// On a download error the icon keeps its prefab sprite.
		if( www.error != null ) {
			DebugController.Log("WWW Error: " + www.error);
			yield break;
		}
		
		// The sprite covers the whole downloaded texture with a centered pivot.
		imageOfferIcon.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
	}
}
