using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Gamelogic.Grids2;
using UnityEngine;

/// <summary>
/// The worlds of the map screen: which are unlocked, the one selected and its hex map, who holds
/// which field of each world, the player's rank by fields held and the next rival to overtake,
/// the conquest after a battle, and the hero intro shown before the first battle in a hero's
/// world. Tile owners and rivals come from UpdateWorldData; the player's own fields from conquests.
/// </summary>
public class WorldMapController : MonoBehaviour
{
	public enum World
	{
		Training,
		Nurgrim,
		Bjorn,
		Mjolnar,
		Candy
	}

	#region Events

	public delegate void OnSelectedWorldHandler(World selectedWorld);
	public static event OnSelectedWorldHandler OnSelectedWorld;

	/// <summary>
	/// The tile owners or rivals of the selected world changed (or another world was loaded).
	/// </summary>
	public delegate void OnUpdateWorldDataHandler();
	public static event OnUpdateWorldDataHandler OnUpdateWorldData;

	public delegate void OnSetConquerResultHandler(List<HexMapTile> conqueredHexMapTiles, bool playerIsWinner);
	public static event OnSetConquerResultHandler OnSetConquerResult;

	public delegate void OnWorldMapAnimationStateChangedHandler(bool isActive);
	public static event OnWorldMapAnimationStateChangedHandler OnWorldMapAnimationStateChanged;

	#endregion Events

	public static WorldMapController Instance;

	[SerializeField]
	private HexGridBehaviour hexGridBehaviour;

	/// <summary>
	/// One map per world (HexMap.World); a world without one has no fields.
	/// </summary>
	[SerializeField]
	private List<HexMap> hexMaps = new List<HexMap>();

	[SerializeField]
	private float heroIntroDurationInSeconds = 5f;

	private World currentWorld = World.Training;
	private bool isWorldMapAnimationActive;
	private readonly List<World> unlockedWorlds = new List<World>();
	private readonly List<int> seenHeroIntros = new List<int>();
	private readonly Dictionary<World, Dictionary<GridPoint2, string>> tileOwners = new Dictionary<World, Dictionary<GridPoint2, string>>();
	private readonly Dictionary<string, PlayerData> knownPlayers = new Dictionary<string, PlayerData>();
	private int nextPlayerHero = -1;
	private bool isBattleWon;
	private bool isAppStartWorldLoaded;

	public World CurrentWorld
	{
		get { return currentWorld; }
	}

	/// <summary>
	/// True while the map shows a conquest or rival animation; taps and drags on the map wait.
	/// </summary>
	public bool IsWorldMapAnimationActive
	{
		get { return isWorldMapAnimationActive; }
		set
		{
			if (isWorldMapAnimationActive == value)
			{
				return;
			}
			isWorldMapAnimationActive = value;
			if (OnWorldMapAnimationStateChanged != null)
			{
				OnWorldMapAnimationStateChanged(value);
			}
		}
	}

	public bool IsHeroCutsceneActive { get; private set; }

	private void Awake()
	{
		Instance = this;
		LoadValues();
	}

	private void OnEnable()
	{
		GuiMapResult.OnGameHasCorrectFinished += HandleOnGameHasCorrectFinished;
		MainUIController.OnRefreshScreen += HandleOnRefreshScreen;
	}

	private void OnDisable()
	{
		GuiMapResult.OnGameHasCorrectFinished -= HandleOnGameHasCorrectFinished;
		MainUIController.OnRefreshScreen -= HandleOnRefreshScreen;
	}

	/// <summary>
	/// At the app's start past the map tutorial (step 8 on), the main screen, once up, shows the
	/// player's world with the map's app-start animation: active from the world's load (the
	/// progression panel inits) until the map's camera has zoomed back (HexMapCamera ends it).
	/// </summary>
	private void HandleOnRefreshScreen(GameScreen gameScreen, object parameter, object parameter2)
	{
		if (gameScreen != GameScreen.MainScreen || isAppStartWorldLoaded || !MainUIController.Instance.IsAfterAppStart()
			|| TutorialController.Instance.CurrentTutorialStep < 8)
		{
			return;
		}
		isAppStartWorldLoaded = true;
		IsWorldMapAnimationActive = true;
		LoadWorld(GetHighestUnlockedWorld());
	}

	/// <summary>
	/// The map's result screen tells how the battle ended; a won one lets the next conquest take
	/// the selected tile.
	/// </summary>
	private void HandleOnGameHasCorrectFinished(bool isSuccessful)
	{
		isBattleWon = isSuccessful;
	}

	#region Worlds

	/// <summary>
	/// Training and Candy are always open; the hero worlds once unlocked.
	/// </summary>
	public bool IsWorldUnlocked(World world)
	{
		return world == World.Training || world == World.Candy || unlockedWorlds.Contains(world);
	}

