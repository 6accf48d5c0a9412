// Stand-in for Grids 2's pointy hex grid math (Gamelogic.Grids2): axial coordinates where a point's
// six neighbours lie at (1,0), (0,1), (-1,1), (-1,0), (0,-1) and (1,-1); distance and neighbours
// are computed for real, and GridToWorld lays pointy-top hexes out in the XY plane.
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Grids2
{
    public static class PointyHexPoint
    {
        static readonly GridPoint2[] directions =
        {
            new GridPoint2(1, 0), new GridPoint2(0, 1), new GridPoint2(-1, 1),
            new GridPoint2(-1, 0), new GridPoint2(0, -1), new GridPoint2(1, -1)
        };

        /// The number of steps from the origin to the point on a hex grid, e.g. (2,-1) is 2 steps away.
        public static int ManhattanNorm(GridPoint2 point)
        {
            return (Mathf.Abs(point.X) + Mathf.Abs(point.Y) + Mathf.Abs(point.X + point.Y)) / 2;
        }

        public static IEnumerable<GridPoint2> GetOrthogonalNeighbors(GridPoint2 point)
        {
            foreach (GridPoint2 direction in directions)
                yield return point + direction;
        }

        /// The centre of a hex cell, for cells cellDimensions wide and high (corner to corner):
        /// a step along X moves one width right, a step along Y half a width right and 3/4 height up.
        public static Vector3 GridToWorld(GridPoint2 point, Vector2 cellDimensions)
        {
            return new Vector3(cellDimensions.x * (point.X + point.Y * 0.5f), cellDimensions.y * 0.75f * point.Y, 0f);
        }
    }
}
