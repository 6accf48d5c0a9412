/*
 * Creates the networked units of a match: the local human player's swarm group, the AI bots that
 * fill the room, and attack and effect zones. It also defines the binary formats that carry unit
 * and group data between clients. Spawn positions come from EvaluateSpawnPosition, which rotates a
 * name-sorted list of SpawnPoint-tagged objects by slot and then takes the first point far enough
 * from existing swarm groups. CreatePlayer and CreateBots both pack a UnitValues into bytes and
 * pass it as instantiation data for one SwarmGroup, one active Swarm and three inactive Swarms,
 * plus a TerrorGoat when new heroes are enabled. Bot strength is drawn from weights that are
 * picked by the player's nation level and cached on first use. Each spawned bot is counted per
 * strength, and that count hands out hero ids in order.
 */
using JalraRia.SwarmLogic;
using System;
using System.Collections.Generic;
using System.IO;
using DoozyUI;
using Model.BoidSwarm;
using Model.Interface;
using UnityEngine;
using System.Linq;
using AssetPooling;
using BehaviorDesigner.Runtime;
using Extensions;
using Controller;

/// <summary>
/// Scene singleton reached through Instance. The bot counters and the weighted-random cache live on
/// this component, so they last as long as it does.
/// </summary>
public class UnitCreator : Photon.MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and set to null in OnDisable, so callers must handle null once this
    /// component is disabled.
    /// </summary>
    public static UnitCreator Instance;

    [SerializeField]
    private GameObject FreeBoid;
    [SerializeField]
    private GameObject RangeAttackTargetZonePref;
    [SerializeField]
    private GameObject HeroRangeAttackTargetZonePref;
    [SerializeField]
    private GameObject TeleporterAttackTargetZonePref;
    [SerializeField]
    private GameObject PowerUpBombImpactZonePref;
    [SerializeField]
    private GameObject PoisonCloudPref;
    [SerializeField]
    private GameObject DragonAttackTargetZonePref;
    /// <summary>
    /// AI prefabs chosen by GetAiPrefab: tutorialAi while a tutorial runs, botAi otherwise.
    /// </summary>
    [SerializeField] 
    private GameObject botAi;
    [SerializeField] 
    private GameObject tutorialAi;

    private PhotonPlayer player;

    /// <summary>
    /// Refilled from the scene on every EvaluateSpawnPosition call and then reordered in place, so
    /// its order only has meaning within that call.
    /// </summary>
    private List<GameObject> spawnPoints;

    public List<Mercenary> Mercenaries = new List<Mercenary>(180);

    public delegate void OnUnitCreatedHandler(GameObject unit, UnitValues unitValues, bool putToPool);
    public static event OnUnitCreatedHandler OnUnitCreated;

    public delegate void OnPlayerCreatedHandler(UnitValues unitValues);
    public static event OnPlayerCreatedHandler OnPlayerCreated;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
    }

    /// <summary>
    /// Starting clearance, in world units, between a candidate spawn point and any swarm group.
    /// Each call resets currentMinDistanceToSpawn to this value and lowers it by 10 after every
    /// pass that finds no point.
    /// </summary>
    private float minDistanceToSpawn = 100f;
    private float currentMinDistanceToSpawn;

    /// <summary>
    /// Returns a spawn point for a player slot or a bot index. With no tagged points it returns the
    /// origin. With exactly two points it skips sorting: bots take the first one found and players
    /// the second. Otherwise it sorts the points by name, rotates them by slot, scans every second
    /// entry, and takes the first point clear of all swarm groups.
    /// </summary>
    public Vector3 EvaluateSpawnPosition(int slot, bool isBot)
    {
        spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();

        if (spawnPoints.Count == 0)
        {
            return Vector3.zero;
        }

        //2 players on small map
        if (spawnPoints.Count == 2)
        {
            if (isBot)
                return spawnPoints[0].transform.position;
            return spawnPoints[1].transform.position;
        }

        DebugController.Log("EvaluateSpawnPosition, Used Slot: " + slot + " isBot: " + isBot);
        spawnPoints.Sort(SortByName); // For consistency sort them by name
        // Each step moves the head of the list to its tail, which is a left rotation by slot, plus
        // 8 for bots, modulo the count. With ten points A..J, player slot 2 starts the list at C
        // and bot 0 starts it at I.
        for (int i = 0; i < slot + (isBot ? 8 : 0); i++)
        {
            var p = spawnPoints[0];
            spawnPoints.RemoveAt(0);
            spawnPoints.Add(p);
        }
        //spawnpoints are now sorted 

        List<SwarmGroupController> SwarmGroups = new List<SwarmGroupController>();
        SwarmGroups.AddRange(SwarmsController.Instance.GetAllSwarmGroups());

        //find a spawnpoint that is far enough from all existing groups
        int spawnIndex = 0;
        // Bots scan even indices and players scan odd indices of the rotated list, so a bot and a
        // player do not compete for the same point in one pass. With a single point both scan index 0.
        int offset = isBot || spawnPoints.Count == 1 ? 0 : 1;

        // Continuing the example with ten points, the player tries D, F, H, J, B and bot 0 tries
        // I, A, C, E, G.
        currentMinDistanceToSpawn = minDistanceToSpawn;

        if (SwarmGroups.Count == 0)
        {
            // With no groups, every point qualifies and one is picked at random. Integer
            // Random.Range excludes the upper bound, so any index of the list can come out.
            spawnIndex = UnityEngine.Random.Range(0, spawnPoints.Count);
        }
        else
        {
            var foundPosition = false;

            // Each pass scans the candidates once at the current clearance. A pass without a hit
            // lowers the clearance by 10 (100, 90, 80, ...) and scans again.
            while (!foundPosition)
            {
                for (int index = offset; index < spawnPoints.Count; index += 2)
                {
                    var noSwarmsNear = true;

                    for (int k = 0; k < SwarmGroups.Count; k++)
                    {
                        // Null entries are skipped; with Unity's overloaded equality, destroyed
                        // groups count as null too.
                        if (SwarmGroups[k] == null)
                        {
                            continue;
                        }

                        var groupCenter = SwarmGroups[k].GetGroupCenter();

                        // A group with no active swarms is measured from its pooled swarms
                        // instead. The loop overwrites groupCenter on each item, so the last
                        // pooled swarm's position is the one compared.
                        if (SwarmGroups[k].GetSwarms().Count < 1)
                        {
                            foreach (var swarmControllers in SwarmGroups[k].GetSwarmPool())
                            {
                                groupCenter = swarmControllers.GetSwarmPosition();
                            }
                        }

                        // A single group inside the clearance rules the candidate out, and break
                        // skips the remaining groups.
                        if (Vector3.Distance(spawnPoints[index].transform.position, groupCenter) < currentMinDistanceToSpawn)
                        {
                            noSwarmsNear = false;
                            break;
                        }
                    }

                    if (noSwarmsNear)
                    {
                        foundPosition = true;
                        // This break leaves the candidate scan, and the while condition then ends
                        // the search.
                        spawnIndex = index;
                        break;
                    }
                }

                if (!foundPosition)
                {
                    currentMinDistanceToSpawn -= 10;
                }
            }
        }

        return spawnPoints[spawnIndex].transform.position;
    }

    /// <summary>
    /// With instant false, CreatePlayer runs one second later through Invoke, which finds the
    /// method by its name string. Renaming CreatePlayer therefore breaks the delayed path without a
    /// compile error.
    /// </summary>
    public void StartCreatePlayer(bool instant = false)
    {
        if (instant)
        {
            CreatePlayer();
        }
        else
        {
            Invoke("CreatePlayer", 1f);
        }
    }

    /// <summary>
    /// Uses string.CompareTo, a culture-sensitive comparison that goes character by character, so
    /// "Spawn10" sorts before "Spawn2".
    /// </summary>
    private int SortByName(GameObject go1, GameObject go2)
    {
        return go1.name.CompareTo(go2.name);
    }

    /// <summary>
    /// Spawns the local human player's units over the network. The ContextMenu attribute also makes
    /// it callable from the component's menu in the editor.
    /// </summary>
    [ContextMenu("CreatePlayer")]
    private void CreatePlayer()
    {
        player = PhotonNetwork.player;

        // The selected legion count picks one of three boid sizes: the index is the count minus
        // one, clamped to 0..2. So 1 legion uses entry 0, and 3 or more use entry 2.
        ushort boidsPerSwarmGroup = Balancing.Instance.PlayerLegionToBoidSize[Mathf.Clamp( LegionController.Instance.SelectedLegionCount - 1, 0, 2)];

        // Tutorial steps 0 and 2 replace the balancing size with fixed counts; every other step
        // keeps it.
        if (TutorialController.Instance.IsInTutorial)
        {
            if (TutorialController.Instance.CurrentTutorialStep == 0)
            {
                boidsPerSwarmGroup = 20;
            }
            else if (TutorialController.Instance.CurrentTutorialStep == 2)
            {
                boidsPerSwarmGroup = 40;
            }
        }

        // Defaults used when no UpgradeController exists: Soldier1, with every upgrade flag at 0.
        // The flags are bytes because UnitValues serializes them as single bytes.
        BoidPool.PoolType soldierType = BoidPool.PoolType.Soldier1;
        byte isHasDoubleTroubleUpgrade = 0, isHasHeroicWorkAttitudeUpgrade = 0, isGoatUpgrade = 0, isBallistaUpgrade = 0, isCatapultUpgrade = 0, isTerrorGoatUpgrade = 0;
        if(UpgradeController.Instance!=null)
        {
            soldierType = UpgradeController.Instance.GetSoldierType();

            if(UpgradeController.Instance.HasDoubleTroubleUpgrade())
            {
                isHasDoubleTroubleUpgrade = 1;
            }
            if (UpgradeController.Instance.HasHeroicWorkAttitudeUpgrade())
            {
                isHasHeroicWorkAttitudeUpgrade = 1;
            }
            if (UpgradeController.Instance.HasGoatUpgrade())
            {
                isGoatUpgrade = 1;
            }
            // The dragon upgrade is held in isTerrorGoatUpgrade and sent as HasDragon.
            if (UpgradeController.Instance.HasDragonUpgrade())
            {
                isTerrorGoatUpgrade = 1;
            }

            if (UpgradeController.Instance.HasBallistaUpgrade())
            {
                isBallistaUpgrade = 1;
            }
            if (UpgradeController.Instance.HasCatapultUpgrade())
            {
                isCatapultUpgrade = 1;
            }
        }

        // The local player's network slot drives the rotation in EvaluateSpawnPosition, and false
        // selects the player path.
        Vector3 position = EvaluateSpawnPosition(NetworkController.Instance.UsedSlot,false);

        // HeroID is 0 when the nation has no current hero. AiDifficulty stores the strength that
        // GetAiStrengthOfPlayer maps the nation level to.
        UnitValues unitValues = new UnitValues() {
            OwnerID = player.ID,
            BoidCount = (ushort)boidsPerSwarmGroup,
            PlayerType = (byte)Enums.PlayerType.Human,
            SpawnPosition = Helpers.Vector3ToVector2(position),
            HeroID = Player.Instance.CurrentNation.GetCurrentHero() != null ? (ushort)Player.Instance.CurrentNation.GetCurrentHero().Id : (ushort)0,
            IsActive = 1,
            AiDifficulty = (byte) GetAiStrengthOfPlayer((int)Player.Instance.CurrentNation.Level),

            SoldierUpgrade = (byte)soldierType,
            HasDoubleTrouble = isHasDoubleTroubleUpgrade,
            HasHeroicWorkAttitude = isHasHeroicWorkAttitudeUpgrade,
            HasGoat = isGoatUpgrade,
            HasDragon = isTerrorGoatUpgrade,
            HasBallista = isBallistaUpgrade,
            HasCatapult = isCatapultUpgrade
        };

        // The group and its active swarm each get the same serialized UnitValues as their only
        // instantiation data, in the layout that UnitValues.ReadBytes reads.
        // PhotonNetwork.Instantiate makes both owned by this client.
        PhotonNetwork.Instantiate("SwarmGroup", Vector3.zero, transform.rotation, 0, new object[] {unitValues.WriteBytes()});
        PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] {unitValues.WriteBytes()});

        // Template for the extra swarms: zero boids, no hero and IsActive 0. They share the owner
        // and spawn position of the main swarm, so they belong to the same player.
        UnitValues racialUnitValues = new UnitValues()
        {
            OwnerID = player.ID,
            BoidCount = 0,
            PlayerType = (byte)Enums.PlayerType.Human,
            SpawnPosition = Helpers.Vector3ToVector2(position),
            HeroID = 0,
            IsActive = 0,
        };

        // Three inactive swarms per player, the same number CreateBots makes for each bot.
        for (int i = 0; i < 3; i++)
        {
            PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] {racialUnitValues.WriteBytes()});
        }

        // TerrorGoat is only created when new heroes are enabled, and it receives the inactive
        // template's data.
        if (Balancing.Instance.IsNewHeroesEnabled)
        {
            PhotonNetwork.Instantiate("TerrorGoat", Vector3.zero, transform.rotation, 0, new object[] { racialUnitValues.WriteBytes() });
        }
    }

    /// <summary>
    /// Cache for bot strength selection. InitializeBotAiStrengthWeightedRandom builds it on first
    /// use and never rebuilds it, so the player's nation level at that moment fixes the weights for
    /// the lifetime of this component.
    /// </summary>
    private WeightedRandom.WeightedRandomItem<AiStrength>[] weightedRandomItems;
    private WeightedRandom.WeightedRandom<AiStrength> weightedRandom;

    /// <summary>
    /// Draws a strength by weight and returns a clone of the matching BotDifficulty from balancing.
    /// When the cloned result is null, it returns a VeryHard difficulty with an empty skill set and
    /// zero upgrade ranges instead.
    /// </summary>
    private BotDifficulty GetNextBotDifficulty()
    {
        InitializeBotAiStrengthWeightedRandom();

        var strength = weightedRandom.Next();
        var botDifficulty = GetBotDifficulty(strength).Clone();

        if (botDifficulty == null)
        {
            return new BotDifficulty()
            {
                Strength = AiStrength.VeryHard,
                SkillSet = new AiSkillSet(),
                HeroUpgradeMinMaxLevel = Vector2.zero,
                NationUpgradeMinMaxLevel = Vector2.zero,
            };
        }

        return botDifficulty;
    }

    private void InitializeBotAiStrengthWeightedRandom()
    {
        if (weightedRandom != null)
            return;

        var botAiLevelProbabilities = GetBotAiProbabilitiesForPlayerLevel((int) Player.Instance.CurrentNation.Level);

        weightedRandomItems = new WeightedRandom.WeightedRandomItem<AiStrength>[botAiLevelProbabilities.Length];

        for (int i = 0; i < botAiLevelProbabilities.Length; i++)
        {
            var probability = botAiLevelProbabilities[i];
            // Probabilities become integer weights in hundredths: 0.25 gives 25, and 0.333 rounds
            // to 33.
            int weight = Mathf.RoundToInt(probability.Probability * 100);

            weightedRandomItems[i] = new WeightedRandom.WeightedRandomItem<AiStrength>(probability.Level, weight);
        }

        weightedRandom = new WeightedRandom.WeightedRandom<AiStrength>(weightedRandomItems);
    }

    /// <summary>
    /// Picks the balancing entry for a player level. It walks down from the last PlayerLevels entry
    /// while the player is below that entry's Level, and expects Level to rise with the index. With
    /// levels 1, 5, 10: level 7 stops at index 1, level 3 falls through to index 0, and level 12
    /// keeps index 2.
    /// </summary>
    private BotAiLevelProbability[] GetBotAiProbabilitiesForPlayerLevel(int playerLevel)
    {
        var index = Balancing.Instance.PlayerLevels.Length - 1;
        for (int i = Balancing.Instance.PlayerLevels.Length - 1; i > 0; i--)
        {
            var playerLevelBalancing = Balancing.Instance.PlayerLevels[i];
            if (playerLevel < playerLevelBalancing.Level && i - 1 >= 0)
            {
                index = i - 1;
            }
            else
            {
                break;
            }
        }
        var levelBalancing = Balancing.Instance.PlayerLevels[index];

        return levelBalancing.AvailableAis;
    }

    /// <summary>
    /// Same downward walk as GetBotAiProbabilitiesForPlayerLevel, but keyed on each BotDifficulty's
    /// NationUpgradeMinMaxLevel.x. With rising minimums, the result is the strength of the last
    /// entry whose minimum does not exceed the level, or entry 0 when the level is below them all.
    /// </summary>
    public static AiStrength GetAiStrengthOfPlayer(int playerLevel)
    {
        var index = Balancing.Instance.BotDifficulties.Length - 1;
        for (int i = Balancing.Instance.BotDifficulties.Length - 1; i > 0; i--)
        {
            var level = Balancing.Instance.BotDifficulties[i];
            if (playerLevel < level.NationUpgradeMinMaxLevel.x && i - 1 >= 0)
            {
                index = i - 1;
            }
            else
            {
                break;
            }
        }
        var botDifficultyBalancing = Balancing.Instance.BotDifficulties[index];

        return botDifficultyBalancing.Strength;
    }

    /// <summary>
    /// Returns the first entry with the requested strength, or null when balancing has none.
    /// </summary>
    private BotDifficulty GetBotDifficulty(AiStrength aiStrength)
    {
        return Balancing.Instance.BotDifficulties.FirstOrDefault(aBotDifficulty => aBotDifficulty.Strength == aiStrength);
    }

    /// <summary>
    /// Counts the bots this component has spawned, per strength. The sum of all counts is the index
    /// GetNextRandomHeroId uses into the hero list.
    /// </summary>
    private Dictionary<AiStrength, int> initialSpawnedBots = new Dictionary<AiStrength, int>();

    private int GetNumberOfSpawnedBots()
    {
        return initialSpawnedBots.Values.Sum();
    }

    private void RegisterSpawnedBot(BotDifficulty botDifficulty)
    {
        if (!initialSpawnedBots.ContainsKey(botDifficulty.Strength))
        {
            initialSpawnedBots.Add(botDifficulty.Strength, 1);
        }
        else
        {
            initialSpawnedBots[botDifficulty.Strength]++;
        }
    }

    /// <summary>
    /// Only decrements a strength that is already present. The key stays in the dictionary even
    /// when its count reaches zero.
    /// </summary>
    private void RemoveRegisteredSpawnedBot(BotDifficulty botDifficulty)
    {
        if (initialSpawnedBots.ContainsKey(botDifficulty.Strength))
        {
            initialSpawnedBots[botDifficulty.Strength]--;
        }
    }

    /// <summary>
    /// Runs only on the master client. Spawns count bots as scene objects. A boids value of 0 means
    /// a size is drawn, a heroID of 0 means heroes are picked, and isHasFullUpgrades sets every
    /// upgrade flag to 1.
    /// </summary>
    public void CreateBots(int count, int boids = 0, int heroID = 0, bool isHasFullUpgrades = false)
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        if (count <= 0)
            return;

        // Every HeroIds value starts out as a candidate. The cast of the returned Array to int[]
        // requires the enum's underlying type to be int.
        int[] botHeroId = (int[])Enum.GetValues(typeof(Hero.HeroIds));

        if (!Balancing.Instance.IsNewHeroesEnabled)
        {
            var lst = new List<int>();

            foreach (var hero in botHeroId)
            {
                // The new hero (as GuiHeroMenu names it) is left out unless new heroes are enabled.
                if (hero == (int)Hero.HeroIds.Vikings_Teleporter)
                    continue;

                lst.Add(hero);
            }

            botHeroId = lst.ToArray();
        }

        for (int i = 0; i < count; i++)
        {
            // The loop index i acts as the bot slot, so bot i gets a rotation of i + 8 in
            // EvaluateSpawnPosition.
            Vector3 position = EvaluateSpawnPosition(i, true);

            // Tutorial bots keep a default-constructed BotDifficulty; all other bots get a
            // weighted strength.
            BotDifficulty botDifficulty = new BotDifficulty();
            if (!TutorialController.Instance || !TutorialController.Instance.IsInTutorial)
            {
                botDifficulty = GetNextBotDifficulty();
            }

            // Upgrade levels are drawn as floats from min to max + 1 and then rounded. For
            // example, min 2 and max 4 draws from 2 to 5 and yields a whole number in that span.
            var nationUpgradeLvl = Mathf.RoundToInt(UnityEngine.Random.Range(botDifficulty.NationUpgradeMinMaxLevel.x, botDifficulty.NationUpgradeMinMaxLevel.y + 1));
            var heroUpgradeLvl = Mathf.RoundToInt(UnityEngine.Random.Range(botDifficulty.HeroUpgradeMinMaxLevel.x, botDifficulty.HeroUpgradeMinMaxLevel.y + 1));

            // Registered before HeroID is chosen below, so on a fresh component the first bot sees
            // a count of 1 and takes botHeroId[1].
            RegisterSpawnedBot(botDifficulty);

            // boids is a parameter written back here, so the size drawn for the first bot is
            // reused for every later bot in this call. Integer Random.Range excludes its top
            // value: sizes are 5 to 9 below nation level 15 and 20 to 39 from level 15 up.
            if (boids == 0)
            {
                if (Player.Instance.CurrentNation.Level < 15)
                    boids = UnityEngine.Random.Range(5, 10);
                else
                    boids = UnityEngine.Random.Range(20, 40);
            }

            // OwnerID is a newly allocated network view id rather than a player's ID, which gives
            // each bot its own owner.
            UnitValues unitValues = new UnitValues()
            {
                OwnerID = PhotonNetwork.AllocateViewID(),
                BoidCount = (ushort)boids,
                PlayerType = (byte)Enums.PlayerType.AI,
                SwarmState = (byte)Enums.SwarmState.NoTarget,
                SpawnPosition = Helpers.Vector3ToVector2(position),
                HeroID = (ushort)GetNextRandomHeroId(heroID, botHeroId),
                IsActive = 1,
                AiDifficulty = (byte)botDifficulty.Strength,
                AiHeroUpgradeLevel = (byte)heroUpgradeLvl,
                AiArmyUpgradeLevel = (byte)nationUpgradeLvl,
                HasDoubleTrouble = (byte) (isHasFullUpgrades?1:0),
                HasHeroicWorkAttitude = (byte) (isHasFullUpgrades?1:0),
                HasGoat = (byte) (isHasFullUpgrades?1:0),
                HasDragon = (byte) (isHasFullUpgrades?1:0),
                HasBallista = (byte) (isHasFullUpgrades?1:0),
                HasCatapult = (byte) (isHasFullUpgrades?1:0),
            };


            // Template for the inactive companion swarms; it copies the bot's owner, player type
            // and spawn position.
            UnitValues racialValues = new UnitValues()
            {
                OwnerID = unitValues.OwnerID,
                BoidCount = 0,
                PlayerType = unitValues.PlayerType,
                SpawnPosition = unitValues.SpawnPosition,
                HeroID = 0,
                IsActive = 0,
            };

            // InstantiateSceneObject makes these objects belong to the room rather than to this
            // client. The active Swarm receives the spawn position passed through
            // Vector3ToVector2, while the other objects start at the origin.
            PhotonNetwork.InstantiateSceneObject("SwarmGroup", Vector3.zero, transform.rotation, 0, new object[] {unitValues.WriteBytes()});
            PhotonNetwork.InstantiateSceneObject("Swarm", Helpers.Vector3ToVector2(position), transform.rotation, 0, new object[] {unitValues.WriteBytes()});
            for (int j = 0; j < 3; j++)
            {
                PhotonNetwork.InstantiateSceneObject("Swarm", Vector3.zero, transform.rotation, 0, new object[] {racialValues.WriteBytes()});
            }

            if (Balancing.Instance.IsNewHeroesEnabled)
            {
                PhotonNetwork.InstantiateSceneObject("TerrorGoat", Vector3.zero, transform.rotation, 0, new object[] { racialValues.WriteBytes() });
            }
        }
    }

    /// <summary>
    /// Returns heroID unchanged when it is non-zero, or during a tutorial. Otherwise it hands out
    /// heroes in array order, using the spawned-bot count as the index, and picks a random entry
    /// once the count reaches the array length. With 5 heroes, counts 1 to 4 take entries 1 to 4,
    /// and from count 5 on the pick is random.
    /// </summary>
    private int GetNextRandomHeroId(int heroID, int[] botHeroId)
    {
        if (heroID == 0)
        {
            if (!TutorialController.Instance || !TutorialController.Instance.IsInTutorial)
            {
                if (GetNumberOfSpawnedBots() < botHeroId.Length)
                {
                    return botHeroId[GetNumberOfSpawnedBots()];
                }
                    
                return botHeroId[UnityEngine.Random.Range(0, botHeroId.Length)];
            }
        }

        return heroID;
    }

    /// <summary>
    /// Creates a local, non-networked copy of the FreeBoid prefab with the prefab's rotation and
    /// parents it under this component.
    /// </summary>
    public GameObject CreateFreeBoid(Vector3 pos)
    {
        GameObject freeBoid = (GameObject)Instantiate(FreeBoid, pos, FreeBoid.transform.rotation);
        freeBoid.transform.SetParent(transform);

        return freeBoid;
    }

    /// <summary>
    /// The zone's height is set to 0.05, whatever y the caller passes. Instantiation data is
    /// positional, so the order of this array is what the receiving code on the prefab reads.
    /// </summary>
    public void CreateRangeAttackTargetZone(Vector3 pos, int damage, int energyDmg, float size, float delay, byte rangeAttackUpgradeState,int groupID, Enums.Direction direction)
    {
        pos.y = 0.05f;
        PhotonNetwork.Instantiate(RangeAttackTargetZonePref.name, pos, RangeAttackTargetZonePref.transform.rotation, 0, new object[] { damage, energyDmg, size, delay, rangeAttackUpgradeState, groupID, direction });
        
    }

    /// <summary>
    /// Uses the same height rule. The effect type goes out as a byte, and Direction.Up is always
    /// the last entry.
    /// </summary>
    public void CreateHeroRangeAttackTargetZone(Vector3 pos, int damage, int energyDmg, float size, float delay, Enums.EffectType effectType, bool isFullUpgraded, int groupId)
    {
        pos.y = 0.05f;
        PhotonNetwork.Instantiate(HeroRangeAttackTargetZonePref.name, pos, HeroRangeAttackTargetZonePref.transform.rotation, 0, new object[] { damage, energyDmg, size, delay, (byte)effectType, isFullUpgraded, groupId, Enums.Direction.Up });
    }


    /// <summary>
    /// Uses the same height rule; its data has no direction or upgrade state.
    /// </summary>
    public void CreateTeleporterAttackTargetZone(Vector3 pos, int damage, int energyDmg, float size, float delay, int groupID)
    {
        pos.y = 0.05f;
        PhotonNetwork.Instantiate(TeleporterAttackTargetZonePref.name, pos, TeleporterAttackTargetZonePref.transform.rotation, 0, new object[] { damage, energyDmg, size, delay, groupID });

    }

    /// <summary>
    /// Unlike the other zones, this one keeps the caller's height, and its data starts with the
    /// travel direction and speed.
    /// </summary>
    public void CreateDragonAttackTargetZone(Vector3 pos, Vector3 direction, int damage, float speed, int groupID)
    {
        PhotonNetwork.Instantiate(DragonAttackTargetZonePref.name, pos, DragonAttackTargetZonePref.transform.rotation, 0, new object[] { direction, damage, speed, groupID });
    }

    /// <summary>
    /// Tops the room up to its maximum with bots, assuming 8 players when not in a room. It then
    /// freezes all swarms whether or not any bots were spawned. A full room gives zero or fewer
    /// bots, which CreateBots ignores.
    /// </summary>
    public void FillRoomWithBots()
    {
        int playerCount = 8;

        if (PhotonNetwork.room != null)
        {
            playerCount = PhotonNetwork.room.playerCount;
        }

        int botsNeeded = NetworkController.Instance.GetMaxPlayerInRoom() - playerCount;

        if (SwarmSpawnController.Instance.SpawnBots)
        {
            CreateBots(botsNeeded, 0, 0, false);
        }

        SwarmsController.Instance.FrezzeSwarms(true);
    }

    /// <summary>
    /// Instantiates the AI prefab under the group. Its BehaviorTree becomes the group's main tree
    /// only when AiVision has none yet, so a second call keeps the first tree. SetBotAiReferences
    /// receives the prefab instance and the group's SwarmGroupAIController.
    /// </summary>
    public SwarmGroupAIController PrepareSwarnGroupForBotAi(SwarmGroupController swarmGroupController)
    {
        var go = Instantiate(GetAiPrefab());

        if (go != null)
        {
            go.transform.SetParent(swarmGroupController.transform);
            var behaviorTree = go.GetComponent<BehaviorTree>();
            if (swarmGroupController.AiVision != null)
            {
                if (swarmGroupController.AiVision.MainAiBehaviorTree == null)
                {
                    swarmGroupController.AiVision.MainAiBehaviorTree = behaviorTree;
                }
            }
        }

        // Unity's overloaded null check is used, so a missing or destroyed component is
        // replaced here.
        var swarmGroupAiController = swarmGroupController.GetComponent<SwarmGroupAIController>();
        if (swarmGroupAiController == null)
            swarmGroupAiController = swarmGroupController.gameObject.AddComponent<SwarmGroupAIController>();

        swarmGroupController.SetBotAiReferences(go, swarmGroupAiController);
        return swarmGroupAiController;
    }

    private GameObject GetAiPrefab()
    {
        return TutorialController.Instance != null && TutorialController.Instance.IsInTutorial ? tutorialAi : botAi;
    }

    /// <summary>
    /// Sends bomb damage, energy damage, impact radius and arming time in that order, with the
    /// group id last, and uses the same 0.05 height.
    /// </summary>
    public void CreateBombImpactZone(Vector3 pos, int powerUpBombDamage, int powerUpBombEnergyDamage, float powerUpBombDamageImpactRadius, float powerUpBombTimeTillArmed, int groupID)
    {
        pos.y = 0.05f;
        PhotonNetwork.Instantiate(PowerUpBombImpactZonePref.name, pos, PowerUpBombImpactZonePref.transform.rotation, 0, new object[] { powerUpBombDamage, powerUpBombEnergyDamage, powerUpBombDamageImpactRadius, powerUpBombTimeTillArmed, groupID });
    }

    /// <summary>
    /// Same pattern: the data is damage, energy damage, lifetime, radius, activation time and group
    /// id.
    /// </summary>
    public void CreatePoisonCloudZone(Vector3 pos, int poisonDamage, int poisonEnergyDamage, float lifetime, float radius, float timeToActivate, int groupID)
    {
        pos.y = 0.05f;
        PhotonNetwork.Instantiate(PoisonCloudPref.name, pos, PoisonCloudPref.transform.rotation, 0, new object[] { poisonDamage, poisonEnergyDamage, lifetime, radius, timeToActivate, groupID });
    }
}

