/// <summary>
/// Names the three kinds of special offer: rewarded video, hero and invite.
/// </summary>
public enum SpecialOfferType
{
    RewardedVideo,
    Hero,
    Invite,
}
