// Stand-in for Grids 2's TileCell (Gamelogic.Grids2): the behaviour on each tile object of a tile
// grid; the grid's cells are these, and the game reaches its own components through them.
using UnityEngine;

namespace Gamelogic.Grids2
{
    public class TileCell : MonoBehaviour { }
}
