using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match events that may happen in a round. The room's creator draws the pool for the match
/// from the known events; every player takes the pool from the room's properties.
/// </summary>
public class EventController : MonoBehaviour
{
    public static EventController Instance;

    /// <summary>
    /// The ids of all events the game has.
    /// </summary>
    [SerializeField]
    private List<int> eventIds = new List<int>();

    [SerializeField]
    private int eventsPerMatch = 3;

    private readonly List<int> availableEventIds = new List<int>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Draws up to eventsPerMatch different events at random for a new match.
    /// </summary>
    public void GenerateEventPoolForMatch()
    {
        List<int> candidates = new List<int>(eventIds);
        availableEventIds.Clear();
        while (availableEventIds.Count < eventsPerMatch && candidates.Count > 0)
        {
            int index = Random.Range(0, candidates.Count);
            availableEventIds.Add(candidates[index]);
            candidates.RemoveAt(index);
        }
    }

    public List<int> GetAvailableEventIds()
    {
        return new List<int>(availableEventIds);
    }

    /// <summary>
    /// Takes the pool of the round from a JSON array of event ids.
    /// </summary>
    public void SetAvailableEventsForRound(JSONObject jsonEventIds)
    {
        availableEventIds.Clear();
        if (jsonEventIds == null || !jsonEventIds.IsArray)
        {
            return;
        }
        foreach (JSONObject jsonEventId in jsonEventIds.list)
        {
            if (jsonEventId.type == JSONObject.Type.NUMBER)
            {
                availableEventIds.Add((int)jsonEventId.i);
            }
        }
    }
}
