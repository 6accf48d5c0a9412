using System.Collections.Generic;
using Gamelogic.Grids2;
using UnityEngine;

/// <summary>
/// The world hex map on screen: builds the tiles of a HexMap, keeps who holds each tile, the
/// selected tile and whether it can be attacked (a tile of someone else next to one of the
/// player's, or any tile while the player holds none), and conquers it after a won battle.
/// </summary>
public class HexGridBehaviour : MonoBehaviour
{
	public delegate void OnHexMapTileSelectedHandler(HexMapTile hexMapTile, bool attackable);
	public static event OnHexMapTileSelectedHandler OnHexMapTileSelected;

	/// <summary>
	/// The conquest (or the first showing of the map) has been shown and a tile is selected.
	/// </summary>
	public delegate void OnHexMapConquerAndSelectionFinishedHandler();
	public static event OnHexMapConquerAndSelectionFinishedHandler OnHexMapConquerAndSelectionFinished;

	/// <summary>
	/// A conquered tile paid its ruby reward; the position is the tile's.
	/// </summary>
	public delegate void OnHexMapTileRewardHandler(Vector3 hexMapTilePosition);
	public static event OnHexMapTileRewardHandler OnHexMapTileReward;

	[SerializeField]
	private HexMapBuilder hexMapBuilder;

	[SerializeField]
	private HexMapHero playerHero;

	private IGrid<GridPoint2, TileCell> grid;
	private readonly List<HexMapTile> tiles = new List<HexMapTile>();
	private HexMapTile selectedHexMapTile;

	public List<HexMapTile> GetHexMapTiles()
	{
		return new List<HexMapTile>(tiles);
	}

	/// <summary>
	/// Builds the tiles of the map; owners holds the tile owners by grid point (others are free).
	/// </summary>
	public void LoadMap(HexMap hexMap, Dictionary<GridPoint2, string> owners)
	{
		tiles.Clear();
		selectedHexMapTile = null;
		grid = null;
		if (hexMap == null || hexMapBuilder == null)
		{
			return;
		}

		HexMapTileGridBuilder gridBuilder = hexMapBuilder.GetComponent<HexMapTileGridBuilder>();
		if (gridBuilder == null)
		{
			gridBuilder = hexMapBuilder.gameObject.AddComponent<HexMapTileGridBuilder>();
		}
		gridBuilder.SetMapShape(hexMap.MapShape);
		hexMapBuilder.StartBuild(hexMap);
		grid = gridBuilder.Grid;

		foreach (GridPoint2 point in grid.Points)
		{
			TileCell cell = grid[point];
			HexMapTile tile = cell.GetComponent<HexMapTile>();
			if (tile == null)
			{
				tile = cell.gameObject.AddComponent<HexMapTile>();
			}
			string owner;
			owners.TryGetValue(point, out owner);
			tile.Init(this, point, owner);
			tiles.Add(tile);
		}

		HexMapTile ownTile = tiles.Find(aTile => aTile.IsOwnedByPlayer());
		if (playerHero != null && ownTile != null)
		{
			playerHero.MoveHeroToHex(grid, ownTile, true);
		}
	}

	public HexMapTile GetHexMapTile(GridPoint2 point)
	{
		return tiles.Find(aTile => aTile.ID == point);
	}

	/// <summary>
	/// The selected tile, or null; with attackableOnly also null while it can't be attacked.
	/// </summary>
	public HexMapTile GetSelectedHexMapTile(bool attackableOnly)
	{
		if (attackableOnly && !IsAttackable(selectedHexMapTile))
		{
			return null;
		}
		return selectedHexMapTile;
	}

	public bool IsAttackable(HexMapTile hexMapTile)
	{
		if (hexMapTile == null || hexMapTile.IsOwnedByPlayer())
		{
			return false;
		}
		List<HexMapTile> ownTiles = tiles.FindAll(aTile => aTile.IsOwnedByPlayer());
		if (ownTiles.Count == 0)
		{
			return true;
		}
		foreach (GridPoint2 neighbor in PointyHexPoint.GetOrthogonalNeighbors(hexMapTile.ID))
		{
			if (ownTiles.Exists(aTile => aTile.ID == neighbor))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Selects a tile as a tap would, e.g. the tutorial's enemy tile.
	/// </summary>
	public void RemoteTriggeredTileSelection(HexMapTile hexMapTile)
	{
		SelectTile(hexMapTile);
	}

	/// <summary>
	/// Ignored while the map animation runs. The player's hero walks to a selected own tile.
	/// </summary>
	public void SelectTile(HexMapTile hexMapTile)
	{
		if (hexMapTile == null || (WorldMapController.Instance != null && WorldMapController.Instance.IsWorldMapAnimationActive))
		{
			return;
		}
		selectedHexMapTile = hexMapTile;
		if (playerHero != null && grid != null && hexMapTile.IsOwnedByPlayer())
		{
			playerHero.MoveHeroToHex(grid, hexMapTile, false);
		}
		if (OnHexMapTileSelected != null)
		{
			OnHexMapTileSelected(hexMapTile, IsAttackable(hexMapTile));
		}
	}

	/// <summary>
	/// The player takes the selected tile if it can be attacked, and its ruby reward. Returns the
	/// conquered tiles (empty when none).
	/// </summary>
	public List<HexMapTile> ConquerSelectedTile(string ownerId)
	{
		List<HexMapTile> conquered = new List<HexMapTile>();
		HexMapTile tile = selectedHexMapTile;
		if (!IsAttackable(tile))
		{
			return conquered;
		}

		tile.SetOwner(ownerId);
		conquered.Add(tile);

		if (tile.RubyReward > 0)
		{
			if (Player.Instance != null)
			{
				Player.Instance.AddRubies(tile.RubyReward);
			}
			tile.RubyReward = 0;
			if (OnHexMapTileReward != null)
			{
				OnHexMapTileReward(tile.transform.position);
			}
		}
		return conquered;
	}

	/// <summary>
	/// Reports the end of the conquest; a tile is selected if none is (an attackable one first).
	/// </summary>
	public void FinishConquerAndSelection()
	{
		if (selectedHexMapTile == null)
		{
			selectedHexMapTile = tiles.Find(IsAttackable);
		}
		if (OnHexMapConquerAndSelectionFinished != null)
		{
			OnHexMapConquerAndSelectionFinished();
		}
	}
}
