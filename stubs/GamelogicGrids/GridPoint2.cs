// Stand-in for Grids 2's GridPoint2 (Gamelogic.Grids2): an integer point of a 2D grid with its
// arithmetic and equality, so it can key a grid's cells.
using System;

namespace Gamelogic.Grids2
{
    [Serializable]
    public struct GridPoint2 : IEquatable<GridPoint2>
    {
        public readonly int X;
        public readonly int Y;

        public GridPoint2(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static GridPoint2 operator +(GridPoint2 p, GridPoint2 q) { return new GridPoint2(p.X + q.X, p.Y + q.Y); }
        public static GridPoint2 operator -(GridPoint2 p, GridPoint2 q) { return new GridPoint2(p.X - q.X, p.Y - q.Y); }
        public static bool operator ==(GridPoint2 p, GridPoint2 q) { return p.X == q.X && p.Y == q.Y; }
        public static bool operator !=(GridPoint2 p, GridPoint2 q) { return !(p == q); }

        public bool Equals(GridPoint2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is GridPoint2 && this == (GridPoint2)obj; }
        public override int GetHashCode() { return X * 397 ^ Y; }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }
}