/// <summary>
/// Network payload describing one swarm, flattened to bytes for instantiation data. The byte fields
/// hold enum values and 0/1 flags.
/// </summary>
public struct UnitValues
{
    public int OwnerID;
    public int SwarmID;
    public ushort BoidCount;
    public byte Formation;
    public byte SwarmState;
    public Vector2 SpawnPosition;
    public Vector2 SwarmDirection;
    public byte PlayerType;
    public ushort HeroID;
    public byte IsActive;
    public byte AiDifficulty;
    public byte AiHeroUpgradeLevel;
    public byte AiArmyUpgradeLevel;
    public byte SoldierUpgrade;
    public byte HasDoubleTrouble;
    public byte HasHeroicWorkAttitude;
    public byte HasGoat;
    public byte HasDragon;
    public byte HasBallista;
    public byte HasCatapult;

    /// <summary>
    /// Log text that includes only some of the fields.
    /// </summary>
    public override string ToString()
    {
        var s = "swarmID: " + SwarmID + " Position: " + SpawnPosition + " Direction: " + SwarmDirection + " SwarmState: " + SwarmState + " Boids: " + BoidCount + " HeroID: " + HeroID + " IsActive: " + IsActive;
        return s;
    }

    /// <summary>
    /// Writes each field in declaration order: 4 + 4 + 2 + 1 + 1 bytes, four floats (16 bytes),
    /// then PlayerType (1), HeroID (2) and eleven single bytes, 42 in total. That equals the
    /// stream's initial capacity, so GetBuffer returns exactly the written data. Adding a field
    /// means raising that capacity as well.
    /// </summary>
    public byte[] WriteBytes()
    {
        MemoryStream stream = new MemoryStream(42);
        BinaryWriter bw = new BinaryWriter(stream);

        bw.Write(OwnerID);
        bw.Write(SwarmID);
        bw.Write(BoidCount);
        bw.Write(Formation);
        bw.Write(SwarmState);
        bw.Write(SpawnPosition.x);
        bw.Write(SpawnPosition.y);
        bw.Write(SwarmDirection.x);
        bw.Write(SwarmDirection.y);
        bw.Write(PlayerType);
        bw.Write(HeroID);
        bw.Write(IsActive);
        bw.Write(AiDifficulty);
        bw.Write(AiHeroUpgradeLevel);
        bw.Write(AiArmyUpgradeLevel);
        bw.Write(SoldierUpgrade);
        bw.Write(HasDoubleTrouble);
        bw.Write(HasHeroicWorkAttitude);
        bw.Write(HasGoat);
        bw.Write(HasDragon);
        bw.Write(HasBallista);
        bw.Write(HasCatapult);

        return stream.GetBuffer();
    }

