/*
 * A position in a grid cell's doubly linked list; the constructor links it in, and Move goes
 * through the grid so its cell stays correct.
 */
using JalraRia.SwarmLogic;

public class Unit
{
    #region Static Attributes

    public static int ATTACK_DISTANCE = 50;

    #endregion

    #region Instance Attributes

    public int X;
    public int Y;
    public Grid Grid;
    public Unit Prev;
    public Unit Next;
    public SwarmController Swarm;

    #endregion

    #region Instance Methods

    public Unit(Grid grid, int x, int y)
    {
        X = x;
        Y = y;
        this.Grid = grid;
        Prev = null;
        Next = null;

        // This call must come after X and Y are set, because Add picks the cell from them.
        grid.Add(this);
    }

    public void Move(int x, int y)
    {
        this.Grid.Move(this, x, y);
    }
    #endregion
}