	public void UnlockWorld(World world)
	{
		if (IsWorldUnlocked(world))
		{
			return;
		}
		unlockedWorlds.Add(world);
		SaveValues();
	}

	/// <summary>
	/// The last of the hero worlds (Nurgrim, Bjorn, Mjolnar) that is unlocked, else Training.
	/// </summary>
	public World GetHighestUnlockedWorld()
	{
		World[] heroWorlds = { World.Mjolnar, World.Bjorn, World.Nurgrim };
		foreach (World world in heroWorlds)
		{
			if (IsWorldUnlocked(world))
			{
				return world;
			}
		}
		return World.Training;
	}

	/// <summary>
	/// Selects an unlocked world and shows its hex map; a locked world is ignored.
	/// </summary>
	public void LoadWorld(World world)
	{
		if (!IsWorldUnlocked(world))
		{
			return;
		}
		currentWorld = world;
		nextPlayerHero = -1;

		if (hexGridBehaviour != null)
		{
			hexGridBehaviour.LoadMap(GetHexMap(world), GetTileOwners(world));
		}

		if (OnSelectedWorld != null)
		{
			OnSelectedWorld(world);
		}
		if (OnUpdateWorldData != null)
		{
			OnUpdateWorldData();
		}
	}

	public HexMap GetHexMap(World world)
	{
		return hexMaps.Find(aMap => aMap != null && aMap.World == world);
	}

	public HexGridBehaviour GetHexGridBehaviour()
	{
		return hexGridBehaviour;
	}

	public HexMapTile GetSelectedHexMapTile()
	{
		return hexGridBehaviour == null ? null : hexGridBehaviour.GetSelectedHexMapTile(false);
	}

	private Dictionary<GridPoint2, string> GetTileOwners(World world)
	{
		if (!tileOwners.ContainsKey(world))
		{
			tileOwners.Add(world, new Dictionary<GridPoint2, string>());
		}
		return tileOwners[world];
	}

	/// <summary>
	/// Takes new data for a world: {"World": name, "Players": [player data ...], "Tiles": [{"x",
	/// "y", "owner"} ...]}; the listed tiles get their owners, the players their names.
	/// </summary>
	public void UpdateWorldData(JSONObject json)
	{
		string worldName;
		json.GetField(out worldName, "World", currentWorld.ToString());
		World world = (World)Enum.Parse(typeof(World), worldName);

		JSONObject players = json.GetField("Players");
		if (players != null && players.list != null)
		{
			foreach (JSONObject jsonPlayer in players.list)
			{
				PlayerData player = new PlayerData(jsonPlayer);
				knownPlayers[player.PlayerID] = player;
			}
		}

		Dictionary<GridPoint2, string> owners = GetTileOwners(world);
		ReadTiles(json.GetField("Tiles"), owners);
		SaveValues();

		if (world == currentWorld)
		{
			LoadWorld(world);
		}
	}

	private static void ReadTiles(JSONObject tiles, Dictionary<GridPoint2, string> owners)
	{
		if (tiles == null || tiles.list == null)
		{
			return;
		}
		foreach (JSONObject jsonTile in tiles.list)
		{
			int x;
			int y;
			string owner;
			jsonTile.GetField(out x, "x", 0);
			jsonTile.GetField(out y, "y", 0);
			jsonTile.GetField(out owner, "owner", string.Empty);
			owners[new GridPoint2(x, y)] = owner;
		}
	}

	#endregion Worlds

	#region Hero intro

	/// <summary>
	/// The hero whose world is selected; Nurgrim for Training and Candy.
	/// </summary>
	public Hero.HeroIds GetCurrentMapsHero()
	{
		switch (currentWorld)
		{
			case World.Bjorn:
				return Hero.HeroIds.Vikings_Bjoern;
			case World.Mjolnar:
				return Hero.HeroIds.Vikings_Mjolnar;
			default:
				return Hero.HeroIds.Vikings_Nurgrim;
		}
	}

	/// <summary>
	/// The hero worlds show their hero's intro before the first battle there.
	/// </summary>
	public bool HasSelectedMapHeroIntro()
	{
		return currentWorld == World.Nurgrim || currentWorld == World.Bjorn || currentWorld == World.Mjolnar;
	}

	public bool HasSeenHeroIntro(Hero.HeroIds heroId)
	{
		return seenHeroIntros.Contains((int)heroId);
	}

	/// <summary>
	/// Plays the hero's intro, marks it seen and then starts the battle.
	/// </summary>
	public void LoadHeroIntroAndJoinRoomAfter(Hero.HeroIds heroId)
	{
		if (IsHeroCutsceneActive)
		{
			return;
		}
		if (!seenHeroIntros.Contains((int)heroId))
		{
			seenHeroIntros.Add((int)heroId);
			SaveValues();
		}
		StartCoroutine(PlayHeroIntroAndJoinRoom());
	}

