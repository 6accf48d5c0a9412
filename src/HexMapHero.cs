/*
 * Drives the hex-map hero marker. It reinitialises when the nation's current hero changes and
 * walks tile by tile along an A* path limited to the player's own tiles. When the into-battle
 * animation starts, it arcs and shrinks into the selected tile. Any running walk is stopped before
 * a new move begins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Grids2;
using DG.Tweening;

public class HexMapHero : HexMapHeroEnemy 
{
	[SerializeField] GameObject intoBattleStartFx;
	[SerializeField] GameObject intoBattleMovementFx;

	public Vector3 GetCurrentHeroPosition()
    {
        return transform.localPosition;
    }
    
    void OnEnable()
	{
		base.OnEnable();
		
		GuiMainscreen.OnIntoBattleAnimationStart += HandleOnIntoBattleAnimationStart;
		Nation.OnCurrentHeroChanged += InitHero;
		
		intoBattleStartFx.SetActive(false);
		intoBattleMovementFx.SetActive(false);
		transform.localScale = Vector3.one;
		
		// With no player, nation or current hero, the hero stays uninitialised until
		// OnCurrentHeroChanged fires.
		if (Player.Instance == null || Player.Instance.CurrentNation == null || Player.Instance.CurrentNation.GetCurrentHero() == null)
            return;
        
		InitHero(Player.Instance.CurrentNation.GetCurrentHero());
	}

	void OnDisable()
	{
		Nation.OnCurrentHeroChanged -= InitHero;
		GuiMainscreen.OnIntoBattleAnimationStart -= HandleOnIntoBattleAnimationStart;
	}

	void HandleOnIntoBattleAnimationStart(bool isStartGameAfterAnimation)
	{
		StartCoroutine(MoveIntoHexField());
	}
	
	// MOVE TO HEX
	
	public void MoveHeroToHex(IGrid<GridPoint2, TileCell> grid, HexMapTile hexMapTile, bool instant)
	{
        // Stopping the previous walk keeps two coroutines from tweening the transform and writing
        // currentHeroPoint at once.
        if (MoveToHexTaskEnumerator != null)
            StopCoroutine(MoveToHexTaskEnumerator);
        
		if (instant)
		{
		    currentHeroPoint = hexMapTile.ID;
		    transform.position = hexMapTile.transform.position;
		}
		else
		{
			// Each step costs one, and the hex Manhattan norm is the heuristic. The predicate
			// admits only tiles whose Owner is the server user id. With no path, the hero stays
			// put.
			var path = Gamelogic.Grids2.Algorithms.AStar(grid, currentHeroPoint, hexMapTile.ID,
				(p, q) => PointyHexPoint.ManhattanNorm(p - q),
				c => grid[c].GetComponent<HexMapTile>().Owner == GameState.Instance.UserIdFromServer,
                PointyHexPoint.GetOrthogonalNeighbors,
                (p, q) => 1f);

			if (path != null)
			{
				MoveToHexTaskEnumerator = MoveToHexTask(grid, path);
				StartCoroutine(MoveToHexTaskEnumerator);
			}
		}
	}

	IEnumerator MoveToHexTask(IGrid<GridPoint2, TileCell> grid, IEnumerable<GridPoint2> path)
	{
		var delay = new WaitForSeconds (0.2f);
		
		foreach (var point in path)
		{
			transform.DOMove(grid[point].transform.position, 0.2f);
			yield return delay;
			
			// currentHeroPoint advances only after each 0.2 s wait, so a stopped walk paths again
			// from the last completed step.
			currentHeroPoint = point;	
		}
	}
	
	// INTO BATTLE START FIGHT
	
	IEnumerator MoveIntoHexField()
	{
		resetHeroPosition = transform.position;
		
		yield return new WaitForSeconds(0.5f);
		
		intoBattleStartFx.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		var startPosition    = transform.position;
		var endPosition      = WorldMapController.Instance.GetSelectedHexMapTile().transform.position;
		
		float xDistance = Mathf.Abs(endPosition.x - startPosition.x);
		float xFactor   = startPosition.x < endPosition.x ? 1 : -1;
	
		Vector3[] pathPositions = new Vector3[3];
		
		pathPositions[0] = startPosition;
		// The control point sits halfway along x and 5 units up; for example, start x 0 and end x
		// 4 give x 2.
		pathPositions[1] = new Vector3(startPosition.x + xDistance/2 * xFactor, startPosition.y + 5, startPosition.z);
		endPosition.y -= 2f;
		pathPositions[2] = endPosition;
		
		intoBattleMovementFx.SetActive(true);
		
		transform.DOPath(pathPositions, 1f, PathType.CatmullRom, PathMode.Full3D);
		
		yield return new WaitForSeconds(0.7f);
		
		transform.DOScale(Vector3.one * 0.1f, 0.7f);
		
		yield return new WaitForSeconds(0.7f);
		
		intoBattleMovementFx.SetActive(false);
	}
}
