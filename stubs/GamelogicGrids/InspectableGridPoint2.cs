// Stand-in for Grids 2's InspectableGridPoint2 (Gamelogic.Grids2): a grid point with settable fields,
// as kept in data assets (HexMap.MapShape), that converts to a GridPoint2.
using System;

namespace Gamelogic.Grids2
{
    [Serializable]
    public class InspectableGridPoint2
    {
        public int x;
        public int y;

        public InspectableGridPoint2() { }

        public InspectableGridPoint2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public GridPoint2 GetGridPoint() { return new GridPoint2(x, y); }
    }
}
