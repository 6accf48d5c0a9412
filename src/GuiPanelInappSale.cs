/*
 * Shows a timed sale offer for one in-app product and lets the player buy or dismiss it. Init
 * takes a sale product id and an end time. It looks up the sale item and the regular item whose id
 * is the sale id without ".sale", and fills the title, icon, new price and old price. Pack ids get
 * a text line naming a hero, other ids get a ruby count, and the content block matching the id is
 * filled from buffs in the purchase result. Update redraws the countdown every frame from endTime,
 * and in the editor OnEnable calls Init with debugSale so the panel can be previewed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JalraRia.Inapp_Billing;

public class GuiPanelInappSale : MonoBehaviour
{

	/// <summary>
	/// Product id used only by the editor-only preview in OnEnable.
	/// </summary>
	[SerializeField] private string debugSale = "tinyarmy.ruby.3000.sale";

	// UI Objects
	[SerializeField] private Text textPackageNameForground;
	[SerializeField] private Text textPackageNameBackground;
	[SerializeField] private Text textMainContentHeadlineSmall;
	[SerializeField] private Image imageMainContentHeadline;
	[SerializeField] private Text textMainContentFullLine;
	[SerializeField] private Image imagePackage;
	[SerializeField] private Text textCountdownForground;
	[SerializeField] private Text textCountdownBackground;
	[SerializeField] private Text textButtonNewPrice;
	[SerializeField] private Text textButtonOldPrice;

	// Content for Ruby Packs
	[SerializeField] private GameObject saleContentRubies480;
	[SerializeField] private Text[] saleContentRubies480Items;
	[SerializeField] private GameObject saleContentRubies1040;
	[SerializeField] private Text[] saleContentRubies1040Items;
	[SerializeField] private GameObject saleContentRubies3000;
	[SerializeField] private Text[] saleContentRubies3000Items;

	// Content for special Packs
	[SerializeField] private GameObject saleContentBjornPack;
	[SerializeField] private Text[] saleContentBjornPackItems;

	// Internal Stuff
	private string productId;
	/// <summary>
	/// Countdown state is rebuilt every frame in Update; only endTime feeds it.
	/// </summary>
	private string countdown;
	private DateTime startTime;
	private DateTime endTime;
	private TimeSpan timeLeft;
	private Audio audioSystem;


	/******************************************************
	 * DEBUG
	 */
	private void OnEnable()
	{
		if (Application.isEditor)
		{
			// The TimeSpan arguments are days, hours, minutes and seconds, so a duration of 24
			// gives a sale ending one day after the current server or local UTC time.
			DateTime end = TimeController.GetServerOrLocalUtcTime() + new TimeSpan(0, Balancing.Instance.InappSaleDurationInHours, 0, 0);
			Init(debugSale, end);
		}
	}


	/******************************************************
	 * UNITY FUNCTIONS
	 */
	void Awake()
	{
		// Cached once; ActionClose checks it for null before playing the button sound.
		audioSystem = AudioLocator.GetAudio();
	}



	/******************************************************
	 * USER ACTIONS
	 */
	public void ActionClose()
	{
		// Closes through the feedback screen system when it exists, otherwise just deactivates the
		// panel.
		if (UIFeedbackController.Instance != null)
		{
			UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}

		if (audioSystem != null)
		{
			audioSystem.PlaySound(SoundId.Button);
		}
	}

	public void ActionPurchase()
	{
		// The purchase is requested before closing; without a billing controller the panel only
		// closes.
		if (IABController.Instance != null)
		{
			IABController.Instance.Purchase(productId);
		}

		ActionClose();
	}


	/******************************************************
	 * PUBLIC FUNCTIONS
	 */
	public void Init(string saleProductId, DateTime saleEnd)
	{
		// productId is stored before the lookup, so it is set even when the lookup below fails and
		// the panel closes.
		productId = saleProductId;
		startTime = TimeController.GetServerOrLocalUtcTime();
		endTime = saleEnd;

		// Get content for this sale pack
		IABItem saleContent = IABController.Instance.GetItemInfo(saleProductId);
		if (saleContent == null)
		{
			// An unknown id logs a warning, closes the panel and skips all UI filling.
			DebugController.LogWarning("Unable to create Sale-Panel for Inapp-Purchase '" + saleProductId + "', no such Product found!");
			ActionClose();
			return; // sanity check
		}

		// Get informations for origin price
		IABItem originalProduct = IABController.Instance.GetItemInfo(saleContent.ProductID.Replace(".sale", string.Empty));
		// The purchase contents (rubies, gold, heroes, potions, legions) come from the sale id,
		// not the regular one.
		IabResult iabInfo = IABController.Instance.GetIabResultFromProductId(productId);

		// Fill texts
		string localizedProductTitle = Helpers.GetLocalizedString(originalProduct.ProductID + ".Title");
		if (textPackageNameForground != null) textPackageNameForground.text = localizedProductTitle;
		if (textPackageNameBackground != null) textPackageNameBackground.text = localizedProductTitle;

		// Images
		if (imagePackage != null) imagePackage.sprite = saleContent.ShopIcon;

		// Button Configuration
		if (textButtonNewPrice != null) textButtonNewPrice.text = saleContent.LocalizedPriceString;
		if (textButtonOldPrice != null)
		{
			// The old price is shown only when the two localized price strings differ; equal
			// strings hide it.
			textButtonOldPrice.gameObject.SetActive(!saleContent.LocalizedPriceString.Equals(originalProduct.LocalizedPriceString));
			textButtonOldPrice.text = originalProduct.LocalizedPriceString;
		}

		// Content-Types
		if (productId.StartsWith("tinyarmy.pack.")) // Special offer like Bjoern
		{
			// Text Only Configuration
			if (textMainContentHeadlineSmall != null) textMainContentHeadlineSmall.gameObject.SetActive(false);
			if (imageMainContentHeadline != null) imageMainContentHeadline.gameObject.SetActive(false);
			if (textMainContentFullLine != null)
			{
				string nameOfSpecialOffer = string.Empty;
				// Only the first hero id is used; the name stays empty when there are no hero ids
				// or the current nation has no hero with that id.
				if (iabInfo.HeroIds.Count > 0) // hero/troop sales
				{
					int heroId = iabInfo.HeroIds[0];
					Hero hero = Player.Instance.CurrentNation.GetHeroByID(heroId);
					if (hero != null) nameOfSpecialOffer = Helpers.GetLocalizedString(hero.NameKey);
				}

				textMainContentFullLine.gameObject.SetActive(true);
				textMainContentFullLine.text = nameOfSpecialOffer;
			}
		}
		else // Rubies + Special content
		{
			// Content Configuration
			if (textMainContentHeadlineSmall != null)
			{
				textMainContentHeadlineSmall.gameObject.SetActive(true);
				// Other sales show their ruby amount as the headline number.
				textMainContentHeadlineSmall.text = iabInfo.Rubies.ToString();
			}

			if (imageMainContentHeadline != null) imageMainContentHeadline.gameObject.SetActive(true);
			if (textMainContentFullLine != null) textMainContentFullLine.gameObject.SetActive(false);
		}

		// Activate needed gameobjects
		if (saleContentRubies480 != null) saleContentRubies480.SetActive(saleContent.ProductID.Equals("tinyarmy.ruby.480.sale"));
		if (saleContentRubies1040 != null) saleContentRubies1040.SetActive(saleContent.ProductID.Equals("tinyarmy.ruby.1040.sale"));
		if (saleContentRubies3000 != null) saleContentRubies3000.SetActive(saleContent.ProductID.Equals("tinyarmy.ruby.3000.sale"));
		if (saleContentBjornPack != null) saleContentBjornPack.SetActive(saleContent.ProductID.Equals("tinyarmy.pack.bjoern"));

		// Each case checks the array length before writing, so a shorter array leaves those texts
		// unchanged.
		switch (saleContent.ProductID)
		{
		case "tinyarmy.ruby.480.sale":
			if (saleContentRubies480Items.Length >= 1)
			{
				// When no potion of the wanted effect type is found, the fallback BuffInfo has
				// zero usages, so the text ends in "0x".
				BuffInfo powerup = GetBuffInfoFromIabResult(iabInfo, BuffEffect.BuffEffectType.PowerUpScan);
				saleContentRubies480Items[0].text = GetLocalizedBuffInfo(powerup);
			}
			break;
		case "tinyarmy.ruby.1040.sale":
			if (saleContentRubies1040Items.Length >= 2)
			{
				BuffInfo potion = GetBuffInfoFromIabResult(iabInfo, BuffEffect.BuffEffectType.CoolDown);
				saleContentRubies1040Items[0].text = GetLocalizedBuffInfo(potion);
				saleContentRubies1040Items[1].text = iabInfo.Gold + "x";
			}
			break;
		case "tinyarmy.ruby.3000.sale":
			if (saleContentRubies3000Items.Length >= 3)
			{
				BuffInfo potionDmg = GetBuffInfoFromIabResult(iabInfo, BuffEffect.BuffEffectType.PowerUpAllUpgrades);
				saleContentRubies3000Items[0].text = GetLocalizedBuffInfo(potionDmg);

				BuffInfo potionPowerStar = GetBuffInfoFromIabResult(iabInfo, BuffEffect.BuffEffectType.PowerUpPowerStar);
				saleContentRubies3000Items[1].text = GetLocalizedBuffInfo(potionPowerStar);

				saleContentRubies3000Items[2].text = iabInfo.Gold + "x";
			}
			break;
		case "tinyarmy.pack.bjoern":
			if (saleContentBjornPackItems.Length >= 2)
			{
				// Bjorn
				saleContentBjornPackItems[0].transform.parent.gameObject.SetActive(iabInfo.Legions > 0);
				saleContentBjornPackItems[0].text = iabInfo.Legions + "x";

				// Rubies
				saleContentBjornPackItems[1].transform.parent.gameObject.SetActive(iabInfo.Rubies > 0);
				saleContentBjornPackItems[1].text = iabInfo.Rubies + "x";
			}
			break;
		}
	}

	private string GetLocalizedBuffInfo(BuffInfo buffInfo)
	{
		// Builds the label as the localized title, a space, then the usage count; a title "Scan"
		// with 3 usages gives "Scan 3x".
		return Helpers.GetLocalizedString(buffInfo.TitleLocaKey) + " " + buffInfo.Usages + "x";
	}

	/// <summary>
	/// Walks the result's potion ids in order and returns the first whose buff has the requested
	/// effect type. Ids with no buff are skipped, and a null result or no match returns a BuffInfo
	/// with id 0.
	/// </summary>
	private BuffInfo GetBuffInfoFromIabResult(IabResult iabResult, BuffEffect.BuffEffectType type)
	{
		if (iabResult == null)
		{
			return new BuffInfo() { BuffId = 0 };
		}

		foreach (int buffId in iabResult.Potions)
		{
			Buff buff = BuffController.Instance.GetBuffByID(buffId);
			if (buff == null)
			{
				continue;
			}

			if (buff.Effect.EffectType == type)
			{
				return new BuffInfo()
				{
					BuffId = buffId,
					EffectType = buff.Effect.EffectType,
					Usages = buff.Usages,
					TitleLocaKey = buff.Title
				};
			}
		}

		return new BuffInfo() { BuffId = 0 };
	}

	/// <summary>
	/// Small carrier for the buff data that the panel texts need.
	/// </summary>
	private class BuffInfo
	{
		public int BuffId = 0;
		public BuffEffect.BuffEffectType EffectType;
		public int Usages = 0;
		public string TitleLocaKey = string.Empty;
	}


	/******************************************************
	 * UPDATE FUNCTIONS
	 */
	void Update()
	{
		// Recomputed every frame against the server or local clock; after endTime the span becomes
		// negative.
		timeLeft = endTime - TimeController.GetServerOrLocalUtcTime();
		countdown = Helpers.GetTimerFromTimeSpawn(timeLeft);

		if (textCountdownForground != null) textCountdownForground.text = countdown;
		if (textCountdownBackground != null) textCountdownBackground.text = countdown;
	}
}
