// Stand-in for Grids 2's grids (Gamelogic.Grids2): IGrid holds one cell per point of its shape;
// DictionaryGrid is the plain implementation the tile builder fills.
using System.Collections.Generic;

namespace Gamelogic.Grids2
{
    public interface IGrid<TPoint, TCell>
    {
        /// The cell at a point of the grid; a point outside the grid throws KeyNotFoundException.
        TCell this[TPoint point] { get; set; }

        IEnumerable<TPoint> Points { get; }

        bool Contains(TPoint point);
    }

    public class DictionaryGrid<TPoint, TCell> : IGrid<TPoint, TCell>
    {
        readonly Dictionary<TPoint, TCell> cells = new Dictionary<TPoint, TCell>();
        readonly List<TPoint> points = new List<TPoint>();

        public TCell this[TPoint point]
        {
            get { return cells[point]; }
            set
            {
                if (!cells.ContainsKey(point)) points.Add(point);
                cells[point] = value;
            }
        }

        /// The points in the order they were added.
        public IEnumerable<TPoint> Points { get { return points; } }

        public bool Contains(TPoint point) { return cells.ContainsKey(point); }
    }
}
