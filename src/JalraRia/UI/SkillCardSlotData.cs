using JalraRia;
using JalraRia.ActiveSkills;
using JalraRia.Inapp_Billing;
using UnityEngine;

namespace JalraRia.UI
{
	/// <summary>
	/// Container class to provide the references and data needed for the CardSlots in the SkillCardSelectionOverlay.
	/// </summary>
	public class SkillCardSlotData
	{
		public int SlotId;
		/// <summary>
		/// The reference to chest of this card slot, needed to set doublecard status and other chest related data.
		/// </summary>
		public TreasureChest Chest;
		/// <summary>
		/// The local player's choice of chest content.
		/// </summary>
		public ChestContent ChestContent;
		/// <summary>
		/// A flag to determine if this card slot is the Box for Bonus items of the active deck.
		/// </summary>
		public bool IsBonusItemSlot;

		/// <summary>
		/// Backing value used only while no chest is assigned; assigning a chest later hides it
		/// until the setter runs again.
		/// </summary>
		private TreasureChestState state;
		/// <summary>
		/// The state of the chest, taken from <see cref="Chest"/> if one is set.
		/// </summary>
		/// <value>The state.</value>
		public TreasureChestState State {
			// When a chest is present it is the single source of truth, so the UI always reflects
			// the chest's own state.
			get {
				if (Chest != null) {
					return Chest.State;
				}
				return state;
			}
			set {
				// The backing field is written even with a chest set, so the value survives if
				// Chest is later cleared to null.
				state = value;
				if (Chest != null) {
					Chest.State = value;
				}
			}
		}

		private bool isDoubleCard;
		/// <summary>
		/// Gets or sets a value indicating whether this chest is a double chest. Initialized with false.
		/// </summary>
		/// <value><c>true</c> if this <see cref="JalraRia.UI.SkillCardSlotData" /> is double card; otherwise, <c>false</c>.</value>
		public bool IsDoubleCard {
			get {
				if (Chest != null) {
					return Chest.IsDoubleChest;
				}
				return isDoubleCard;
			}
			set {
				isDoubleCard = value;
				if (Chest != null) {
					Chest.IsDoubleChest = value;
				}
			}
		}

		/// <summary>
		/// Flag that shows whether this slot requires a video watch in order to unlock.
		/// </summary>
		public bool isVideoCard = false;
		public bool IsVideoCard {
			get { return isVideoCard; }
			set { isVideoCard = value; }
		}
			

		public bool IsPurchasable;


		/// <summary>
		/// Should the frame be shown?
		/// </summary>
		public bool ShowDoubleCardBadge ()
		{
			// The badge is shown only before opening, for a locked chest or one ready to open;
			// opened chests hide it even when doubled.
			return IsDoubleCard && (State == TreasureChestState.Locked || State == TreasureChestState.ReadyToOpen);
		}

		/// <summary>
		/// Gets the content of the active skill data.
		/// </summary>
		/// <returns>The active skill data of chest content.</returns>
		public ActiveSkillData GetActiveSkillDataOfChestContent ()
		{
			if (Chest == null)
				return null;
			
			// This overwrites ChestContent with the chest's chosen content on every call.
			ChestContent = Chest.GetChosenChestContent ();

			RewardType reward = ChestContent.Type;
			if (reward == RewardType.Skill) {
				// For skill rewards ProductID holds the numeric skill id; a non-numeric id makes
				// int.Parse throw FormatException.
				return SkillCardController.Instance.GetSkillDataById (int.Parse (ChestContent.ProductID));
			}

			return null;
		}
	}
}
