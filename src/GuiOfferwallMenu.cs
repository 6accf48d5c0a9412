/*
 * Shows the offerwall offers as a scroll list that loads in pages. OnEnable copies the offer list,
 * clears old rows and builds the first page. Reaching the bottom of the scrollbar appends the next
 * page through ShowMore and Refresh. `index` marks the next offer to show. A one-second lock after
 * each refresh stops a single scroll gesture from loading several pages.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class GuiOfferwallMenu : MonoBehaviour {

	#region Settings
	private const int MinVisibleItems = 5;
	private const int LoadMoreItems = 5;
	#endregion

	#region Inspector-Variables
	[SerializeField]
	GameObject offerListContent;
	[SerializeField]
	GameObject offerListItem;

	[SerializeField]
	Scrollbar scrollbar;
	#endregion // Inspector-Variables

	#region Fields
	int index = 0;
	private bool hasMore = false;
	/// <summary>
	/// Raised by LoadMoreItems on each page; Refresh stops once the offer position passes it.
	/// </summary>
	private int maxVisibleItems = MinVisibleItems;

	bool scrollRefeshLock;
	List<AppOfTheDayData> offers;

	#endregion // Fields

	#region Methods
	public void ActionClose(){
		MainUIController.Instance.OpenScreen (GameScreen.Shop, null);
	}

	public void ActionSupport(){
		FyberController.Instance.StartSupport();
	}

	void OnEnable(){
		scrollbar.onValueChanged.AddListener (OnValueChanged);
		InitOfferwall();
		
		AnalyticsController.Instance.LogTimedEvent("StayOfferwallScreen");	
	}
	
	void OnDisable(){
		scrollbar.onValueChanged.RemoveListener (OnValueChanged);
		AnalyticsController.Instance.LogEndTimedEvent("StayOfferwallScreen");
	}
	
	void InitOfferwall ()
	{
		List<AppOfTheDayData> appOfTheDayList = FyberController.Instance.AllOffers;

		// With no offer data the current rows and state stay as they are.
		if (appOfTheDayList == null) return;
		
		// Works on a copy so changes to the source list cannot shift the paging.
		offers = appOfTheDayList.ToList();
		
		ClearOfferwall ();
		
		index = 0;
		// Moves the scrollbar back to the value 1 so a new list does not open already inside the
		// "load more" zone near 0.
		scrollbar.value = 1;
		maxVisibleItems = MinVisibleItems;
		Refresh();
	}
	
	void ClearOfferwall ()
	{
		foreach(Transform child in offerListContent.transform)
		{
			// Destroy takes effect at the end of the frame, so the old rows are still present
			// while the new ones are added.
			Destroy(child.gameObject);
		}
	}
	
	void CreateEntry(AppOfTheDayData appData)
	{
		if (appData == null){
			return;
		}

		GameObject offerItemObject = Instantiate(offerListItem, Vector3.zero, gameObject.transform.rotation) as GameObject;
		
		offerItemObject.transform.SetParent (offerListContent.transform);
		offerItemObject.transform.localScale = Vector3.one;
		GuiOfferwallItem offerwallItem = offerItemObject.GetComponent<GuiOfferwallItem>();
		offerwallItem.InitOffer(appData);
	}

	void ShowMore(){
		maxVisibleItems += LoadMoreItems;
		Refresh();
	}

	void Refresh(){
		scrollRefeshLock = true;
		StopCoroutine(UnlockScrollRefesh());


		// Appends from `index`; with 12 offers and maxVisibleItems 5, the first call creates
		// offers 0 through 5, then breaks with index 6.
		for (int i = index; i < offers.Count; i++) {
			AppOfTheDayData appData = offers[i];

			CreateEntry(appData);
			index ++;
			if(i >= maxVisibleItems){
				break;
			}
		}

		// Checks whether unshown offers remain for the next scroll-triggered page.
		if(offers.Count > index){
			hasMore = true;
		}

		StartCoroutine(UnlockScrollRefesh());
	}

	IEnumerator UnlockScrollRefesh(){
		yield return new WaitForSeconds(1f);
		scrollRefeshLock = false;
	}

	private void OnValueChanged (float scrollValue)
	{
		if (scrollRefeshLock){
			return;
		}
		// Loads the next page once the scrollbar is within 0.05 of 0, the end opposite where a new
		// list starts.
		if (scrollValue <= 0.05f && hasMore) {
			scrollRefeshLock = true;
			ShowMore();
		}
	}

	#endregion // Methods
}
