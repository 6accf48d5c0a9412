/*
 * Drives the chest popup in two modes, chosen by InitChest's preview flag. In preview mode it
 * shows the price, enables the buy button, lists the possible contents one by one and plays the
 * preview animation. Buying re-runs InitChest without preview: it rolls one random content, grants
 * it to the player, and plays the open animation and sound. Animation and audio start through
 * name-based Invoke calls half a second after InitChest, and a coroutine builds the preview items.
 * Disabling returns the animator to idle and the music to the shop track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using JalraRia;
using JalraRia.Inapp_Billing;

public class GuiChestPreview : MonoBehaviour
{
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private GameObject PreviewContent;

	[SerializeField]
	private GameObject PreviewItem;

	[SerializeField]
	private GameObject Preview;

	[SerializeField]
	private GameObject Price;

	[SerializeField]
	private Image imageResult;

	[SerializeField]
	private Image[] imagesChest;

	[SerializeField]
	private Image imageChestLock;

	[SerializeField]
	private Image imageCurrency;

	[SerializeField]
	private Button buttonChest;

	[SerializeField]
	private Text textPrice;

	[SerializeField]
	private Text textResult;


	[SerializeField]
	private Sprite spriteGoldChestLock;

	[SerializeField]
	private Sprite spriteXpChestLock;

	[SerializeField]
	private Sprite spritePowerUpChestLock;

	[SerializeField]
	private Sprite spriteGoldReward;

	[SerializeField]
	private Sprite spriteRubiesReward;

	[SerializeField]
	private Sprite spriteGold;

	[SerializeField]
	private Sprite spriteRubies;

	[SerializeField]
	private Sprite spriteAd;

	[SerializeField]
	private Image chestTopImage;

	[SerializeField]
	private Image chestBottomImage;

	[SerializeField]
	private Image chestOpenImage;

	[SerializeField]
	private Sprite chestTopNormalSprite;

	[SerializeField]
	private Sprite chestTopBrokenSprite;

	[SerializeField]
	private Sprite chestBottomNormalSprite;

	[SerializeField]
	private Sprite chestBottomBrokenSprite;

	[SerializeField]
	private Sprite chestOpenNormalSprite;

	[SerializeField]
	private Sprite chestOpenBrokenSprite;

	[SerializeField]
	private float audioDelayChestBought;

	[SerializeField]
	private float audioDelayChestPreview;

	private ChestOffer chest;

	public void ActionClose()
	{
		// Stops CreatePreviewItems so no more preview items are spawned after the screen closes.
		StopAllCoroutines();
		UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
	}

	public void ActionPurchaseChest()
	{
		// Cancels a still-running CreatePreviewItems before InitChest starts a new one, so two
		// batches of items are not added to PreviewContent.
		StopAllCoroutines();

		switch(this.chest.CurrencyType)
		{
			case RewardType.Gold:
				if (Player.Instance.CurrentNation.HasEnoughGold(this.chest.Price))
				{
					if (this.chest.ChestType == ChestType.ChestAd)
					{
						MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, parameter3: GameScreen.Shop);
					}
					else
					{
						InitChest(this.chest, false);
					}

					Player.Instance.CurrentNation.RemoveGold(this.chest.Price);
				}
				else
				{
					// The not-enough screen receives the full chest price in the chest's currency,
					// not the missing amount; for example, a 40-ruby chest passes Reward(Rubies,
					// 40).
					UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
					UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(this.chest.CurrencyType, this.chest.Price));
				}
				break;
			case RewardType.Rubies:
				if (Player.Instance.HasEnoughRubies(this.chest.Price))
				{
					if (this.chest.ChestType == ChestType.ChestAd)
					{
						MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, parameter3: GameScreen.Shop);
					}
					else
					{
						InitChest(this.chest, false);
					}

					Player.Instance.RemoveRubies(this.chest.Price, SinkType.Chest);
				}
				else
				{
					UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
					UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(this.chest.CurrencyType, this.chest.Price));
				}
				break;
			case RewardType.VideoAd:
				IABController.Instance.PurchaseWithVideoAd(IABController.VideoType.AdChest);
				break;
			// Any other currency type only logs a warning, and nothing is bought.
			default:
				Debug.LogWarning("Currency " + this.chest.CurrencyType + "not integrated!");
				break;
		}
	}

	public void InitChest(ChestOffer chestOffer, bool preview)
	{
		this.chest = chestOffer;

		// Sprites are reset to the normal set on every call because the popup is reused; ChestAd
		// then switches all three chest sprites to the broken set. A chest type with no case, such
		// as ChestDailyRubyVideo, keeps the previous lock sprite.
		this.chestTopImage.sprite = this.chestTopNormalSprite;
		this.chestBottomImage.sprite = this.chestBottomNormalSprite;
		this.chestOpenImage.sprite = this.chestOpenNormalSprite;

		SetChestColor(this.chest.ChestColor);

		switch (this.chest.ChestType)
		{
			case ChestType.ChestGold:
				this.imageChestLock.sprite = this.spriteGoldChestLock;
				break;
			case ChestType.ChestXp:
				this.imageChestLock.sprite = this.spriteXpChestLock;
				break;
			case ChestType.ChestPowerUp:
				this.imageChestLock.sprite = this.spritePowerUpChestLock;
				break;
			case ChestType.ChestAd:
				this.chestTopImage.sprite = this.chestTopBrokenSprite;
				this.chestBottomImage.sprite = this.chestBottomBrokenSprite;
				this.chestOpenImage.sprite = this.chestOpenBrokenSprite;
				this.imageChestLock.sprite = this.spriteGoldChestLock;
				break;
			case ChestType.ChestVideo:
				this.imageChestLock.sprite = this.spriteGoldChestLock;
				break;
		}

		switch (this.chest.CurrencyType)
		{
			case RewardType.Gold:
				this.imageCurrency.sprite = this.spriteGold;
				break;
			case RewardType.Rubies:
				this.imageCurrency.sprite = this.spriteRubies;
				break;
			case RewardType.VideoAd:
				this.imageCurrency.sprite = this.spriteAd;
				break;
			default:
				Debug.LogWarning("Currency " + this.chest.CurrencyType + "not integrated!");
				break;
		}

		// A Price of 0 shows the localized ad-reward label instead of "0", whatever the currency.
		if (this.chest.Price == 0)
		{
			this.textPrice.text = I2.Loc.ScriptLocalization.Get("Chest.AdReward");
		}
		else
		{
			this.textPrice.text = this.chest.Price.ToString();
		}

		// The buy button and price block are shown only in preview mode; in result mode the chest
		// has already been chosen for purchase.
		this.buttonChest.enabled = preview;
		this.Price.SetActive(preview);

		// Removes the old preview entries before the coroutine adds the new list.
		Helpers.ClearSlot(this.PreviewContent);

		List<ChestContent> items = chestOffer.GetPossibleChestContents();

		StartCoroutine(CreatePreviewItems(items, preview));

		if (preview)
		{
			// Invoke looks the method up by name, so renaming StartPreviewAnimation or
			// StartOpenAnimation breaks these calls without a compile error.
			Invoke("StartPreviewAnimation", 0.5f);
			AnalyticsController.Instance.LogEvent("ChestPreview", "ChestType", chestOffer.ChestType.ToString(), true);
		}
		else
		{
			// The result is rolled and granted at once, half a second before the open animation
			// starts.
			SetChestResult();
			Invoke("StartOpenAnimation", 0.5f);
		}
	}

	private void OnDisable()
	{
		// Resets the animator so the next opening starts from idle, then restores the shop music
		// that StartOpenAnimation replaced with HackMusic.
		if (this.animator != null)
		{
			this.animator.SetTrigger("StartIdle");
		}

		Audio audio = AudioLocator.GetAudio();
		audio.SmoothlySwitchMusicAudioClipOnSource(SoundId.ShopMusic);
	}

	private void StartOpenAnimation()
	{
		if (this.animator != null)
		{
			this.animator.SetTrigger("OpenChest");
		}

		Audio audio = AudioLocator.GetAudio();
		audio.PlayDelayedSound(SoundId.ChestBought, this.audioDelayChestBought);
		audio.SmoothlySwitchMusicAudioClipOnSource(SoundId.HackMusic, 5);
	}

	private void StartPreviewAnimation()
	{
		if (this.animator != null)
		{
			this.animator.SetTrigger("OpenPreview");
		}

		Audio audio = AudioLocator.GetAudio();
		audio.PlayDelayedSound(SoundId.ChestPreview, this.audioDelayChestPreview);
	}

	/// <summary>
	/// Picks one random content, fixes its amount with SetRandomValue, then shows the matching icon
	/// and text. For gold and rubies, "[value]" becomes RndValue; for example, 150 replaces
	/// "[value]" with "150".
	/// </summary>
	private void SetChestResult()
	{
		ChestContent item = this.chest.GetRandomChestContent();
		item.SetRandomValue();

		RewardType type = item.Type;
		string resultText = string.Empty;
		switch (type)
		{
			case RewardType.Gold:
				this.imageResult.sprite = this.spriteGoldReward;
				resultText = I2.Loc.ScriptLocalization.Get("Chest.GoldReward");
				resultText = resultText.Replace("[value]", item.RndValue.ToString());
				break;
			case RewardType.Rubies:
				this.imageResult.sprite = this.spriteRubiesReward;
				resultText = I2.Loc.ScriptLocalization.Get("Chest.RubiesReward");
				resultText = resultText.Replace("[value]", item.RndValue.ToString());
				break;
			case RewardType.Potion:
				int buffId = -1;
				// TryParse writes 0 to buffId when ProductID is not a number, so the -1 start
				// value never reaches GetBuffByID.
				int.TryParse(item.ProductID, out buffId);
				Buff buff = BuffController.Instance.GetBuffByID(buffId);
				if(buff == null)
				{
					Debug.Log(item.Name + " not found!");
					// Returning here skips GiveContentToPlayer and the analytics event, and leaves
					// the previous result text on screen.
					return;
				}
				this.imageResult.sprite = buff.Icon;
				resultText = buff.BuffLoca(true);
				break;
			case RewardType.IabItem:
				IABItem iabItem = IABController.Instance.GetItemInfo(item.ProductID);
				if (iabItem == null)
				{
					Debug.Log(item.Name + " not found!");
					return;
				}
				this.imageResult.sprite = iabItem.ShopIcon;
				resultText = I2.Loc.ScriptLocalization.Get("Chest.ItemReward");
				// The item name comes from the "<ProductID>.Title" localization key and replaces
				// "[item]".
				resultText = resultText.Replace("[item]", I2.Loc.ScriptLocalization.Get(iabItem.ProductID + ".Title"));
				break;
			default:
				// Other content types leave the sprite unchanged and the text empty, but they are
				// still given to the player below.
				break;
		}

		this.textResult.text = resultText;

		item.GiveContentToPlayer();
		// The reward parameter joins type and product id with an underscore, for example
		// "Potion_12".
		AnalyticsController.Instance.LogEvent("ChestBought", "ChestType", this.chest.ChestType.ToString(), "Reward", item.Type + "_" + item.ProductID);
	}

	private IEnumerator CreatePreviewItems(List<ChestContent> items, bool preview)
	{
		// Preview mode waits one second before listing items; result mode waits only until the end
		// of the frame.
		if (preview)
		{
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}
		float delay = 0;
		bool goldAdded = false;
		foreach (ChestContent item in items)
		{
			// Only the first gold entry is shown; later gold entries are skipped and do not
			// advance the delay.
			if (item.Type == RewardType.Gold && goldAdded) continue;

			GameObject clone = (GameObject)Instantiate(this.PreviewItem);
			UIPreviewItem previewItem = clone.GetComponent<UIPreviewItem>();

			previewItem.Init(item, delay);

			clone.transform.SetParent(this.PreviewContent.transform);
			// Each clone starts at scale zero. The delay given to Init staggers entries in preview
			// mode: three non-gold items get 0, 0.2 and 0.4 seconds, while result mode passes 0 to
			// all.
			clone.transform.localScale = Vector3.zero;

			if(item.Type == RewardType.Gold)
			{
				goldAdded = true;
			}

			if(preview)
			{
				delay += 0.2f;
			}
		}
	}

	private void SetChestColor(Color color)
	{
		// Applies the chest colour to every image in imagesChest.
		foreach(Image image in this.imagesChest)
		{
			image.color = color;
		}
	}
}
