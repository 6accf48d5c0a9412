// Stand-in for Grids 2's path finding (Gamelogic.Grids2): A* over the points of a grid.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids2
{
    public static class Algorithms
    {
        /// The cheapest path from start to goal, as the points to step on after start, ending with
        /// goal (empty when start is goal); null when goal can't be reached. Only points in the grid
        /// that isAccessible lets through are entered; start itself is not tested.
        public static IList<TPoint> AStar<TPoint, TCell>(IGrid<TPoint, TCell> grid, TPoint start, TPoint goal,
            Func<TPoint, TPoint, float> heuristicCostEstimate, Func<TPoint, bool> isAccessible,
            Func<TPoint, IEnumerable<TPoint>> getNeighbors, Func<TPoint, TPoint, float> getCellMoveCost)
        {
            var comparer = EqualityComparer<TPoint>.Default;
            var open = new List<TPoint> { start };
            var closed = new HashSet<TPoint>();
            var cameFrom = new Dictionary<TPoint, TPoint>();
            var costSoFar = new Dictionary<TPoint, float> { { start, 0f } };
            var estimate = new Dictionary<TPoint, float> { { start, heuristicCostEstimate(start, goal) } };

            while (open.Count > 0)
            {
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                    if (estimate[open[i]] < estimate[open[best]]) best = i;
                TPoint current = open[best];

                if (comparer.Equals(current, goal))
                {
                    var path = new List<TPoint>();
                    for (TPoint p = goal; !comparer.Equals(p, start); p = cameFrom[p])
                        path.Add(p);
                    path.Reverse();
                    return path;
                }

                open.RemoveAt(best);
                closed.Add(current);

                foreach (TPoint neighbor in getNeighbors(current))
                {
                    if (closed.Contains(neighbor) || !grid.Contains(neighbor) || !isAccessible(neighbor))
                        continue;

                    float cost = costSoFar[current] + getCellMoveCost(current, neighbor);
                    float known;
                    if (costSoFar.TryGetValue(neighbor, out known) && cost >= known)
                        continue;

                    cameFrom[neighbor] = current;
                    costSoFar[neighbor] = cost;
                    estimate[neighbor] = cost + heuristicCostEstimate(neighbor, goal);
                    if (!open.Contains(neighbor)) open.Add(neighbor);
                }
            }

            return null;
        }
    }
}
