/*
 * Holds one JSON blob per game subsystem plus total play time in ticks, and converts the whole set
 * to and from a single JSON object or its UTF-8 bytes. SerializeData and DeserializeData use the
 * same field keys, so a renamed key must change in both; PreOfferwallData is stored under
 * "PreOfferWallData" and PlayedTime under "PlayTime". IsCloudSave is not serialized and is set by
 * the loader.
 */
using System.Text;
using JalraRia.ActiveSkills;

namespace JalraRia
{
	public class SaveGame
	{
		public JSONObject PlayerData;

		public JSONObject UpgradeData;

		public JSONObject HeroSkillData;

		public JSONObject LegionData;

		public JSONObject IabData;

		public JSONObject BuffData;

		public JSONObject MissionData;

		public JSONObject GameStateData;

		public JSONObject PlayerStatsData;

		public JSONObject TutorialData;

		public JSONObject OptionData;

		public JSONObject WorldData;

		public JSONObject MysteryChestData;

		public JSONObject AppOfTheDayData;

		public JSONObject ServerCommunicationData;

		public JSONObject PlayerOffers;

		public JSONObject ShareData;

		public JSONObject PreOfferwallData;

		public JSONObject RemoteNotficationData;

		public JSONObject TreasureChamberData;

		public JSONObject SkillCardsData;

		public JSONObject SpecialOfferData;

		public JSONObject LeagueData;

		public JSONObject TrackingStatsData;

		public JSONObject CompetitionData;

		public JSONObject GoldSessionData;

		/// <summary>
		/// Play time in ticks (10,000,000 per second), compared against local play time to decide
		/// which save is newer.
		/// </summary>
		public long PlayedTime;

		/// <summary>
		/// Runtime-only flag; LoadCloudSave sets it.
		/// </summary>
		public bool IsCloudSave;

		public JSONObject SerializeData()
		{
			// Each field is added under its key in declaration order, with the play time added as
			// a number at the end.
			JSONObject jSONObject = new JSONObject();
			jSONObject.AddField("PlayerData", PlayerData);
			jSONObject.AddField("UpgradeData", UpgradeData);
			jSONObject.AddField("HeroSkillData", HeroSkillData);
			jSONObject.AddField("LegionData", LegionData);
			jSONObject.AddField("IabData", IabData);
			jSONObject.AddField("BuffData", BuffData);
			jSONObject.AddField("MissionData", MissionData);
			jSONObject.AddField("GameStateData", GameStateData);
			jSONObject.AddField("PlayerStatsData", PlayerStatsData);
			jSONObject.AddField("TutorialData", TutorialData);
			jSONObject.AddField("OptionData", OptionData);
			jSONObject.AddField("WorldData", WorldData);
			jSONObject.AddField("MysteryChestData", MysteryChestData);
			jSONObject.AddField("AppOfTheDayData", AppOfTheDayData);
			jSONObject.AddField("ServerCommunicationData", ServerCommunicationData);
			jSONObject.AddField("PlayerOffers", PlayerOffers);
			jSONObject.AddField("ShareData", ShareData);
			jSONObject.AddField("PreOfferWallData", PreOfferwallData);
			jSONObject.AddField("RemoteNotficationData", RemoteNotficationData);
			jSONObject.AddField("TreasureChamberData", TreasureChamberData);
			jSONObject.AddField("SkillCardsData", SkillCardsData);
			jSONObject.AddField("SpecialOfferData", SpecialOfferData);
			jSONObject.AddField("LeagueData", LeagueData);
			jSONObject.AddField("TrackingStatsData", TrackingStatsData);
			jSONObject.AddField("CompetitionData", CompetitionData);
			jSONObject.AddField("GoldSessionData", GoldSessionData);
			jSONObject.AddField("PlayTime", PlayedTime);
			return jSONObject;
		}

		public byte[] SerializeByteData()
		{
			JSONObject jSONObject = SerializeData();
			// Bytes are the UTF-8 encoding of the JSON text, the inverse of DeserializeByteData.
			byte[] bytes = Encoding.UTF8.GetBytes(jSONObject.ToString());
			return bytes;
		}

		public bool DeserializeData(JSONObject jsonData)
		{
			// Null input leaves every field unchanged and reports failure.
			if (jsonData == null)
			{
				return false;
			}
			// Every field is overwritten, so data from earlier use of this object does not
			// survive.
			PlayerData = jsonData.GetField("PlayerData");
			UpgradeData = jsonData.GetField("UpgradeData");
			HeroSkillData = jsonData.GetField("HeroSkillData");
			LegionData = jsonData.GetField("LegionData");
			IabData = jsonData.GetField("IabData");
			BuffData = jsonData.GetField("BuffData");
			MissionData = jsonData.GetField("MissionData");
			GameStateData = jsonData.GetField("GameStateData");
			PlayerStatsData = jsonData.GetField("PlayerStatsData");
			TutorialData = jsonData.GetField("TutorialData");
			OptionData = jsonData.GetField("OptionData");
			WorldData = jsonData.GetField("WorldData");
			MysteryChestData = jsonData.GetField("MysteryChestData");
			AppOfTheDayData = jsonData.GetField("AppOfTheDayData");
			ServerCommunicationData = jsonData.GetField("ServerCommunicationData");
			PlayerOffers = jsonData.GetField("PlayerOffers");
			ShareData = jsonData.GetField("ShareData");
			PreOfferwallData = jsonData.GetField("PreOfferWallData");
			RemoteNotficationData = jsonData.GetField("RemoteNotficationData");
			TreasureChamberData = jsonData.GetField("TreasureChamberData");
			SkillCardsData = jsonData.GetField("SkillCardsData");
			SpecialOfferData = jsonData.GetField("SpecialOfferData");
			LeagueData = jsonData.GetField("LeagueData");
			TrackingStatsData = jsonData.GetField("TrackingStatsData");
			CompetitionData = jsonData.GetField("CompetitionData");
			GoldSessionData = jsonData.GetField("GoldSessionData");
			// A missing "PlayTime" falls back to 0, so such a save cannot count as newer than any
			// nonnegative local play time.
			jsonData.GetField(out PlayedTime, "PlayTime", 0L);
			return true;
		}

		public bool DeserializeByteData(byte[] bytes)
		{
			if (bytes == null)
			{
				return false;
			}
			string jsonText = Encoding.UTF8.GetString(bytes);
			// Empty text is rejected before parsing.
			if (string.IsNullOrEmpty(jsonText))
			{
				return false;
			}
			// The parsed object is passed on, and DeserializeData checks it only for null.
			JSONObject jsonData = new JSONObject(jsonText);
			return DeserializeData(jsonData);
		}
	}
}
