/*
 * Gives a bot-controlled swarm group a slot in the room and a display name, and keeps its score.
 * On Awake the group claims an entry in the room's "Slots" custom property, a JSON array of
 * strings holding each bot's negated Photon view id, reusing its own entry or the first empty one;
 * OnDisable writes that entry back to empty. Only the master client publishes the array. The name
 * comes from the slot: a training enum in training mode, otherwise an enum indexed through a list
 * seeded from the room's "Seed" property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwarmGroupAIController : MonoBehaviour
{

    public delegate void OnGamePointsBotsChangedHandler(string botName, int points, Color botColor);
    public static event OnGamePointsBotsChangedHandler OnGamePointsBotsChanged;

    /// <summary>
    /// Setting the name also pushes it to the group controller, when one exists, together with the
    /// offline-override flag.
    /// </summary>
    public string BotPlayer
    {
        get { return botPlayer; }
        private set
        {
            botPlayer = value;
            if (swarmGroupController != null)
            {
                swarmGroupController.SetGoPlayerName(botPlayer, isOfflinePlayerControlledByAi);
            }
        }
    }

    public int UsedSlot;

    private string botPlayer;

    private float minTimeForStateChange = 2.0f;
    private float maxTimeStateChange = 5.0f;

    private float minOffset = 2.0f;
    private float maxOffset = 9.0f;

    private float nextTimeForDirectionChange;
    private float nextTimeForStateChange;
    private float nextTimeForFormationChange;

    private float time;

    private float targetSizeBorder;

    private Behaviour swarmBehaviour;

    public void AddScore(int scoreToAdd)
    {
        score += scoreToAdd;
        // The event carries the running total, not the added amount, along with the group's
        // colour.
        if (OnGamePointsBotsChanged != null)
            OnGamePointsBotsChanged(BotPlayer, score, swarmGroupController.GroupColor);
    }

    [SerializeField]
    private Enums.AIMoveState moveState;

    private Enums.AIMoveState prefferedMoveState;

    private SwarmGroupController swarmGroupController;

    private GameObject target;

    private int score;

    private bool isOfflinePlayerControlledByAi = false;

    public void ManualInit(SwarmGroupController sgc, bool isOfflinePlayerOverride)
    {
        swarmGroupController = sgc;
        isOfflinePlayerControlledByAi = isOfflinePlayerOverride;

        // A name already on the controller is kept; otherwise the controller is asked to copy a
        // bot name itself.
        string currentName = swarmGroupController.GetPlayerName();
        if (!String.IsNullOrEmpty(currentName))
        {
            BotPlayer = currentName;
        }
        else
        {
            sgc.CopyBotPlayerName();
        }
    }

    void Awake()
    {
        swarmGroupController = GetComponent<SwarmGroupController>();

        List<Color32> colors = new List<Color32>();
        colors.AddRange(PlayerColors.Colors);

        int usedSlot = 0;

        JSONObject slots = new JSONObject(JSONObject.Type.ARRAY);
        object storedSlots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out storedSlots);
        if (storedSlots != null)
        {
            slots = new JSONObject((string)storedSlots);
        }

        bool usedSlotFound = false;
        for (int i = 0; i < slots.list.Count; i++)
        {
            // Entries are matched as the negated view id in text, so view 1001 is stored as
            // "-1001".
            if (slots.list[i].str == (-swarmGroupController.photonView.viewID).ToString())
            {
                usedSlot = i;
                usedSlotFound = true;
                break;
            }
        }

        // With no own entry and no empty entry, usedSlot stays 0 and nothing is claimed.
        if (!usedSlotFound)
        {
            for (int i = 0; i < slots.list.Count; i++)
            {
                //find free slot
                if (string.IsNullOrEmpty(slots.list[i].str))
                {
                    usedSlot = i;
                    slots.list[i] = JSONObject.StringObject((-swarmGroupController.photonView.viewID).ToString());
                    break;
                }
            }
        }

        // Other clients work out the slot locally but do not publish the array.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.customProperties["Slots"] = slots.ToString();
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
        }

        UsedSlot = usedSlot;

        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            BotPlayer = ((BotData.TrainingBotPlayers)usedSlot).ToString();
            return;
        }

        int seed = 0;
        object randseed;
        PhotonNetwork.room.customProperties.TryGetValue("Seed", out randseed);
        if (randseed != null)
        {
            // The stored seed is a string parsed as a 64-bit number and then cast to int.
            seed = (int)Int64.Parse((string)randseed);
        }

        System.Random random = new System.Random(seed);

        List<int> usedID = new List<int>();
        // Draws distinct numbers from 0 to 99 until there is one per player colour, so the same
        // seed yields the same list on every client; the loop can only finish while there are at
        // most 100 colours.
        while (usedID.Count < PlayerColors.Colors.Count)
        {
            int val = random.Next(0, 100);
            if (!usedID.Contains(val))
            {
                usedID.Add(val);
            }
        }

        // The slot indexes that list, so it must be below the colour count; a value with no
        // matching enum member prints as its number.
        BotPlayer = ((BotData.BotPlayers)usedID[usedSlot]).ToString();
    }

    void OnDisable()
    {
        if (swarmGroupController == null || PhotonNetwork.room == null)
        {
            return;
        }

        JSONObject slots = new JSONObject(JSONObject.Type.ARRAY);

        object storedSlots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out storedSlots);
        if (storedSlots != null)
        {
            slots = new JSONObject((string)storedSlots);
        }

        for (int i = 0; i < slots.list.Count; i++)
        {
            if (slots.list[i].str == (-swarmGroupController.photonView.viewID).ToString())
            {
                // An empty string marks the slot free for a later Awake's search.
                slots.list[i] = JSONObject.StringObject(string.Empty);
                break;
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.customProperties["Slots"] = slots.ToString();
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
        }
    }

    private enum Behaviour
    {
        Aggressive,
        Average,
        Passive
    }
}
