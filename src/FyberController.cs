using System.Collections.Generic;
using JalraRia;
using JalraRia.SwarmLogic;
using UnityEngine;

/// <summary>
/// The project's wrapper of the Fyber offer wall: the offers a player can take for a reward, and the
/// featured app of the day among them. No offer wall service is reachable, so the list stays empty:
/// no offers are available and there is no app of the day.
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
}
