using System.Collections.Generic;
using Gamelogic.Grids2;
using Gamelogic.Grids2.Graph;
using UnityEngine;

/// <summary>
/// The tile grid builder of the hex map: its shape is the convex polygon through a map's
/// MapShape points, so each HexMap gives its own outline.
/// </summary>
public class HexMapTileGridBuilder : TileGridBuilder
{
	public void SetMapShape(List<InspectableGridPoint2> mapShape)
	{
		Shape2Graph graph = ScriptableObject.CreateInstance<Shape2Graph>();
		ConvexPolygonShapeNode polygon = new ConvexPolygonShapeNode();
		polygon.vertices.AddRange(mapShape);
		graph.nodes.Add(polygon);
		shape = graph;
		// The cells of the previous map are not reused for a new shape.
		cellStorage = null;
	}
}
