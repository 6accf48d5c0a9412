/*
 * Rebuilds or clears the grid made by the HexMapTileGridBuilder on the same GameObject, resetting
 * cellStorage to null before each build and after clearing.
 */
using UnityEngine;
using Gamelogic.Grids2;
using Gamelogic.Grids2.Graph;

public class HexMapBuilder : MonoBehaviour
{
	HexMapTileGridBuilder builder;
	
	Shape2Graph shape2D;
	
	ConvexPolygonShapeNode convexPoly;

	[ContextMenu("StartBuild")]
	public void StartBuild(HexMap hexMap)
	{
		builder = GetComponent<HexMapTileGridBuilder>();
		builder.cellStorage = null;
		
		builder.Build();
	}
	
	public void Clear()
	{
		Helpers.ClearSlot(gameObject);
		builder.cellStorage = null;
	}
}
