/*
 * Shows one chest offer in the shop and buys it. InitChestOffer must be called first. It stores
 * the offer that ActionBuy and ActionShowDetail later read, and sets the name, price label, lock,
 * chest halves, badge, currency icon and tint from it. Buying checks and debits gold or rubies
 * directly. It then opens the forge video mini game for ad chests, or the chest result screen for
 * the others. Video-ad offers go to the billing controller instead.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia.Inapp_Billing;

public class GuiChestOffer : MonoBehaviour
{
	[SerializeField]
	private Button ButtonBuy;

	[SerializeField]
	private Text OfferName;

	[SerializeField]
	private Text TextPrice;

	[SerializeField]
	private Image ImageCurrency;

	[SerializeField]
	private Image ImageChestLock;
	
	[SerializeField]
	private Image[] ImagesChest;

	[SerializeField]
	private Sprite SpriteRubies;

	[SerializeField]
	private Sprite SpriteGold;

	[SerializeField]
	private Sprite VideoAdSprite;

	[SerializeField]
	private Sprite spriteGoldChestLock;

	[SerializeField]
	private Sprite spriteXpChestLock;

	[SerializeField]
	private Sprite spritePowerUpChestLock;

	[SerializeField]
	private Image chestTopImage;

	[SerializeField]
	private Image chestBottomImage;

	[SerializeField]
	private Sprite chestTopNormalSprite;

	[SerializeField]
	private Sprite chestTopBrokenSprite;

	[SerializeField]
	private Sprite chestBottomNormalSprite;

	[SerializeField]
	private Sprite chestBottomBrokenSprite;

	[SerializeField]
	private GameObject presentBadgeObject;

	private ChestOffer chestOffer;
	private bool isDalyRubyVideoChest;

	public void ActionBuy()
	{
		// If the balance check fails, nothing is debited and no screen opens; currency types other
		// than the three listed also do nothing.
		bool hasEnoughCurrency = false;
		switch (this.chestOffer.CurrencyType)
		{
			case RewardType.Gold:
				hasEnoughCurrency = Player.Instance.CurrentNation.HasEnoughGold(this.chestOffer.Price);
				if (hasEnoughCurrency)
				{
					Player.Instance.CurrentNation.RemoveGold(this.chestOffer.Price);

					// After payment, ChestAd chests open ForgeVideoMiniGame with GameScreen.Shop
					// passed as parameter3 instead of showing the result screen.
					if (this.chestOffer.ChestType == ChestType.ChestAd)
					{
						MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, parameter3: GameScreen.Shop);
					}
					else
					{
						UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChestResult, this.chestOffer);
					}
				}
				break;
			case RewardType.Rubies:
				hasEnoughCurrency = Player.Instance.HasEnoughRubies(this.chestOffer.Price);
				if (hasEnoughCurrency)
				{
					Player.Instance.RemoveRubies(this.chestOffer.Price, SinkType.Chest);

					if (this.chestOffer.ChestType == ChestType.ChestAd)
					{
						MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, parameter3: GameScreen.Shop);
					}
					else
					{
						UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChestResult, this.chestOffer);
					}
				}
				break;
			case RewardType.VideoAd:
				// There is no price check on this path; the video-ad purchase is left entirely to
				// IABController.
				IABController.Instance.PurchaseWithVideoAd(IABController.VideoType.AdChest);
				break;
		}
	}

	public void ActionShowDetail()
	{
		UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ChestPreview, this.chestOffer);
	}

	public void InitChestOffer(ChestOffer offer)
	{
		this.chestOffer = offer;
		this.OfferName.text = I2.Loc.ScriptLocalization.Get(this.chestOffer.ProductID);
		if (this.chestOffer.ChestType == ChestType.ChestVideo)
		{
			this.TextPrice.text = I2.Loc.ScriptLocalization.Get("Chest.AdReward");
		}
		else
		{
			// Format "D" prints the integer without separators; for example, a Price of 1500 shows
			// "1500".
			this.TextPrice.text = this.chestOffer.Price.ToString("D");
		}

		// Resets to the normal look first because the same component can be re-initialised with
		// another offer. Only ChestAd then swaps in the broken halves, and only
		// ChestDailyRubyVideo and ChestVideo turn the badge on.
		this.chestTopImage.sprite = this.chestTopNormalSprite;
		this.chestBottomImage.sprite = this.chestBottomNormalSprite;
		this.presentBadgeObject.SetActive(false);
		this.isDalyRubyVideoChest = false;

		// Any chest type not listed keeps the lock sprite left by the previous offer or the scene.
		switch (this.chestOffer.ChestType)
		{
			case ChestType.ChestGold:
				this.ImageChestLock.sprite = spriteGoldChestLock;
				break;

			case ChestType.ChestXp:
				this.ImageChestLock.sprite = spriteXpChestLock;
				break;

			case ChestType.ChestPowerUp:
				this.ImageChestLock.sprite = spritePowerUpChestLock;
				break;

			case ChestType.ChestAd:
				this.chestTopImage.sprite = this.chestTopBrokenSprite;
				this.chestBottomImage.sprite = this.chestBottomBrokenSprite;
				this.ImageChestLock.sprite = spriteGoldChestLock;
				break;

			case ChestType.ChestDailyRubyVideo:
				this.isDalyRubyVideoChest = true;
				this.ImageChestLock.sprite = spriteGoldChestLock;
				this.presentBadgeObject.SetActive(true);
				break;

			case ChestType.ChestVideo:
				this.ImageChestLock.sprite = spriteGoldChestLock;
				this.presentBadgeObject.SetActive(true);
				break;
		}

		switch (offer.CurrencyType)
		{
			case RewardType.Gold:
				this.ImageCurrency.sprite = this.SpriteGold;
				break;

			case RewardType.Rubies:
				this.ImageCurrency.sprite = this.SpriteRubies;
				break;

			case RewardType.VideoAd:
				this.ImageCurrency.sprite = this.VideoAdSprite;
				break;
		}

		this.SetChestColor(this.chestOffer.ChestColor);
	}

	private void SetChestColor(Color color)
	{
		// Applies the same tint to every image in ImagesChest; an empty array changes nothing.
		foreach (Image image in this.ImagesChest)
		{
			image.color = color;
		}
	}
}
