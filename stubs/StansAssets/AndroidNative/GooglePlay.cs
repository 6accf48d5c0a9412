// Stand-in for Stan's Assets Android Native's Google Play Games services (GooglePlayManager, GooglePlayEvents,
// GP_Event, GooglePlayResult, GooglePlaySavedGamesManager): the player is never signed in. Achievements and
// events the game submits are not sent; loading events answers failed; no saved-games UI is shown.
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Pattern;

public class GooglePlayResult : Result
{
    public GooglePlayResult(bool isSucceeded) : base(isSucceeded) { }
}

public class GP_Event
{
    public string Id { get; private set; }
    public string Description { get; private set; }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    public void UnlockAchievementById(string achievementId)
    {
    }
}

public class GooglePlayEvents : Singleton<GooglePlayEvents>
{
    public event Action<GooglePlayResult> OnEventsLoaded;

    // The events as loaded from the service: none, since it is never reached.
    public readonly List<GP_Event> Events = new List<GP_Event>();

    public void LoadEvents()
    {
        if (OnEventsLoaded != null)
            OnEventsLoaded(new GooglePlayResult(false));
    }

    public void SumbitEvent(string eventId)
    {
        SumbitEvent(eventId, 1);
    }

    public void SumbitEvent(string eventId, int count)
    {
    }
}

public class GooglePlaySavedGamesManager : SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>
{
    // There is no saved-games service to show.
    public void ShowSavedGamesUI(string title, int maxNumberOfSavedGamesToShow, bool allowAddButton, bool allowDelete)
    {
    }
}
