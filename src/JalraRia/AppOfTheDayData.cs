/*
 * Plain data holder for one promotional offer; LoadValues fills it from JSON and
 * ValidateCurrentAppOfTheDay checks it.
 */
namespace JalraRia
{
	public class AppOfTheDayData
	{
		public string Title;

		public string URL;

		public string IconURL;

		public string OfferID;

		public string AdvertID;

		public bool ShowReward;

		public int RewardType;

		public int RewardValue;

		public string Description;

		public int FyberPayout;
	}
}