	private IEnumerator PlayHeroIntroAndJoinRoom()
	{
		IsHeroCutsceneActive = true;
		yield return new WaitForSeconds(heroIntroDurationInSeconds);
		IsHeroCutsceneActive = false;
		NetworkController.Instance.JoinLobbyAndStartBattle(null, null);
	}

	#endregion Hero intro

	#region Conquest and highscore

	/// <summary>
	/// After a battle: a won one takes the selected tile if it can be attacked; the rival screen's
	/// other animations (the rival's after the app's start) conquer nothing. Listeners show the
	/// conquest; with nothing conquered the map animation ends at once.
	/// </summary>
	public void StartConquerAnimation(bool successful)
	{
		IsWorldMapAnimationActive = true;

		List<HexMapTile> conquered = new List<HexMapTile>();
		if (successful && isBattleWon && hexGridBehaviour != null)
		{
			isBattleWon = false;
			conquered = hexGridBehaviour.ConquerSelectedTile(GetOwnPlayerId());
			Dictionary<GridPoint2, string> owners = GetTileOwners(currentWorld);
			foreach (HexMapTile tile in conquered)
			{
				owners[tile.ID] = tile.Owner;
			}
			SaveValues();
		}

		if (OnSetConquerResult != null)
		{
			OnSetConquerResult(conquered, successful);
		}

		if (conquered.Count == 0)
		{
			FinishHexMapProgressionAnimation(false);
			IsWorldMapAnimationActive = false;
		}
	}

	/// <summary>
	/// The progression panel has shown the map's state (isInit) or the conquest; the map then
	/// selects its next tile.
	/// </summary>
	public void FinishHexMapProgressionAnimation(bool isInit)
	{
		if (hexGridBehaviour != null)
		{
			hexGridBehaviour.FinishConquerAndSelection();
		}
	}

	public int GetOwnPlayerScore()
	{
		return GetScore(GetOwnPlayerId());
	}

	/// <summary>
	/// 1 plus the number of players holding more fields of the selected world than the player.
	/// </summary>
	public int GetCurrentHighscoreRank()
	{
		return GetRank(GetScores(), GetOwnPlayerScore());
	}

	/// <summary>
	/// The rank the player gets by conquering the selected tile, which its holder loses (the
	/// current rank when it can't be attacked).
	/// </summary>
	public int GetVirtualHighscoreRank()
	{
		HexMapTile tile = hexGridBehaviour == null ? null : hexGridBehaviour.GetSelectedHexMapTile(true);
		Dictionary<string, int> scores = GetScores();
		if (tile != null && scores.ContainsKey(tile.Owner))
		{
			scores[tile.Owner]--;
		}
		return GetRank(scores, GetOwnPlayerScore() + (tile != null ? 1 : 0));
	}

	/// <summary>
	/// The rival to overtake: of the players holding more fields than the player, the one holding
	/// the fewest. A PlayerData with an empty PlayerID when there is none.
	/// </summary>
	public PlayerData CalcNextPlayer()
	{
		string nextId = GetNextPlayerId();
		if (nextId == null)
		{
			return new PlayerData { PlayerID = string.Empty };
		}
		PlayerData player;
		if (knownPlayers.TryGetValue(nextId, out player))
		{
			return player;
		}
		return new PlayerData { PlayerID = nextId, PlayerName = nextId };
	}

	public int GetNextPlayerScore()
	{
		string nextId = GetNextPlayerId();
		return nextId == null ? GetOwnPlayerScore() : GetScore(nextId);
	}

	/// <summary>
	/// The index (hero id - 100) of the hero shown for the rival; chooseNew draws it anew, for a
	/// new rival.
	/// </summary>
	public int GetNextPlayerHero(bool chooseNew)
	{
		if (chooseNew || nextPlayerHero < 0)
		{
			int heroCount = (Balancing.Instance != null && Balancing.Instance.IsNewHeroesEnabled) ? 6 : 5;
			nextPlayerHero = UnityEngine.Random.Range(0, heroCount);
		}
		return nextPlayerHero;
	}

	private string GetOwnPlayerId()
	{
		return GameState.Instance != null ? GameState.Instance.UserIdFromServer : string.Empty;
	}

	private Dictionary<string, int> GetScores()
	{
		Dictionary<string, int> scores = new Dictionary<string, int>();
		foreach (string owner in GetTileOwners(currentWorld).Values)
		{
			if (string.IsNullOrEmpty(owner))
			{
				continue;
			}
			int score;
			scores.TryGetValue(owner, out score);
			scores[owner] = score + 1;
		}
		return scores;
	}

