/*
 * A popup offers, for rubies, to keep the upgrades that were rented last round. Init fills in the
 * prices and the skill count, and both buttons mark the forge offer as seen before the panel hides
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
	public class UIForgeOfferRentedSkills : MonoBehaviour
	{
		[SerializeField]
		private Text TextDiscountPrice;

		[SerializeField]
		private Text TextFullPrice;

		[SerializeField]
		private Text TextDesc;

		[SerializeField]
		private Text TextOfferDesc;

		private int fullPrice;

		private int discountPrice;

		public void Init(int discounted, int total)
		{
			discountPrice = discounted;
			fullPrice = total;
			TextDiscountPrice.text = discountPrice.ToString();
			TextFullPrice.text = fullPrice.ToString();
			// The count is read when Init runs, so RentedUpgradesLastRound must already be filled
			// by then; for example, three rented upgrades show "+3 Skills".
			TextOfferDesc.text = "+" + UpgradeController.Instance.RentedUpgradesLastRound.Count + " Skills";
		}

		public void ActionClose()
		{
			GuiForgeMenu.Instance.OfferWasSeen = true;
			// Declining empties the rented list, so the next Init call shows no leftover skills.
			UpgradeController.Instance.RentedUpgradesLastRound.Clear();
			base.gameObject.SetActive(false);
		}

		public void ActionBuySkills()
		{
			GuiForgeMenu.Instance.OfferWasSeen = true;
			// OfferWasSeen is set even if the purchase fails. When there are too few rubies, the
			// not-enough-currency screen opens with the missing price and this panel stays active.
			if (!CurrencyRuby.HasEnoughRubies(discountPrice))
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, discountPrice, string.Empty));
				return;
			}
			// The upgrades are unlocked and the rubies removed only after the balance check has
			// passed.
			UpgradeController.Instance.UnlockRentedUpgrades();
			CurrencyRuby.RemoveRubies(discountPrice, SinkType.Promo);
			base.gameObject.SetActive(false);
		}
	}
}
