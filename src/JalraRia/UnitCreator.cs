/*
 * Spawns the units of a Photon multiplayer swarm match and defines the byte formats that travel
 * with them. Player creation and bot creation both pick a spawn point with EvaluateSpawnPosition
 * and fill a UnitValues. They then network-instantiate one SwarmGroup, one active Swarm and three
 * inactive Swarms, each carrying UnitValues.WriteBytes() as instantiation data. Bot creation runs
 * only on the master client: it draws a difficulty from a weighted random built once from the
 * balancing tables for the player's level, and keeps a per-strength tally that also sets the order
 * in which bots get heroes. UnitValues, GroupPackage and SwarmPackage serialize with BinaryWriter
 * and read back with BinaryReader in the same field order.
 */
namespace JalraRia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;

    using BehaviorDesigner.Runtime;

    using JalraRia.ActiveSkills;
    using JalraRia.Hero;
    using JalraRia.Pickups;
    using JalraRia.SwarmLogic;
    using JalraRia.Tutorial;

    /// <summary>
    /// Bot-related state lives on the instance: the weighted random and the per-strength tally. A
    /// newly created UnitCreator therefore starts both from scratch.
    /// </summary>
    public class UnitCreator : Photon.MonoBehaviour
    {
        /// <summary>
        /// Starting clearance, in world units, that a spawn point must keep from every swarm group.
        /// EvaluateSpawnPosition lowers it in steps of 10 until some candidate qualifies.
        /// </summary>
        private const float minDistanceToSpawn = 100f;

        /// <summary>
        /// Assigned in Awake and cleared in OnDisable, so it reads null while the component is
        /// disabled.
        /// </summary>
        public static UnitCreator Instance;

        public static event OnUnitCreatedHandler OnUnitCreated;
        public static event OnPlayerCreatedHandler OnPlayerCreated;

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
        [SerializeField]
        private GameObject botAi;
        [SerializeField]
        private GameObject tutorialAi;

        private PhotonPlayer player;

        /// <summary>
        /// Holds the legion count between StartCreatePlayer and CreatePlayerDelayed, because Invoke
        /// by method name cannot pass arguments.
        /// </summary>
        private int pendingLegionCount = 1;

        /// <summary>
        /// Refilled on every EvaluateSpawnPosition call, then sorted and rotated in place. Its
        /// order after a call reflects the last slot used.
        /// </summary>
        private List<GameObject> spawnPoints;

        /// <summary>
        /// Working threshold for the current search. It is reset to minDistanceToSpawn at the start
        /// of every EvaluateSpawnPosition call.
        /// </summary>
        private float currentMinDistanceToSpawn;

        /// <summary>
        /// Built lazily by InitializeBotAiStrengthWeightedRandom and reused afterwards, so the odds
        /// are fixed by the player level at the first bot request.
        /// </summary>
        private WeightedRandomItem<AiStrength>[] weightedRandomItems;
        private WeightedRandom<AiStrength> weightedRandom;

        /// <summary>
        /// Number of bots created per AiStrength. Its sum decides which hero id the next bot gets
        /// in GetNextRandomHeroId.
        /// </summary>
        private Dictionary<AiStrength, int> initialSpawnedBots = new Dictionary<AiStrength, int>();

        public List<Mercenary> Mercenaries = new List<Mercenary>(180);

        public delegate void OnPlayerCreatedHandler(UnitValues unitValues);
        public delegate void OnUnitCreatedHandler(GameObject unit, UnitValues unitValues, bool putToPool);

        private void Awake()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }

        /// <summary>
        /// Returns the origin when there are no tagged spawn points. With exactly two, bots get the
        /// first one found and humans the second. Otherwise the list is sorted by name, rotated by
        /// the slot (plus 8 for bots), and every second point is tested for distance from all swarm
        /// groups. Humans test odd indices and bots even ones.
        /// </summary>
        public Vector3 EvaluateSpawnPosition(int slot, bool isBot)
        {
            this.spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();

            if (this.spawnPoints.Count == 0)
            {
                return Vector3.zero;
            }
            else if (this.spawnPoints.Count == 2)
            {
                if (isBot)
                {
                    return this.spawnPoints[0].transform.position;
                }
                return this.spawnPoints[1].transform.position;
            }

            DebugController.Log("EvaluateSpawnPosition, Used Slot: " + slot + " isBot: " + isBot);

            // Name order makes the rotation below independent of the order in which
            // FindGameObjectsWithTag returns the points.
            this.spawnPoints.Sort(this.SortByName);

            // Rotating left by slot moves point number slot to the front. For points A, B, C, D
            // and human slot 1, the list becomes B, C, D, A, and the search tests index 1 (C),
            // then index 3 (A). A bot at slot 0 rotates 8 times, which for four points restores A,
            // B, C, D.
            for (int i = 0; i < slot + (!isBot ? 0 : 8); i++)
            {
                var temp = this.spawnPoints[0];
                this.spawnPoints.RemoveAt(0);
                this.spawnPoints.Add(temp);
            }

            List<SwarmGroupController> swarmGroups = new List<SwarmGroupController>();
            swarmGroups.AddRange(SwarmsController.Instance.GetAllSwarmGroups());

            List<float> distances = new List<float>();

            int FoundSpawnPoint = 0;

            // Bots start at index 0 and humans at index 1, stepping by 2 below. With a single
            // point, humans also start at 0 so the loop still has a candidate.
            int startSearchIndex = isBot || spawnPoints.Count < 2 ? 0 : 1;
            this.currentMinDistanceToSpawn = minDistanceToSpawn;

            // With no swarm groups yet, any point may be picked at random, ignoring the even/odd
            // split.
            if (swarmGroups.Count == 0)
            {
                FoundSpawnPoint = UnityEngine.Random.Range(0, spawnPoints.Count);
            }
            else
            {
                bool foundSpawnPoint = false;

                // Each full pass that finds no valid point lowers the threshold by 10 (100, 90,
                // 80, ...). Once it reaches 0 or below, no distance can be smaller, so the next
                // pass accepts its first candidate.
                while (foundSpawnPoint == false)
                {
                    for (int i = startSearchIndex; i < spawnPoints.Count; i += 2)
                    {
                        bool valid = true;

                        for (int j = 0; j < swarmGroups.Count; j++)
                        {
                            // Null entries never block a point.
                            if (swarmGroups[j] == null)
                            {
                                continue;
                            }

                            Vector3 swarmGroupPosition = swarmGroups[j].GetGroupCenter();
                            // A group with no active swarms is measured from the last swarm in its
                            // pool, because the loop overwrites the position on each pass. An
                            // empty pool leaves the group center in place.
                            if (swarmGroups[j].GetSwarms().Count < 1)
                            {
                                foreach (var swarmController in swarmGroups[j].GetSwarmPool())
                                {
                                    swarmGroupPosition = swarmController.GetSwarmPosition();
                                }
                            }

                            // The comparison is strict, so a point exactly at the threshold
                            // distance is still valid.
                            if (Vector3.Distance(spawnPoints[i].transform.position, swarmGroupPosition) < currentMinDistanceToSpawn)
                            {
                                valid = false;
                                break;
                            }
                        }

                        // The first candidate in rotated order that clears every group wins. Later
                        // candidates are not compared for a better distance.
                        if (valid)
                        {
                            foundSpawnPoint = true;
                            FoundSpawnPoint = i;
                            break;
                        }
                    }

                    if (!foundSpawnPoint)
                    {
                        // No spawnpoint found with the current minimum distance, so decrease min distance value.
                        currentMinDistanceToSpawn -= 10;
                    }
                }
            }

            return spawnPoints[FoundSpawnPoint].transform.position;
        }

        /// <summary>
        /// With instant false, creation happens one second later. Calling again before that fires
        /// overwrites pendingLegionCount and schedules a second creation, and both use the latest
        /// count.
        /// </summary>
        public void StartCreatePlayer(bool instant = false, int legionCount = 1)
        {
            if (instant)
            {
                this.CreatePlayer(legionCount);
            }
            else
            {
                this.pendingLegionCount = legionCount;
                // This string must match the method name CreatePlayerDelayed, because Invoke looks
                // the method up by name.
                this.Invoke("CreatePlayerDelayed", 1f);
            }
        }

        private void CreatePlayerDelayed()
        {
            this.CreatePlayer(this.pendingLegionCount);
        }

        /// <summary>
        /// Comparison for List.Sort using culture-sensitive string.CompareTo, so a name like
        /// "Spawn10" sorts before "Spawn2".
        /// </summary>
        private int SortByName(GameObject go1, GameObject go2)
        {
            return go1.name.CompareTo(go2.name);
        }

        /// <summary>
        /// Network-instantiates the local player's first legion: a SwarmGroup and an active Swarm
        /// sharing the same values, then three inactive Swarms with zero boids and no hero. The
        /// context menu entry runs it with legionCount 1.
        /// </summary>
        [ContextMenu("CreatePlayer")]
        private void CreatePlayer(int legionCount = 1)
        {
            this.player = PhotonNetwork.player;

            // The legion count is clamped to table indices 0..2. One legion reads entry 0, three
            // or more read entry 2, and zero or a negative count reads entry 0.
            ushort swarmSize = Balancing.Instance.PlayerLegionToBoidSize[Mathf.Clamp(legionCount - 1, 0, 2)];
            // The tutorial replaces the table value with a fixed 20 boids.
            if (TutorialController.Instance.IsInTutorial)
            {
                swarmSize = 20;
            }
            BoidPool.PoolType soldierType = BoidPool.PoolType.Soldier1;

            List<int> activeCards = SkillCardController.Instance.GetCurrentSelectedSkillIds();

            // Humans search the odd-indexed points, rotated by their network slot.
            Vector3 spawnPos = this.EvaluateSpawnPosition(NetworkController.Instance.UsedSlot, false);

            Hero.Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
            // AiDifficulty here is the strength bracket that matches the player's level. HeroID
            // and HeroSkillId fall back to 0 when no hero is selected.
            UnitValues unitValues = new UnitValues
            {
                OwnerID = this.player.ID,
                BoidCount = swarmSize,
                PlayerType = (byte)Enums.PlayerType.Human,
                SpawnPosition = Helpers.Vector3ToVector2(spawnPos),
                HeroID = ((hero == null) ? (ushort)0 : (ushort)hero.Id),
                IsActive = 1,
                AiDifficulty = (byte)GetAiStrengthOfPlayer((int)Level.PlayerLevel),
                SoldierUpgrade = (byte)soldierType,
                HeroSkillId = ((hero == null) ? (ushort)0 : (ushort)hero.GetActiveHeroSkillDataId()),
                SkillIds = activeCards
            };

            // Spawn the first swarmgroup owned by this player, and marked it as active.
            PhotonNetwork.Instantiate("SwarmGroup", Vector3.zero, transform.rotation, 0, new object[] { unitValues.WriteBytes() } );
            // The group and the active swarm both get the same serialized values as Photon
            // instantiation data, in the layout UnitValues.ReadBytes parses.
            PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] { unitValues.WriteBytes() });

            // Template for the spare swarms: IsActive 0, BoidCount 0 and HeroID 0, with the active
            // swarm's owner, spawn position and skill ids.
            UnitValues groupData = new UnitValues
            {
                OwnerID = this.player.ID,
                BoidCount = 0,
                PlayerType = (byte)Enums.PlayerType.Human,
                SpawnPosition = Helpers.Vector3ToVector2(spawnPos),
                HeroID = 0,
                IsActive = 0,
                SkillIds = activeCards
            };

            int extraInactiveSwarms = 3;
            for (int i = 0; i < extraInactiveSwarms; i++)
            {
                PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] { groupData.WriteBytes() });
            }
        }

        /// <summary>
        /// Easy throughout the tutorial, otherwise a weighted random draw. The matching table entry
        /// is returned as its Clone(), not the table object itself.
        /// </summary>
        private BotDifficulty GetNextBotDifficulty()
        {
            this.InitializeBotAiStrengthWeightedRandom();

            AiStrength chosenDifficulty;
            if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
            {
                chosenDifficulty = AiStrength.Easy;
            }
            else
            {
                chosenDifficulty = this.weightedRandom.Next();
            }

            BotDifficulty foundDifficulty = this.GetBotDifficulty(chosenDifficulty);
            BotDifficulty botDifficulty = foundDifficulty != null ? foundDifficulty.Clone() : null;
            if (botDifficulty == null)
            {
                // Fallback when no table entry has the drawn strength. With both ranges at zero,
                // CreateBots draws upgrade levels of 0 or 1 for such a bot.
                var veryHardBotDifficulty = new BotDifficulty();
                veryHardBotDifficulty.Strength = AiStrength.VeryHard;
                veryHardBotDifficulty.SkillSet = new AiSkillSet();
                veryHardBotDifficulty.HeroUpgradeMinMaxLevel = Vector2.zero;
                veryHardBotDifficulty.NationUpgradeMinMaxLevel = Vector2.zero;
                return veryHardBotDifficulty;
            }

            return botDifficulty;
        }

        /// <summary>
        /// Builds only once per instance; later calls return as soon as weightedRandom exists.
        /// </summary>
        private void InitializeBotAiStrengthWeightedRandom()
        {
            if (this.weightedRandom != null)
            {
                return;
            }

            var elements = this.GetBotAiProbabilitiesForPlayerLevel((int)Level.PlayerLevel);
            this.weightedRandomItems = new WeightedRandomItem<AiStrength>[elements.Length];
            for (int i = 0; i < elements.Length; ++i)
            {
                var element = elements[i];
                // Probabilities become integer weights by scaling to percent and rounding, so 0.25
                // gives 25 and 0.333 gives 33.
                var weight = Mathf.RoundToInt(element.Probability * 100);
                this.weightedRandomItems[i] = new WeightedRandomItem<AiStrength>(((element).Level), weight);
            }
            this.weightedRandom = new WeightedRandom<AiStrength>(this.weightedRandomItems);
        }

        /// <summary>
        /// Returns AvailableAis of the last PlayerLevels entry whose Level does not exceed
        /// playerLevel, walking down from the top. With levels 1, 5 and 10, level 12 stops at once
        /// on the entry for 10. Level 7 passes 10 and stops at 5. Level 0 falls through to entry 0,
        /// which also covers any level below the lowest. The walk relies on ascending Level order.
        /// </summary>
        private BotAiLevelProbability[] GetBotAiProbabilitiesForPlayerLevel(int playerLevel)
        {
            // Check the interval: levels[n - 1].Level < playerLevel < levels[n].Level.
            int index = Balancing.Instance.PlayerLevels.Length - 1;
            for (int i = Balancing.Instance.PlayerLevels.Length - 1; i > 0; --i)
            {
                var current = Balancing.Instance.PlayerLevels[i];
                if (playerLevel < current.Level && i - 1 >= 0) // If the player level is below the current, it means it is within the interval [current - 1, current].
                {
                    index = i - 1;
                }
                else
                {
                    break;
                }
            }

            return Balancing.Instance.PlayerLevels[index].AvailableAis;
        }

        /// <summary>
        /// Same downward walk, but over BotDifficulties, comparing against the lower bound x of
        /// each NationUpgradeMinMaxLevel. The result is the Strength of the last entry whose
        /// minimum is at or below playerLevel, or of entry 0 when the level is below every minimum.
        /// </summary>
        public static AiStrength GetAiStrengthOfPlayer(int playerLevel)
        {
            int index = Balancing.Instance.BotDifficulties.Length - 1;
            for (int i = Balancing.Instance.BotDifficulties.Length - 1; i > 0; --i)
            {
                var current = Balancing.Instance.BotDifficulties[i];
                if (playerLevel < current.NationUpgradeMinMaxLevel.x && i - 1 >= 0) // If the player level is below the current min, it means it is within the interval [current - 1, current].
                {
                    index = i - 1;
                }
                else
                {
                    break;
                }
            }

            return Balancing.Instance.BotDifficulties[index].Strength;
        }

        /// <summary>
        /// Returns null when no entry matches; GetNextBotDifficulty handles that case.
        /// </summary>
        private BotDifficulty GetBotDifficulty(AiStrength aiStrength)
        {
            return Balancing.Instance.BotDifficulties.FirstOrDefault(aBotDifficulty => aBotDifficulty.Strength == aiStrength);
        }

        /// <summary>
        /// Total bots registered across all strengths since this instance was created.
        /// </summary>
        private int GetNumberOfSpawnedBots()
        {
            return this.initialSpawnedBots.Values.Sum();
        }

        /// <summary>
        /// Called once per bot in CreateBots, before the hero is chosen.
        /// </summary>
        private void RegisterSpawnedBot(BotDifficulty botDifficulty)
        {
            if (!this.initialSpawnedBots.ContainsKey(botDifficulty.Strength))
            {
                this.initialSpawnedBots.Add(botDifficulty.Strength, 1);
            }
            else
            {
                this.initialSpawnedBots[botDifficulty.Strength]++;
            }
        }

        /// <summary>
        /// Only strengths already in the tally are decremented; an unregistered strength is
        /// ignored.
        /// </summary>
        private void RemoveRegisteredSpawnedBot(BotDifficulty botDifficulty)
        {
            if (this.initialSpawnedBots.ContainsKey(botDifficulty.Strength))
            {
                this.initialSpawnedBots[botDifficulty.Strength]--;
            }
        }

        /// <summary>
        /// Spawns count bots, each as a room-owned SwarmGroup, one active Swarm at its spawn point
        /// and three inactive Swarms. A nonzero boids or heroID, or a full pair of skill ids,
        /// overrides the per-bot defaults. Non-master clients and a count of zero or less return at
        /// once.
        /// </summary>
        public void CreateBots(int count, Vector3 botSpawnPosition, int boids = 0, int heroID = 0, int skillId1 = -1, int skillId2 = -1)
        {
            if (!PhotonNetwork.isMasterClient)
            {
                return;
            }
            if (count <= 0)
            {
                return;
            }

            // Bot heroes come from every HeroIds value, minus Hero_New unless balancing enables
            // new heroes.
            int[] botHeroId = (int[])Enum.GetValues(typeof(Hero.Hero.HeroIds));

            if (!Balancing.Instance.IsNewHeroesEnabled)
            {
                var tempHeroId = new List<int>();
                foreach (var id in botHeroId)
                {
                    if (id != (int)Hero.Hero.HeroIds.Hero_New)
                        tempHeroId.Add(id);
                }
                botHeroId = tempHeroId.ToArray();
            }

            for (int i = 0; i < count; i++)
            {
                // The loop index is the slot, offset by 8 inside EvaluateSpawnPosition, so
                // successive bots search from successive rotations.
                Vector3 spawnPos = this.EvaluateSpawnPosition(i, true);
                if (TutorialController.Instance.IsInTutorial)
                {
                    if (TutorialController.Instance.CurrentDialogIndex == 7)
                    {
                        // Spawn the bot out of sight on a weird position for the dialog.
                        spawnPos = Vector3.zero + new Vector3(100, 0, 0);
                    }
                    else if (TutorialController.Instance.CurrentTutorialStep == 0) // Tutorial Bot
                    {
                        spawnPos = botSpawnPosition;
                    }
                }

                var nextBotDifficulty = this.GetNextBotDifficulty();
                // Float Random.Range includes both ends. A range of 2 to 4 therefore samples 2.0
                // to 5.0, which rounds to an integer from 2 to 5.
                var nationUpgradeLevel = Mathf.RoundToInt(UnityEngine.Random.Range(nextBotDifficulty.NationUpgradeMinMaxLevel.x, nextBotDifficulty.NationUpgradeMinMaxLevel.y + 1));
                var heroUpgradeLevel = Mathf.RoundToInt(UnityEngine.Random.Range(nextBotDifficulty.HeroUpgradeMinMaxLevel.x, nextBotDifficulty.HeroUpgradeMinMaxLevel.y + 1));
                // Registering before GetNextRandomHeroId means the tally already counts this bot.
                // Starting from an empty tally, the first bot gets botHeroId[1], the second
                // botHeroId[2], and so on.
                this.RegisterSpawnedBot(nextBotDifficulty);

                // Once replaced by the table default, boids stays nonzero for the rest of this
                // call.
                if (boids == 0)
                {
                    boids = Balancing.Instance.PlayerLegionToBoidSize[0];
                }

                var usedSkillCards = SkillCardController.Instance.GetRandomBotsSkillsIds();
                // Only a full pair replaces the random bot skills; a single given id is ignored.
                if (skillId1 != -1 && skillId2 != -1)
                {
                    usedSkillCards.Clear();
                    usedSkillCards.Add(skillId1);
                    usedSkillCards.Add(skillId2);
                }

                var bot = Player.Instance.CurrentNation.GetHeroByID(this.GetNextRandomHeroId(heroID, botHeroId));

                // OwnerID is a freshly allocated Photon view id, giving each bot its own id. The
                // hero skill depends on a star count derived from the bot's strength.
                UnitValues unitValues = new UnitValues
                {
                    OwnerID = PhotonNetwork.AllocateViewID(),
                    BoidCount = (ushort)boids,
                    PlayerType = (byte)Enums.PlayerType.AI,
                    SwarmState = (byte)Enums.SwarmState.ChoosingAction,
                    SpawnPosition = Helpers.Vector3ToVector2(spawnPos),
                    HeroID = ((bot == null) ? (ushort)0 : (ushort)bot.Id),
                    IsActive = 1,
                    AiDifficulty = (byte)nextBotDifficulty.Strength,
                    AiHeroUpgradeLevel = (byte)heroUpgradeLevel,
                    AiArmyUpgradeLevel = (byte)nationUpgradeLevel,
                    HeroSkillId = ((bot == null) ? (ushort)0 : (ushort)SkillCardController.Instance.GetHeroSkillDataByHeroId(bot.Id, GetBotHeroStarsFromAiStrength(nextBotDifficulty.Strength)).ID),
                    SkillIds = usedSkillCards
                };

                UnitValues groupData = new UnitValues
                {
                    OwnerID = unitValues.OwnerID,
                    BoidCount = 0,
                    PlayerType = unitValues.PlayerType,
                    SpawnPosition = unitValues.SpawnPosition,
                    HeroID = 0,
                    IsActive = 0,
                    SkillIds = usedSkillCards
                };

                // InstantiateSceneObject makes these objects belong to the room rather than to the
                // creating client, unlike the player's objects.
                PhotonNetwork.InstantiateSceneObject("SwarmGroup", Vector3.zero, transform.rotation, 0, new object[] { unitValues.WriteBytes() });
                // Unlike the player path, the active bot swarm is placed at its spawn position,
                // passed through Helpers.Vector3ToVector2, rather than at the origin.
                PhotonNetwork.InstantiateSceneObject("Swarm", Helpers.Vector3ToVector2(spawnPos), transform.rotation, 0, new object[] { unitValues.WriteBytes() });

                int extraInactiveSwarms = 3;
                for (int j = 0; j < extraInactiveSwarms; j++)
                {
                    PhotonNetwork.InstantiateSceneObject("Swarm", Vector3.zero, transform.rotation, 0, new object[] { groupData.WriteBytes() });
                }
            }
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so Easy yields 1 or 2 stars and Hard 2 or
        /// 3. Unlisted strengths get 1.
        /// </summary>
        private int GetBotHeroStarsFromAiStrength(AiStrength aiStrength)
        {
            switch (aiStrength)
            {
                case AiStrength.VeryEasy:
                    return 1;
                case AiStrength.Easy:
                    return UnityEngine.Random.Range(1, 3);
                case AiStrength.Medium:
                    return 2;
                case AiStrength.Hard:
                    return UnityEngine.Random.Range(2, 4);
                case AiStrength.VeryHard:
                    return 3;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// A nonzero heroID is returned unchanged. For 0 outside the tutorial, bots take heroes in
        /// array order by the tally, then pick at random once the tally reaches the array length.
        /// Inside the tutorial, 0 is returned.
        /// </summary>
        private int GetNextRandomHeroId(int heroID, int[] botHeroId)
        {
            if (heroID == 0)
            {
                if (TutorialController.Instance == null || !TutorialController.Instance.IsInTutorial)
                {
                    if (GetNumberOfSpawnedBots() < botHeroId.Length)
                    {
                        return botHeroId[this.GetNumberOfSpawnedBots()];
                    }
                    return botHeroId[UnityEngine.Random.Range(0, botHeroId.Length)];
                }
            }
            return heroID;
        }

        /// <summary>
        /// Local Instantiate, not networked, parented under this creator and keeping the prefab's
        /// rotation.
        /// </summary>
        public GameObject CreateFreeBoid(Vector3 pos)
        {
            var go = (GameObject)Instantiate(FreeBoid, pos, FreeBoid.transform.rotation);
            go.transform.SetParent(this.transform);
            return go;
        }

        /// <summary>
        /// The zone methods lift y to 0.05 and send their parameters as the Photon instantiation
        /// data array in a fixed order. Reordering the array changes what each created instance
        /// finds at each index.
        /// </summary>
        public void CreateRangeAttackTargetZone(Vector3 pos, int damage, float size, float delay, byte rangeAttackUpgradeState, int groupID, Enums.Direction direction)
        {
            pos.y = 0.05f;
            PhotonNetwork.Instantiate(RangeAttackTargetZonePref.name, pos, RangeAttackTargetZonePref.transform.rotation, 0, new object[] { damage, size, delay, rangeAttackUpgradeState, groupID, direction });
        }
        public void CreateHeroRangeAttackTargetZone(Vector3 pos, int damage, float size, float delay, Enums.EffectType effectType, bool isFullUpgraded, int groupId)
        {
            pos.y = 0.05f;
            // The effect type travels as a byte, and the direction is always Up.
            PhotonNetwork.Instantiate(HeroRangeAttackTargetZonePref.name, pos, HeroRangeAttackTargetZonePref.transform.rotation, 0, new object[] { damage, size, delay, (byte)effectType, isFullUpgraded, groupId, Enums.Direction.Up });
        }
        public void CreateTeleporterAttackTargetZone(Vector3 pos, int damage, float size, float delay, int groupID)
        {
            pos.y = 0.05f;
            PhotonNetwork.Instantiate(TeleporterAttackTargetZonePref.name, pos, TeleporterAttackTargetZonePref.transform.rotation, 0, new object[] { damage, size, delay, groupID });
        }

        public void CreateDragonAttackTargetZone(Vector3 pos, Vector3 direction, int damage, float speed, int groupID)
        {
            // Keeps the caller's y and sends the travel direction first in the data array.
            PhotonNetwork.Instantiate(DragonAttackTargetZonePref.name, pos, DragonAttackTargetZonePref.transform.rotation, 0, new object[] { direction, damage, speed, groupID });
        }

        /// <summary>
        /// Tops the room up to its maximum with bots, then freezes all swarms either way. Without a
        /// room it assumes 8 players are already inside. A full room gives a count of 0, which
        /// CreateBots ignores.
        /// </summary>
        public void FillRoomWithBots()
        {
            int alreadyInside = 8;

            if (PhotonNetwork.room != null)
            {
                alreadyInside = PhotonNetwork.room.PlayerCount;
            }

            int count = NetworkController.Instance.GetMaxPlayerInRoom() - alreadyInside;

            if (SwarmSpawnController.Instance.SpawnBots)
                this.CreateBots(count, Vector3.zero);

            //Freeze until everything is spawned and setup
            SwarmsController.Instance.FrezzeSwarms(true);
        }

        /// <summary>
        /// Tutorial steps below 6 use the tutorial AI prefab; later steps, or no tutorial
        /// controller, use the normal bot AI.
        /// </summary>
        private GameObject GetAiPrefab()
        {
            return TutorialController.Instance != null && TutorialController.Instance.CurrentTutorialStep < 6 ? tutorialAi : botAi;
        }

        /// <summary>
        /// Attaches a fresh AI prefab instance under the group. Its BehaviorTree becomes the main
        /// tree only when the group's AiVision has none yet. An existing SwarmGroupAIController is
        /// reused, or one is added, before both are handed to the group.
        /// </summary>
        public SwarmGroupAIController PrepareSwarnGroupForBotAi(SwarmGroupController swarmGroupController)
        {
            GameObject botAiInstance = Instantiate(this.GetAiPrefab());
            if (botAiInstance != null)
            {
                botAiInstance.transform.SetParent(swarmGroupController.transform);
                var behaviorTree = botAiInstance.GetComponent<BehaviorTree>();
                if (swarmGroupController.AiVision != null && swarmGroupController.AiVision.MainAiBehaviorTree == null)
                {
                    swarmGroupController.AiVision.MainAiBehaviorTree = behaviorTree;
                }
            }
            SwarmGroupAIController swarmGroupAiController = swarmGroupController.GetComponent<SwarmGroupAIController>();
            if (swarmGroupAiController == null)
                swarmGroupAiController = swarmGroupController.gameObject.AddComponent<SwarmGroupAIController>();
            swarmGroupController.SetBotAiReferences(botAiInstance, swarmGroupAiController);
            return swarmGroupAiController;
        }

        public void CreateBombImpactZone(Vector3 pos, int powerUpBombDamage, float powerUpBombDamageImpactRadius, float powerUpBombTimeTillArmed, int groupID)
        {
            pos.y = 0.05f;
            PhotonNetwork.Instantiate(PowerUpBombImpactZonePref.name, pos, PowerUpBombImpactZonePref.transform.rotation, 0, new object[] { powerUpBombDamage, powerUpBombDamageImpactRadius, powerUpBombTimeTillArmed, groupID });
        }

        public void CreatePoisonCloudZone(Vector3 pos, int poisonDamage, float lifetime, float radius, float timeToActivate, int groupID)
        {
            pos.y = 0.05f;
            PhotonNetwork.Instantiate(PoisonCloudPref.name, pos, PoisonCloudPref.transform.rotation, 0, new object[] { poisonDamage, lifetime, radius, timeToActivate, groupID });
        }

        public void CreateTerrorGoat(int swarmGroupId)
        {
            PhotonNetwork.Instantiate("TerrorGoat", Vector3.zero, transform.rotation, 0, new object[] { swarmGroupId });
        }
    }

    /// <summary>
    /// WriteBytes and ReadBytes must visit the fields in the same order and with the same types;
    /// otherwise every later field shifts.
    /// </summary>
    public struct UnitValues
    {
        public int OwnerID; // Can be used as final ID for swarms
        public int SwarmID; // Specific syncing of boids only
        public ushort BoidCount;
        public byte Formation;
        public byte SwarmState;
        public Vector2 SpawnPosition;
        public Vector2 SwarmDirection;
        public byte PlayerType; // Human or AI
        public ushort HeroID;
        public byte IsActive;

        // AI State
        public byte AiDifficulty;
        public byte AiHeroUpgradeLevel;
        public byte AiArmyUpgradeLevel;

        public byte SoldierUpgrade;
        public byte ShieldCount;
        public ushort HeroSkillId;
        public List<int> SkillIds;

        /// <summary>
        /// Debug text only; it leaves out the owner, AI and skill fields.
        /// </summary>
        public override string ToString()
        {
            string debugString = "swarmID: " + this.SwarmID + " Position: " + this.SpawnPosition + " Direction: " + this.SwarmDirection + " SwarmState: " + this.SwarmState + " Boids: " + this.BoidCount + " HeroID: " + this.HeroID + " IsActive: " + this.IsActive;
            return debugString;
        }

        public byte[] WriteBytes()
        {
            // Initial capacity only. The fixed fields take 39 bytes and each skill id adds 4, so
            // 47 fits two skills; the stream grows if more are written.
            MemoryStream memoryStream = new MemoryStream(47);
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

            binaryWriter.Write(OwnerID);
            binaryWriter.Write(SwarmID);
            binaryWriter.Write(BoidCount);
            binaryWriter.Write(Formation);
            binaryWriter.Write(SwarmState);
            binaryWriter.Write(SpawnPosition.x);
            binaryWriter.Write(SpawnPosition.y);
            binaryWriter.Write(SwarmDirection.x);
            binaryWriter.Write(SwarmDirection.y);
            binaryWriter.Write(PlayerType);
            binaryWriter.Write(HeroID);
            binaryWriter.Write(IsActive);
            binaryWriter.Write(AiDifficulty);
            binaryWriter.Write(AiHeroUpgradeLevel);
            binaryWriter.Write(AiArmyUpgradeLevel);
            binaryWriter.Write(SoldierUpgrade);
            binaryWriter.Write(ShieldCount);
            binaryWriter.Write(HeroSkillId);

            // SkillIds must be non-null, since foreach over null throws. The number of ids is not
            // written.
            foreach (var SkillId in SkillIds)
            {
                binaryWriter.Write(SkillId);
            }

            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // bytes actually written.
            return memoryStream.GetBuffer();
        }

        public static UnitValues ReadBytes(byte[] bytes)
        {
            UnitValues unitValues = new UnitValues();
            MemoryStream memoryStream = new MemoryStream(bytes);
            BinaryReader binaryReader = new BinaryReader(memoryStream);

            unitValues.OwnerID = binaryReader.ReadInt32();
            unitValues.SwarmID = binaryReader.ReadInt32();
            unitValues.BoidCount = binaryReader.ReadUInt16();
            unitValues.Formation = binaryReader.ReadByte();
            unitValues.SwarmState = binaryReader.ReadByte();
            unitValues.SpawnPosition.x = binaryReader.ReadSingle();
            unitValues.SpawnPosition.y = binaryReader.ReadSingle();
            unitValues.SwarmDirection.x = binaryReader.ReadSingle();
            unitValues.SwarmDirection.y = binaryReader.ReadSingle();
            unitValues.PlayerType = binaryReader.ReadByte();
            unitValues.HeroID = binaryReader.ReadUInt16();
            unitValues.IsActive = binaryReader.ReadByte();
            unitValues.AiDifficulty = binaryReader.ReadByte();
            unitValues.AiHeroUpgradeLevel = binaryReader.ReadByte();
            unitValues.AiArmyUpgradeLevel = binaryReader.ReadByte();
            unitValues.SoldierUpgrade = binaryReader.ReadByte();
            unitValues.ShieldCount = binaryReader.ReadByte();
            unitValues.HeroSkillId = binaryReader.ReadUInt16();

            unitValues.SkillIds = new List<int>();
            // Reads exactly MaxActiveSkills ids, because no count precedes them. Fewer bytes make
            // ReadInt32 throw EndOfStreamException.
            for (int i = 0; i < Balancing.Instance.MaxActiveSkills; i++) // Maximum amount of skills!
            {
                unitValues.SkillIds.Add(binaryReader.ReadInt32());
            }

            return unitValues;
        }
    }

    /// <summary>
    /// Serialized as a fixed header, a one-byte swarm count, and one SwarmPackage per swarm.
    /// </summary>
    public struct GroupPackage
    {
        public double Timestamp;
        public byte RequestType;
        public Vector2 TargetPoint;
        public int PotionId;
        public List<SwarmPackage> SwarmPackages;

        public byte[] WriteBytes()
        {
            // The 21 bytes cover timestamp (8), request type (1), target point (8) and potion id
            // (4), and each SwarmPackage takes 9. This is only a starting size.
            MemoryStream memoryStream = new MemoryStream(21 + (SwarmPackages.Count * 9));
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

            binaryWriter.Write(Timestamp);
            binaryWriter.Write(RequestType);
            binaryWriter.Write(TargetPoint.x);
            binaryWriter.Write(TargetPoint.y);
            binaryWriter.Write(PotionId);

            // The cast to byte limits the count to 255. A list of 256 would be written as 0 while
            // all 256 bodies still follow.
            binaryWriter.Write((byte)SwarmPackages.Count);

            for (int i = 0; i < SwarmPackages.Count; i++)
            {
                SwarmPackages[i].WriteBytes(ref binaryWriter);
            }

            return memoryStream.GetBuffer();
        }

        public static GroupPackage ReadBytes(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream(bytes);
            BinaryReader binaryReader = new BinaryReader(memoryStream);

            GroupPackage groupPackage = new GroupPackage
            {
                Timestamp = binaryReader.ReadDouble(),
                RequestType = binaryReader.ReadByte(),
                TargetPoint = new Vector2(binaryReader.ReadSingle(), binaryReader.ReadSingle()),
                PotionId = binaryReader.ReadInt32(),
            };

            // The count comes before the bodies, and exactly that many SwarmPackages are then read
            // from the same reader.
            int size = binaryReader.ReadByte();
            groupPackage.SwarmPackages = new List<SwarmPackage>();
            for (int i = 0; i < size; i++)
            {
                groupPackage.SwarmPackages.Add(SwarmPackage.ReadBytes(ref binaryReader));
            }

            return groupPackage;
        }
    }

    /// <summary>
    /// Per-swarm state, 9 bytes on the wire: id (4), boid count (2), at-target flag (1), sub-state
    /// (1) and shields (1).
    /// </summary>
    public struct SwarmPackage
    {
        public int SwarmID;
        public ushort BoidCount;
        public bool SwarmAtTarget;
        public byte SubSwarmState;
        public byte ShieldCount;

        /// <summary>
        /// Writes into the caller's writer, so packages follow the GroupPackage header directly.
        /// ReadBytes mirrors this field order.
        /// </summary>
        public void WriteBytes(ref BinaryWriter binaryWriter)
        {
            binaryWriter.Write(SwarmID);
            binaryWriter.Write(BoidCount);
            binaryWriter.Write(SwarmAtTarget);
            binaryWriter.Write(SubSwarmState);
            binaryWriter.Write(ShieldCount);
        }

        public static SwarmPackage ReadBytes(ref BinaryReader binaryReader)
        {
            SwarmPackage sp = new SwarmPackage
            {
                SwarmID = binaryReader.ReadInt32(),
                BoidCount = binaryReader.ReadUInt16(),
                SwarmAtTarget = binaryReader.ReadBoolean(),
                SubSwarmState = binaryReader.ReadByte(),
                ShieldCount = binaryReader.ReadByte()
            };
            return sp;
        }
    }
}
