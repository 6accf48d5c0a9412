using System;
using JalraRia.Inapp_Billing;

namespace JalraRia
{
	/// <summary>
	/// This class represents an offer for a unique reward. <see cref="SpecialOfferType"/> determines the type of the <see cref="SpecialOffer"/>.
	/// <seealso cref="SpecialOfferType"/>
	/// </summary>
	public class SpecialOffer
	{
		/// <summary>
		/// The type of the special offer.
		/// </summary>
		public SpecialOfferType Type = SpecialOfferType.RewardedVideo;

		/// <summary>
		/// The reward the player gets after accepting the offer.
		/// </summary>
		public Reward Reward = new Reward ();

		/// <summary>
		/// The currency the player has to pay after accepting the offer.
		/// </summary>
		public Reward Currency = new Reward ();

		/// <summary>
		/// Defines when this <see cref="SpecialOffer"/> gets invalid.
		/// </summary>
		public DateTime EndTime;

		private TimeSpan timeLeft;

		/// <summary>
		/// Gets the remaining time left of this <see cref="SpecialOffer"/>.
		/// </summary>
		public TimeSpan TimeLeft
		{
			get {
				timeLeft = EndTime - TimeController.GetServerOrLocalUtcTime ();
				// Expired offers report NullTimeSpan instead of a negative span, so callers never
				// see negative time.
				return timeLeft.TotalSeconds > 0? timeLeft : TimeController.NullTimeSpan;
			}
		}

		/// <summary>
		/// Parses a <see cref="SpecialOffer"/>-instance from a JSON.
		/// </summary>
		/// <returns>The parsed <see cref="SpecialOffer"/>-instance</returns>
		/// <param name="jsonSpecialOffer">Json special offer.</param>
		public static SpecialOffer Parse (JSONObject jsonSpecialOffer)
		{
			SpecialOffer specialOffer = new SpecialOffer ();

			if (jsonSpecialOffer == null)
				return specialOffer;

			int endTimeUnixTimestamp;
			// A missing EndTime falls back to -1, which ends parsing and leaves the default,
			// null-like offer.
			jsonSpecialOffer.GetField (out endTimeUnixTimestamp, "EndTime", -1);

			if (endTimeUnixTimestamp == -1)
				return specialOffer;
			
			// EndTime is set before Reward and Currency are read, so an offer returned early for a
			// missing field still carries its end time.
			specialOffer.EndTime = Helpers.TimeFromUnixTimestamp (endTimeUnixTimestamp);

			JSONObject jsonReward;
			if (jsonSpecialOffer.HasField ("Reward")) {
				jsonReward = jsonSpecialOffer.GetField ("Reward");
				if (jsonReward == null) {
					UnityEngine.Debug.LogWarning ("Error while parsing SpecialOffer-JSON, Field 'Reward' is null!");
					return specialOffer;
				}
				specialOffer.Reward = Reward.Parse (jsonReward);
			} else {
				UnityEngine.Debug.LogWarning ("Error while parsing SpecialOffer-JSON, Field 'Reward' not exists!");
				return specialOffer;
			}

			JSONObject jsonCurrency;
			if (jsonSpecialOffer.HasField ("Currency")) {
				jsonCurrency = jsonSpecialOffer.GetField ("Currency");
				if (jsonCurrency == null) {
					UnityEngine.Debug.LogWarning ("Error while parsing SpecialOffer-JSON, Field 'Currency' is null!");
					return specialOffer;
				}
				specialOffer.Currency = Reward.Parse (jsonCurrency);
			} else {
				UnityEngine.Debug.LogWarning ("Error while parsing SpecialOffer-JSON, Field 'Currency' not exists!");
				return specialOffer;
			}

			string stringSpecialOfferType;
			// Type falls back to RewardedVideo when absent; an unknown name makes Enum.Parse throw
			// ArgumentException.
			jsonSpecialOffer.GetField (out stringSpecialOfferType, "Type", SpecialOfferType.RewardedVideo.ToString());
			specialOffer.Type = (SpecialOfferType)Enum.Parse (typeof(SpecialOfferType), stringSpecialOfferType);

			return specialOffer;
		}

		/// <summary>
		/// Serializes this <see cref="SpecialOffer"/> to JSON.
		/// </summary>
		/// <returns>The serialize.</returns>
		public JSONObject Serialize ()
		{
			JSONObject content = new JSONObject ();
			// Field names match those read in Parse so a serialized offer can be parsed back.
			content.AddField ("EndTime", Helpers.UnixTimestampFromDateTime (EndTime));
			content.AddField ("Reward", Reward.Serialize ());
			content.AddField ("Currency", Currency.Serialize ());
			content.AddField ("Type", Type.ToString ());
			return content;
		}

		/// <summary>
		/// Determines whether this <see cref="JalraRia.SpecialOffer"/> is null.
		/// </summary>
		/// <returns><c>true</c> if this instance is null; otherwise, <c>false</c>.</returns>
		public bool IsNull ()
		{
			// A RewardedVideo type or a default EndTime counts as null; the Reward check compares
			// references with a fresh instance and so is never true.
			return (Type == SpecialOfferType.RewardedVideo || EndTime == default (DateTime) || (object)Reward == (object)new Reward ());
		}

		public bool HasEnded()
		{
			// A null offer counts as ended, so a default or partly parsed offer is never shown as
			// running.
			if (IsNull ())
				return true;
			return TimeController.GetServerOrLocalUtcTime () >= EndTime;
		}


		#region SpecialOffer Methods

		/// <summary>
		/// Gets the HeroId if the SpecialOfferType is <see cref="SpecialOfferType.Hero"/>.
		/// </summary>
		/// <returns>The hero identifier.</returns>
		public int GetHeroId ()
		{
			// Return if SpecialOfferType is not a Hero-type.
			if (Type != SpecialOfferType.Hero)
				return -1;

			/* Reward.Payload contains a ProductId, to find out which hero the matching IabResult has to be found first.
			that IabResult contains the HeroIds */ 
			IabResult iabResult = IABController.Instance.GetIabResultFromProductId (Reward.Payload);

			if (iabResult != null) {
				// Only the first hero id of the matching result is used; an empty HeroIds array
				// would throw.
				return iabResult.HeroIds [0];
			} else {
				DebugController.LogWarning ("Unable to get HeroId from SpecialOffers Payload, because no IabResult for ProductId '" + Reward.Payload + "' found!");
			}
			return -1;
		}

		/// <summary>
		/// Returns the price defined by <see cref="Currency"/>.
		/// </summary>
		/// <returns>The price.</returns>
		public int GetPrice ()
		{
			return Currency.RewardValue;
		}

		/// <summary>
		/// Gets the currency defined by <see cref="Currency"/>.
		/// </summary>
		/// <returns>The currency.</returns>
		public RewardType GetCurrency ()
		{
			return Currency.RewardType;
		}

		/// <summary>
		/// Gets the product identifier defined by <see cref="Reward"/>.
		/// </summary>
		/// <returns>The product identifier.</returns>
		public string GetProductId ()
		{
			return Reward.Payload;
		}
		#endregion
	}
}
