/*
 * A ScriptableObject that holds one hex map's unlock level, cell shape and weighted sprite
 * contents. GetRandomContent builds its weighted picker over Contents indices on first use and
 * seeds it with HexMapID.
 */
using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids2;

public class HexMap : ScriptableObject
{
	public int HexMapID;
	public int RequiredLevel;
	public WorldMapController.World World;
	
	public List<InspectableGridPoint2> MapShape = new List<InspectableGridPoint2>();
	public List<MapContent> Contents		    = new List<MapContent>();
	
	WeightedRandom.WeightedRandom<int> weightedRandom;
	
	// INIT
	
	public bool HasUnlocked()
	{
		// The map is unlocked once the current nation's level, cast to int, reaches RequiredLevel;
		// for example, RequiredLevel 3 at level 3 is unlocked.
		return RequiredLevel <= (int) Player.Instance.CurrentNation.Level;
	}
	
	public Sprite GetRandomContent()
	{
		if (weightedRandom == null)
			InitRandom();
		
		if (weightedRandom == null)
			return null;
		
		return Contents[weightedRandom.Next()].ContentSprite;
	}
	
	void InitRandom()
	{
		var items = new WeightedRandom.WeightedRandomItem<int>[Contents.Count];
		
		for (int i = 0; i < Contents.Count; i++)
		{
			// Each item's value is its index into Contents, weighted by Probability, so Next()
			// maps straight back to an entry.
			items[i] = new WeightedRandom.WeightedRandomItem<int>(i, Contents[i].Probability);
		}
		
		weightedRandom = new WeightedRandom.WeightedRandom<int>(items);
		weightedRandom.SetRandomSeed(HexMapID);
	}
}

[System.Serializable]
public class MapContent
{
	public Sprite ContentSprite;
	public int Probability;
}