    /// <summary>
    /// Must read the fields in exactly the order and sizes that WriteBytes writes them. Any bytes
    /// after the last field are ignored.
    /// </summary>
    public static UnitValues ReadBytes(byte[] bytes)
    {
        var unitValues = new UnitValues();

        MemoryStream stream = new MemoryStream(bytes);
        BinaryReader br = new BinaryReader(stream);

        unitValues.OwnerID = br.ReadInt32();
        unitValues.SwarmID = br.ReadInt32();
        unitValues.BoidCount = br.ReadUInt16();
        unitValues.Formation = br.ReadByte();
        unitValues.SwarmState = br.ReadByte();
        unitValues.SpawnPosition.x = br.ReadSingle();
        unitValues.SpawnPosition.y = br.ReadSingle();
        unitValues.SwarmDirection.x = br.ReadSingle();
        unitValues.SwarmDirection.y = br.ReadSingle();
        unitValues.PlayerType = br.ReadByte();
        unitValues.HeroID = br.ReadUInt16();
        unitValues.IsActive = br.ReadByte();
        unitValues.AiDifficulty = br.ReadByte();
        unitValues.AiHeroUpgradeLevel = br.ReadByte();
        unitValues.AiArmyUpgradeLevel = br.ReadByte();
        unitValues.SoldierUpgrade = br.ReadByte();
        unitValues.HasDoubleTrouble = br.ReadByte();
        unitValues.HasHeroicWorkAttitude = br.ReadByte();
        unitValues.HasGoat = br.ReadByte();
        unitValues.HasDragon = br.ReadByte();
        unitValues.HasBallista = br.ReadByte();
        unitValues.HasCatapult = br.ReadByte();

        return unitValues;
    }
}

