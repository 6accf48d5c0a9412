/// <summary>
/// Uniform grid of 20 by 20 cells, 20 units wide; each cell heads a doubly linked list through
/// Unit.Prev and Next.
/// </summary>
public class Grid
{
    #region Static Attributes

    public const int NUM_CELLS = 20;
    public const int CELL_SIZE = 20;

    #endregion

    #region Instance Attributes

    /// <summary>
    /// X and Y from 0 to 399 map to cells 0 to 19; 400 or more is out of range.
    /// </summary>
    private Unit[,] cells = new Unit[NUM_CELLS, NUM_CELLS];

    #endregion

    #region Instance Methods

    public Grid()
    {
        for (int x = 0; x < NUM_CELLS; x++)
        {

            for (int y = 0; y < NUM_CELLS; y++)
            {
                cells[x, y] = null;
            }
        }
    }

    /// <summary>
    /// Does not unlink first; call only for a unit that is in no cell list, or the old list breaks.
    /// </summary>
    public void Add(Unit unit)
    {
        // Determine which grid cell it's in.
        int cellX = unit.X / CELL_SIZE;
        int cellY = unit.Y / CELL_SIZE;

        // Add to the front of cell list.
        unit.Prev = null;
        unit.Next = cells[cellX, cellY];
        cells[cellX, cellY] = unit;

        // If this wasn't the first unit in the cell,
        // update the old first one to point back to this
        // one.
        if (unit.Next != null)
        {
            unit.Next.Prev = unit;
        }
    }

    public void HandleMelee()
    {
        for (int x = 0; x < NUM_CELLS; x++)
        {
            for (int y = 0; y < NUM_CELLS; y++)
            {
                HandleCell(cells[x, y]);
            }
        }
    }

    private void HandleCell(Unit unit)
    {
        while (unit != null)
        {
            for (Unit other = unit.Next; other != null; other = other.Next)
            {

                // Only units on exactly the same coordinates are paired; starting at unit.Next
                // tests each pair once.
                if (unit.X == other.X && unit.Y == other.Y)
                {
                    HandleAttack(unit, other);
                }
            }

            unit = unit.Next;
        }
    }

    private void HandleAttack(Unit unit, Unit other)
    {
    }

    public void Move(Unit unit, int x, int y)
    {
        // See which cell it was in.
        int oldCellX = unit.X / CELL_SIZE;
        int oldCellY = unit.Y / CELL_SIZE;

        // See which cell it's moving to.
        int cellX = x / CELL_SIZE;
        int cellY = y / CELL_SIZE;

        // Set before the early return so same-cell moves still record the position.
        unit.X = x;
        unit.Y = y;

        // If it didn't change cells, we're done.
        if (oldCellX == cellX && oldCellY == cellY) return;

        // Unlink it from the list of its old cell.
        if (unit.Prev != null) unit.Prev.Next = unit.Next;
        if (unit.Next != null) unit.Next.Prev = unit.Prev;

        // If it's the head of a list, remove it.
        if (cells[oldCellX, oldCellY] == unit)
        {
            cells[oldCellX, oldCellY] = unit.Next;
        }

        // Add it back into the grid at its new cell.
        Add(unit);
    }

    private void HandleUnit(Unit unit, Unit other)
    {
        while (other != null)
        {
            if (Distance(unit, other) < Unit.ATTACK_DISTANCE)
            {
                HandleAttack(unit, other);
            }

            other = other.Next;
        }
    }

    private void HandleCell(int x, int y)
    {
        Unit unit = cells[x, y];
        while (unit != null)
        {
            // Handle other units in this cell.
            HandleUnit(unit, unit.Next);

            // Also try the neighboring cells. Note that
            // this only looks at half of the neighboring
            // cells. This is because the other
            // cells will have already tested against
            // this one when they were current. (ie, if
            // we tried to also test the remaining
            // neighbors, it would duplicate all of the
            // cell pair tests.

            if (x > 0 && y > 0) HandleUnit(unit, cells[x - 1, y - 1]);
            if (x > 0) HandleUnit(unit, cells[x - 1, y]);
            if (y > 0) HandleUnit(unit, cells[x, y - 1]);
            if (x > 0 && y < NUM_CELLS - 1) HandleUnit(unit, cells[x - 1, y + 1]);

            unit = unit.Next;
        }
    }

    private float Distance(Unit unit, Unit other)
    {
        return UnityEngine.Vector2.SqrMagnitude(new UnityEngine.Vector2(unit.X, unit.Y) - new UnityEngine.Vector2(other.X, other.Y));
    }

    #endregion

}