	private int GetScore(string playerId)
	{
		int score;
		return GetScores().TryGetValue(playerId ?? string.Empty, out score) ? score : 0;
	}

	private int GetRank(Dictionary<string, int> scores, int ownScore)
	{
		string ownId = GetOwnPlayerId();
		int rank = 1;
		foreach (KeyValuePair<string, int> pair in scores)
		{
			if (pair.Key != ownId && pair.Value > ownScore)
			{
				rank++;
			}
		}
		return rank;
	}

	private string GetNextPlayerId()
	{
		string ownId = GetOwnPlayerId();
		int ownScore = GetOwnPlayerScore();
		string nextId = null;
		int nextScore = int.MaxValue;
		foreach (KeyValuePair<string, int> pair in GetScores())
		{
			if (pair.Key == ownId || pair.Value <= ownScore)
			{
				continue;
			}
			if (pair.Value < nextScore || (pair.Value == nextScore && string.CompareOrdinal(pair.Key, nextId) < 0))
			{
				nextId = pair.Key;
				nextScore = pair.Value;
			}
		}
		return nextId;
	}

	#endregion Conquest and highscore

	#region Save / Load

	/// <summary>
	/// Restores unlocked worlds, seen intros, tile owners and rivals from ObscuredPrefs.
	/// </summary>
	private void LoadValues()
	{
		string saved = ObscuredPrefs.GetString("WorldMapData", string.Empty);
		if (string.IsNullOrEmpty(saved))
		{
			return;
		}
		JSONObject json = new JSONObject(saved);

		unlockedWorlds.Clear();
		JSONObject unlocked = json.GetField("Unlocked");
		if (unlocked != null && unlocked.list != null)
		{
			foreach (JSONObject jsonWorld in unlocked.list)
			{
				World world;
				if (Enum.TryParse(jsonWorld.str, out world) && !unlockedWorlds.Contains(world))
				{
					unlockedWorlds.Add(world);
				}
			}
		}

		seenHeroIntros.Clear();
		JSONObject seen = json.GetField("SeenHeroIntros");
		if (seen != null && seen.list != null)
		{
			foreach (JSONObject jsonHero in seen.list)
			{
				seenHeroIntros.Add((int)jsonHero.i);
			}
		}

		tileOwners.Clear();
		JSONObject worlds = json.GetField("Worlds");
		if (worlds != null && worlds.list != null)
		{
			foreach (JSONObject jsonWorld in worlds.list)
			{
				string worldName;
				World world;
				jsonWorld.GetField(out worldName, "World", string.Empty);
				if (Enum.TryParse(worldName, out world))
				{
					ReadTiles(jsonWorld.GetField("Tiles"), GetTileOwners(world));
				}
			}
		}

		knownPlayers.Clear();
		JSONObject players = json.GetField("Players");
		if (players != null && players.list != null)
		{
			foreach (JSONObject jsonPlayer in players.list)
			{
				PlayerData player = new PlayerData(jsonPlayer);
				knownPlayers[player.PlayerID] = player;
			}
		}
	}

	private void SaveValues()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

		JSONObject unlocked = new JSONObject(JSONObject.Type.ARRAY);
		foreach (World world in unlockedWorlds)
		{
			unlocked.Add(world.ToString());
		}
		json.AddField("Unlocked", unlocked);

		JSONObject seen = new JSONObject(JSONObject.Type.ARRAY);
		foreach (int heroId in seenHeroIntros)
		{
			seen.Add(heroId);
		}
		json.AddField("SeenHeroIntros", seen);

		JSONObject worlds = new JSONObject(JSONObject.Type.ARRAY);
		foreach (KeyValuePair<World, Dictionary<GridPoint2, string>> pair in tileOwners)
		{
			JSONObject jsonWorld = new JSONObject(JSONObject.Type.OBJECT);
			jsonWorld.AddField("World", pair.Key.ToString());
			JSONObject tiles = new JSONObject(JSONObject.Type.ARRAY);
			foreach (KeyValuePair<GridPoint2, string> tile in pair.Value)
			{
				JSONObject jsonTile = new JSONObject(JSONObject.Type.OBJECT);
				jsonTile.AddField("x", tile.Key.X);
				jsonTile.AddField("y", tile.Key.Y);
				jsonTile.AddField("owner", tile.Value);
				tiles.Add(jsonTile);
			}
			jsonWorld.AddField("Tiles", tiles);
			worlds.Add(jsonWorld);
		}
		json.AddField("Worlds", worlds);

		JSONObject players = new JSONObject(JSONObject.Type.ARRAY);
		foreach (PlayerData player in knownPlayers.Values)
		{
			players.Add(player.GetPlayerDataJson());
		}
		json.AddField("Players", players);

		ObscuredPrefs.SetString("WorldMapData", json.ToString());
	}

	#endregion Save / Load
}
