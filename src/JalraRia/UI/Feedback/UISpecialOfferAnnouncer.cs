using UnityEngine;

namespace JalraRia.UI.Feedback
{
	/// <summary>
	/// Announces the active special offer on its store entry, which buys it as the shop's entry
	/// of the offer does.
	/// </summary>
	public class UISpecialOfferAnnouncer : UIFeedbackPanelBase
	{
		[SerializeField]
		private UIStoreEntry storeEntry;

		protected override void OnEnable()
		{
			base.OnEnable();
			storeEntry.InitProduct(SpecialOfferController.ActiveSpecialOffer);
		}

		public void ActionBuy()
		{
			// Closed first, so a not-enough-currency screen that the purchase opens stays open.
			ActionClose();
			storeEntry.ActionBuy();
		}
	}
}
