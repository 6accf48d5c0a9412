/*
 * Populates the room with swarms. Two seconds after enabling, it gathers SpawnPoint-tagged objects
 * and scatters free boids at positions drawn from a random generator seeded by the room's Seed
 * property, so clients with the same seed and bounds draw the same sequence. On the master client,
 * FixedUpdate then tries to add a bot swarm every two to five seconds while bots plus players stay
 * below the room limit. When the player list changes and that sum exceeds the limit, one locally
 * owned bot group is destroyed and dropped from the leaderboard.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

//Class controls the spawning of free boids and bot swarms. The number of free boids can be adjusted with the variable MaxFreeSoldiers.
public class SwarmSpawnController : MonoBehaviour
{
	/// <summary>
	/// Holds whichever instance ran Awake last.
	/// </summary>
	public static SwarmSpawnController Instance;

    public int FreeSoldierCount;

    /// <summary>
    /// Number of free boids placed once, in Init.
    /// </summary>
    public int MaxFreeSoldiers = 496;

    /// <summary>
    /// Checked on each spawn tick; when false, no bot swarm is added, but the timer still advances.
    /// </summary>
    public bool SpawnBots;

    List<GameObject> spawnPoints;

    int spawnPointCount;

    float spawnOffsetFreeBoid;
    /// <summary>
    /// Elapsed-time mark after which the next bot spawn attempt happens; Init resets it to 0, so
    /// the first tick tries at once.
    /// </summary>
    float spawnOffsetOpponent;
    float time;

    /// <summary>
    /// Stays false until Init finds at least one spawn point, which keeps FixedUpdate idle.
    /// </summary>
    bool spawnNewSwarms;

    /// <summary>
    /// Free boid spawn bounds, with x used for the x axis and y for the z axis.
    /// </summary>
    Vector2 environmentDimension;

    System.Random rnd;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        // Invoke looks Init up by its name string, so the method name must stay Init.
        Invoke("Init", 2);

        // Unsubscribed in OnDisable, so a disabled controller ignores room changes.
        NetworkController.OnUpdatePlayersInRoom += OnUpdatePlayersInRoom;
    }

    void OnDisable()
    {
        NetworkController.OnUpdatePlayersInRoom -= OnUpdatePlayersInRoom;
    }

    private void OnUpdatePlayersInRoom(PhotonPlayer[] players)
    {
        if(PhotonNetwork.room == null || PhotonNetwork.playerList == null)
        {
            return;
        }

        // Only one bot group is removed per callback, even if the sum is over the limit by more
        // than one.
        if (GetNumberOfBots() + PhotonNetwork.playerList.Length > NetworkController.Instance.GetMaxPlayerInRoom())
        {
            SwarmGroupController removeGroup = null;
            int viewID = int.MinValue;

            // Picks the locally owned non-player group with the highest view ID. Example: owned
            // bots with IDs 1003 and 1007 mean 1007 is removed.
            foreach (SwarmGroupController player in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (player.photonView.isMine && !player.IsPlayerGroup() && viewID < player.photonView.viewID)
                {
                    viewID = player.photonView.viewID;
                    removeGroup = player;
                }
            }

            if (removeGroup != null)
            {
                // The group's swarms are network-destroyed first, then the group object itself.
                removeGroup.PhotonDestroySwarms();
                PhotonNetwork.Destroy(removeGroup.gameObject);
                LeaderboardController.Instance.RemoveBot(removeGroup.GetComponent<SwarmGroupAIController>().BotPlayer);
            }
        }
    }

    void SpawnFreeBoids(int count)
    {
        // Stays 0 when the room has no Seed property.
        int seed = 0;
        if (PhotonNetwork.room == null)
        {
            return;
        }
        object parsedData;
        PhotonNetwork.room.customProperties.TryGetValue("Seed", out parsedData);
        if (parsedData != null)
        {
            // The seed is stored as a string, parsed as a long and cast to int, so values outside
            // the int range wrap.
            seed = (int)long.Parse((string)parsedData);
        }
        
        rnd = new System.Random(seed);

        for (int i = 0; i < count; ++i)
        {
            SpawnFreeBoid(i);
        }
    }

    void SpawnOpponentSwarm()
    {
        InitSwarm(false);
    }

    void FixedUpdate()
    {
        // Only the master client spawns bots, so each bot is created once for the room.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if(!spawnNewSwarms)
        {
            return;
        }

        // Inside FixedUpdate, Time.deltaTime returns the fixed time step.
        time += Time.deltaTime;
        if (time > spawnOffsetOpponent)
        {
            float random = UnityEngine.Random.Range(2f, 5f);
            // Example: at time 12.0 with a random value of 3.4, the next attempt comes after 15.4.
            spawnOffsetOpponent = time + random;
            if (PhotonNetwork.room != null && GetNumberOfBots() + PhotonNetwork.playerList.Length < NetworkController.Instance.GetMaxPlayerInRoom() && SpawnBots)
            {
                SpawnOpponentSwarm();
            }
        }
    }

    private int GetNumberOfBots()
    {
        int result = 0;
        foreach (SwarmGroupController player in SwarmsController.Instance.GetAllSwarmGroups())
        {
            // Counts non-player groups owned by this client, which on the master client are its
            // bots.
            if(!player.IsPlayerGroup() && player.photonView.isMine)
            {
                result++;
            }
        }
        return result;
    }

    void Init()
    {
        spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();
        spawnPointCount = spawnPoints.Count;

        spawnOffsetFreeBoid = 0;
        spawnOffsetOpponent = 0;

        if (spawnPointCount > 0)
        {
            // With no spawn points found, bots are never spawned, but free boids still are.
            spawnNewSwarms = true;
        }

        // Shrinks each axis by 30, leaving a 15-unit border on every side.
        environmentDimension = EnvironmentController.Instance.GetEnvironmentDimension() - Vector2.one * 30;

        SpawnFreeBoids(MaxFreeSoldiers);
    }

    private void InitSwarm(bool spawnSingle)
    {
        int boidCount;
        if (spawnSingle)
        {
            boidCount = 1;
        }
        else
        {
            // Random.Range with int arguments excludes the upper bound, so a bot swarm gets 20 to
            // 39 boids.
            boidCount = UnityEngine.Random.Range(20, 40);
		}

        UnitCreator.Instance.CreateBots(1, boidCount, 0, false);
    }

    private void SpawnFreeBoid(int count)
    {
        // The x position is bounded by the x dimension and the z position by the y dimension. Example: a 230 by
        // 230 map becomes 200 by 200, giving positions from -100 to 99.
        Vector3 position = new Vector3(rnd.Next((int)-environmentDimension.x / 2, (int)environmentDimension.x / 2), 0, rnd.Next((int)-environmentDimension.y / 2, (int)environmentDimension.y / 2));
        UnitCreator.Instance.CreateFreeBoid(position);
    }
}
