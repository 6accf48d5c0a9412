// Stand-in for Grids 2's 2D shape graph (Gamelogic.Grids2.Graph): a shape asset made of shape
// nodes; its points are those of all its nodes, each once, in node order.
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Grids2.Graph
{
    public class Shape2Graph : ScriptableObject
    {
        public List<Shape2Node> nodes = new List<Shape2Node>();

        public IEnumerable<GridPoint2> GetPoints()
        {
            var seen = new HashSet<GridPoint2>();
            foreach (Shape2Node node in nodes)
                foreach (GridPoint2 point in node.GetPoints())
                    if (seen.Add(point))
                        yield return point;
        }
    }

    public abstract class Shape2Node
    {
        public abstract IEnumerable<GridPoint2> GetPoints();
    }
}
