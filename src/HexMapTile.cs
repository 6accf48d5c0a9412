using Gamelogic.Grids2;
using UnityEngine;

/// <summary>
/// One field of the world hex map: its grid point, the user id of the player who holds it
/// (empty while nobody does) and whether conquering it pays rubies.
/// </summary>
public class HexMapTile : MonoBehaviour
{
	public GridPoint2 ID;

	public string Owner = string.Empty;

	/// <summary>
	/// Rubies paid to the player who conquers the tile; 0 for none. Paid once.
	/// </summary>
	public int RubyReward;

	/// <summary>
	/// Shown while the own player holds the tile.
	/// </summary>
	[SerializeField]
	private GameObject ownedByPlayerObject;

	private HexGridBehaviour grid;

	public void Init(HexGridBehaviour hexGrid, GridPoint2 id, string owner)
	{
		grid = hexGrid;
		ID = id;
		SetOwner(owner);
	}

	public void SetOwner(string owner)
	{
		Owner = owner ?? string.Empty;
		if (ownedByPlayerObject != null)
		{
			ownedByPlayerObject.SetActive(IsOwnedByPlayer());
		}
	}

	public bool IsOwnedByPlayer()
	{
		return GameState.Instance != null && Owner.Length > 0 && Owner == GameState.Instance.UserIdFromServer;
	}

	/// <summary>
	/// A tap on the tile selects it on its map.
	/// </summary>
	public void ActionSelectTile()
	{
		if (grid != null)
		{
			grid.SelectTile(this);
		}
	}
}
