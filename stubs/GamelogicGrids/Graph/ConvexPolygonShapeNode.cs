// Stand-in for Grids 2's convex polygon shape node (Gamelogic.Grids2.Graph): the grid points inside
// or on the convex polygon through its vertices (in grid coordinates, in order around the polygon).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Grids2.Graph
{
    [Serializable]
    public class ConvexPolygonShapeNode : Shape2Node
    {
        public List<InspectableGridPoint2> vertices = new List<InspectableGridPoint2>();

        public override IEnumerable<GridPoint2> GetPoints()
        {
            if (vertices.Count == 0)
                yield break;

            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (InspectableGridPoint2 v in vertices)
            {
                minX = Mathf.Min(minX, v.x);
                minY = Mathf.Min(minY, v.y);
                maxX = Mathf.Max(maxX, v.x);
                maxY = Mathf.Max(maxY, v.y);
            }

            for (int y = minY; y <= maxY; y++)
                for (int x = minX; x <= maxX; x++)
                    if (IsInside(new GridPoint2(x, y)))
                        yield return new GridPoint2(x, y);
        }

        // Inside when the point lies on the same side of every edge (or on it).
        bool IsInside(GridPoint2 point)
        {
            bool anyLeft = false, anyRight = false;
            for (int i = 0; i < vertices.Count; i++)
            {
                GridPoint2 a = vertices[i].GetGridPoint();
                GridPoint2 b = vertices[(i + 1) % vertices.Count].GetGridPoint();
                long cross = (long)(b.X - a.X) * (point.Y - a.Y) - (long)(b.Y - a.Y) * (point.X - a.X);
                if (cross > 0) anyLeft = true;
                if (cross < 0) anyRight = true;
            }
            return !(anyLeft && anyRight);
        }
    }
}