/// <summary>
/// A movement request for a whole group: a header followed by one SwarmPackage per swarm.
/// </summary>
public struct GroupPackage
{
    public double Timestamp;
    public byte RequestType;
    public Vector2 TargetPoint;
    public List<SwarmPackage> SwarmPackages;

    public byte[] WriteBytes()
    {
        // The header is 8 (double) + 1 + 4 + 4 + 1 (count) = 18 bytes and each SwarmPackage adds
        // 8, so the capacity matches the written size.
        MemoryStream stream = new MemoryStream(18+8*SwarmPackages.Count);
        BinaryWriter bw = new BinaryWriter(stream);

        bw.Write(Timestamp);
        bw.Write(RequestType);
        bw.Write(TargetPoint.x);
        bw.Write(TargetPoint.y);
        // The swarm count is stored as one byte, and ReadBytes uses it as its loop bound.
        bw.Write((byte)SwarmPackages.Count);
        for (int i = 0; i < SwarmPackages.Count; i++)
        {
            // Each entry writes to the shared writer, so the entries follow the header in list
            // order.
            SwarmPackages[i].WriteBytes(ref bw);
        }

        return stream.GetBuffer();
    }

    public static GroupPackage ReadBytes(byte[] bytes)
    {
        MemoryStream stream = new MemoryStream(bytes);
        BinaryReader br = new BinaryReader(stream);
        var groupPackage = new GroupPackage();

        groupPackage.Timestamp = br.ReadDouble();
        groupPackage.RequestType = br.ReadByte();
        groupPackage.TargetPoint = new Vector2(br.ReadSingle(), br.ReadSingle());
        byte length = br.ReadByte();
        groupPackage.SwarmPackages = new List<SwarmPackage>();
        for (int i = 0; i < length; i++)
        {
            groupPackage.SwarmPackages.Add(SwarmPackage.ReadBytes(ref br));
        }

        return groupPackage;
    }
}

