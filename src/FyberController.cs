using System.Collections.Generic;
using FyberPlugin;
using JalraRia;
using JalraRia.SwarmLogic;
using UnityEngine;

/// <summary>
/// The project's wrapper of the Fyber offer wall: the offers a player can take for a reward, and the
/// featured app of the day among them. At its start it asks the offer wall service for the offers and
/// keeps what it answers; each pays its rubies.
/// </summary>
public class FyberController : MonoBehaviour
{
    public static FyberController Instance;

    private readonly List<AppOfTheDayData> allOffers = new List<AppOfTheDayData>();

    public List<AppOfTheDayData> AllOffers
    {
        get { return allOffers; }
    }

    public bool FyberOffersAvailable
    {
        get { return allOffers.Count > 0; }
    }

    /// <summary>
    /// The featured app: the first offer, or null while there is none.
    /// </summary>
    public AppOfTheDayData Data
    {
        get { return allOffers.Count > 0 ? allOffers[0] : null; }
    }

    public bool FyberAppOfTheDayAvailable
    {
        get { return Data != null; }
    }

    /// <summary>
    /// Opens the help centre, where the player can ask about an offer that paid no reward.
    /// </summary>
    public void StartSupport()
    {
        Application.OpenURL(Balancing.Instance.UrlHelpCenter);
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        OfferApi.Request(offers =>
        {
            allOffers.Clear();
            foreach (Offer offer in offers)
            {
                allOffers.Add(new AppOfTheDayData { Title = offer.Title, Description = offer.Teaser, URL = offer.Link,
                    IconURL = offer.IconUrl, OfferID = offer.OfferId, AdvertID = offer.AdvertiserId, ShowReward = true,
                    RewardType = (int)RewardType.Rubies, RewardValue = offer.Payout, FyberPayout = offer.Payout });
            }
        });
    }
}
