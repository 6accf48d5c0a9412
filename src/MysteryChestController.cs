/*
 * Hands out mystery chest contents: first a fixed sequence in order, then random picks from a
 * second pool. Awake builds both pools from JSON text assets and publishes the component as
 * Instance. The position in the fixed sequence is the only persisted state; it goes through
 * SaveValues and LoadValues, so the sequence carries on across sessions.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using JalraRia.Inapp_Billing;

public class MysteryChestController : MonoBehaviour {

    public static MysteryChestController Instance;

    [SerializeField] private TextAsset jsonMysteryChestContent;
    [SerializeField] private TextAsset jsonMysteryChestContentRandom;

    /// <summary>
    /// Index of the next entry in mysteryChestOffers; once it reaches the list's Count, every later
    /// call draws from the random pool.
    /// </summary>
    int currentMysteryChestIndex = 0;
    private List<ChestContent> mysteryChestOffers = new List<ChestContent>();
    private List<ChestContent> mysteryChestOffersRandom = new List<ChestContent>();

    public ChestContent GetNextChestContent(){
        ChestContent chestContent = new ChestContent();

        // With 3 fixed offers, calls one to three return entries 0, 1 and 2, and the fourth call
        // returns a random pool entry.
        if(currentMysteryChestIndex < mysteryChestOffers.Count){
            chestContent = mysteryChestOffers[currentMysteryChestIndex];
            currentMysteryChestIndex++;
        }else{
            chestContent = mysteryChestOffersRandom[Random.Range(0, mysteryChestOffersRandom.Count)];
        }
        
        // The list's own instance is randomized and returned, not a copy, so a list entry keeps
        // the values from its latest pick.
        chestContent.SetRandomValue();

        return chestContent;
    }

    public void LoadValues(JSONObject jsonData) {
        // A null argument means "load from ObscuredPrefs", the same key that SaveValues writes;
        // with nothing stored, the index stays where it is.
        if (jsonData == null) {
            string chestData = ObscuredPrefs.GetString("MysteryChestData", string.Empty);
            if (string.IsNullOrEmpty(chestData)) {
                return;
            }
            jsonData = new JSONObject(chestData, -2);
        }
        if(jsonData == null){
            return;
        }
        jsonData.GetField(out currentMysteryChestIndex, "currentMysteryChestIndex", 0);
    }

    public JSONObject SaveValues() {

        JSONObject jsonData = new JSONObject();

        jsonData.AddField("currentMysteryChestIndex", currentMysteryChestIndex);

        // Writes to ObscuredPrefs and also returns the JSON, so the caller can embed it elsewhere.
        ObscuredPrefs.SetString("MysteryChestData", jsonData.ToString());

        return jsonData;
    }

    private void Awake() {
        Instance = this;
        ParseMysteryChestContent(ref mysteryChestOffers, jsonMysteryChestContent);
        ParseMysteryChestContent(ref mysteryChestOffersRandom, jsonMysteryChestContentRandom);
    }

    /// <summary>
    /// Clears the target list and then fills it, so a repeated call replaces entries rather than
    /// adding to them; entries that ChestContent.ParseJson returns as null are skipped.
    /// </summary>
    private void ParseMysteryChestContent(ref List<ChestContent> mysteryChestOffersList, TextAsset mysteryChestOffersJSON){
        JSONObject jsonMysteryChestOffers = new JSONObject(mysteryChestOffersJSON.text, -2);
        mysteryChestOffersList.Clear();

        for (int i = 0; i < jsonMysteryChestOffers.list.Count; i++) {
            ChestContent chestContent = ChestContent.ParseJson(jsonMysteryChestOffers.list[i]);
            if (chestContent != null) {
                mysteryChestOffersList.Add(chestContent);
            }
        }
    }
}