/// <summary>
/// One swarm's entry in a GroupPackage: 4 + 2 + 1 + 1 = 8 bytes.
/// </summary>
public struct SwarmPackage
{
    public int SwarmID;
    public ushort BoidCount;
    public bool SwarmAtTarget;
    
    public byte SubSwarmState;

    /// <summary>
    /// Writes at the writer's current position. The field order must match ReadBytes below.
    /// </summary>
    public void WriteBytes(ref BinaryWriter binaryWriter)
    {
        binaryWriter.Write(SwarmID);
        binaryWriter.Write(BoidCount);
        binaryWriter.Write(SwarmAtTarget);
        binaryWriter.Write(SubSwarmState);
    }

    /// <summary>
    /// Consumes exactly 8 bytes from the reader's current position, which leaves the reader at the
    /// next entry.
    /// </summary>
    public static SwarmPackage ReadBytes(ref BinaryReader binaryReader)
    {
        var swarmPackage = new SwarmPackage();

        swarmPackage.SwarmID = binaryReader.ReadInt32();
        swarmPackage.BoidCount = binaryReader.ReadUInt16();
        swarmPackage.SwarmAtTarget = binaryReader.ReadBoolean();
        swarmPackage.SubSwarmState = binaryReader.ReadByte();

        return swarmPackage;
    }
}
