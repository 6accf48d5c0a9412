/// <summary>
/// Plain fields for one app-of-the-day offer: display text, links, identifiers, reward and payout
/// values.
/// </summary>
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
