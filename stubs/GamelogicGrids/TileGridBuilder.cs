// Stand-in for Grids 2's tile grid builder (Gamelogic.Grids2): builds a pointy hex grid of tile
// cells over the points of its shape graph, one copy of the cell prefab per point, as children of
// the builder's object; the built grid stays in cellStorage and is reused until that is cleared.
using System.Collections.Generic;
using Gamelogic.Grids2.Graph;
using UnityEngine;

namespace Gamelogic.Grids2
{
    public class TileGridBuilder : MonoBehaviour
    {
        public Shape2Graph shape;
        public TileCell cellPrefab;
        public Vector2 cellDimensions = Vector2.one;

        /// The cells of the last build, by point; null makes the next Build create fresh cells.
        public IGrid<GridPoint2, TileCell> cellStorage;

        public IGrid<GridPoint2, TileCell> Grid { get { return cellStorage; } }

        public void Build()
        {
            if (cellStorage != null)
                return;

            var grid = new DictionaryGrid<GridPoint2, TileCell>();
            IEnumerable<GridPoint2> points = shape == null ? new GridPoint2[0] : shape.GetPoints();

            foreach (GridPoint2 point in points)
            {
                TileCell cell = cellPrefab != null ? Instantiate(cellPrefab) : new GameObject().AddComponent<TileCell>();
                cell.transform.SetParent(transform, false);
                cell.name = "Cell " + point;
                cell.transform.localPosition = PointyHexPoint.GridToWorld(point, cellDimensions);
                grid[point] = cell;
            }

            cellStorage = grid;
        }
    }
}
