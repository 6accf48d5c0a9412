using JalraRia.SwarmLogic;
using JalraRia.Environment;
using JalraRia.FX;
using JalraRia.ConquerObject;
using JalraRia.ActiveSkills;
using JalraRia.LiveMission;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
#if PHOTON_UNITY_NETWORKING
using Photon;
#endif
using UnityEngine.Analytics;

[Serializable]
public class SwarmGroupController :
#if PHOTON_UNITY_NETWORKING
	Photon.MonoBehaviour
#else
	MonoBehaviour
#endif
	{
    public static SwarmGroupController Instance;

    private const int SwarmPoolSize = 4;

    public static event OnSwarmReceiveDamageHandler OnSwarmReceiveDamage;
    public static event OnSwarmDealDamageHandler OnSwarmDealDamage;
    public static event OnSwarmDestoyHandler OnSwarmDeactivate;
    public static event OnSwarmDestroyWithIDHandler OnSwarmDestroyWithID;
    public static event OnPlayerKilledHandler OnPlayerKilled;
    public static event OnZoomOutCameraForRangeAttackHandler OnZoomOutCameraForRangeAttack;
    public static event OnZoomInCameraRangeAttackHandler OnZoomInCameraForRangeAttack;
    public static event OnZoomOutCameraForTeleporterHandler OnZoomOutCameraForTeleporter;
    public static event OnSwarmGroupSizeChangedHandler OnSwarmGroupSizeChanged;
    public static event OnPlayerSwarmGroupSizeChangedHandler OnPlayerSwarmGroupSizeChanged;
    public static event OnRangeAttackInitializedHandler OnRangeAttackInitialized;
    public static event OnRangeAttackAbortedHandler OnRangeAttackAborted;
    public static event OnRangeAttackFiredHandler OnRangeAttackFired;
    public static event OnHeroSkillUsedHandler OnHeroSkillUsed;
    public static event OnHeroRangeAttackAbortedHandler OnHeroRangeAttackAborted;
    public static event OnHeroTeleportAbortedHandler OnHeroTeleportAborted;
    public static event OnHeroTeleportHandler OnHeroTeleport;
    public static event OnHeroVoodooPoisonCloudDroppedHandler OnHeroVoodooPoisonCloudDropped;
    public static event OnHeroRangeAttackInitializedHandler OnHeroRangeAttackInitialized;
    public static event OnHeroRangeAttackFiredHandler OnHeroRangeAttackFired;
    public static event OnNewSwarmGroupMoveOrderHandler OnNewSwarmGroupMoveOrder;
    public static event OnSwarmCenterUpdatedHandler OnSwarmCenterUpdated;
    public static OnGroupSlitEndedHandler OnGroupSplitEnded;
    public static event OnGroupSplitStartedHander OnGroupSplitStarted;
    public static event OnShowHideGroupHandler OnShowHideGroup;
    public static event OnPowerUpAddedHandler OnPowerUpAdded;
    public static event OnPowerUpRemovedHandler OnPowerUpRemoved;
    public static event OnFocusOnDeathPositionHandler OnFocusOnDeathPosition;
    public static event OnSwarmUpgradesChangedHandler OnSwarmUpgradesChanged;
    public static event OnSwarmGroupStrengthChangedHandler OnSwarmGroupStrengthChanged;
    public static event OnEmojiRequestedHandler OnEmojiRequested;
    public event OnBorderCollisionDetectedHandler OnBorderCollisionDetected;
    public event OnEnteredRangeAttackZoneHandler OnEnteredRangeAttackZone;

    public int UsedColorId;
    public Color GroupColor;
    public int HeroId;

    public bool UseFightTransferFx = true;
    bool isSplitActive;
    public bool IsSplitActive
    {
        get { return isSplitActive; }
        set {
            if (value == false && isSplitActive)
            {
                // If a groups is changed from isSplitActive == true to false -> vibrate
                if (OnGroupSplitEnded != null) OnGroupSplitEnded(this.groupID);
            }
            isSplitActive = value;
        }
    }
    [SerializeField]
    GameObject groupCenterGo;

    [SerializeField]
    bool isRangeAttackCooldownActive;
    public bool IsRangeAttackCooldownActive
    {
        get { return isRangeAttackCooldownActive; }
        set
        {
            isRangeAttackCooldownActive = value;
        }
    }

    [SerializeField]
    bool isHeroAbilityCooldownActive;
    public bool IsHeroAbilityCooldownActive
    {
        get { return isHeroAbilityCooldownActive; }
        set
        {
            isHeroAbilityCooldownActive = value;
        }
    }

    bool isSplitCooldownActive;
    public bool IsSplitCooldownActive
    {
        get { return isSplitCooldownActive; }
        set
        {
            isSplitCooldownActive = value;
        }
    }


    public SwarmEnergy CurrentSwarmEnergy;
    public int TargetSwarmEnergy;

    private ArmyUpgradeEffect initSwamUpgrades = new ArmyUpgradeEffect(true);
    private ArmyUpgradeEffect swarmUpgrades = new ArmyUpgradeEffect(true);

    private List<TempBuff> activeTempBuffs = new List<TempBuff>();
    private List<TempBuff> expiredBuffs = new List<TempBuff>();

    public ArmyUpgradeEffect SwarmUpgrades
    {
        get { return swarmUpgrades; }
        private set
        {
            swarmUpgrades = value;
            if (OnSwarmUpgradesChanged != null) OnSwarmUpgradesChanged(GetGroupId());
        }
    }

    public Enums.EffectType CurrentActiveHeroEffectType;

    [SerializeField]
    GameObject fightTransferFxPrefab;
    [SerializeField]
    GameObject tombStonePrefab;

    [SerializeField]
    GameObject swarmTarget;

    [SerializeField]
    int groupID;

    [SerializeField]
    SwarmRangeAttack swarmRangeAttack;
    [SerializeField]
    AiVision aiVision;
    [SerializeField]
    SwarmGroupAIController swarmGroupAiController;
    GameObject botAi;
    [SerializeField]
    int groupBoidCount;
    public AiStrength AiStrength { get; private set; }

    private bool isPlayerGroup;

    int swarmIDCounter;
    [SerializeField]
    List<SwarmController> swarms;
    SwarmController.SwarmState currentSwarmState;
    SwarmFormation currentSwarmFormation;
    private float timeInFormation;
    private float splitCoolDownStartTime;
    private float rangeAttackCooldownStartTime;
    private float heroAbilityCooldownStartTime;
    private float heroAbilityColldownTime;
    Hero hero;
    HeroSkill initHeroSkill;
    HeroSkill currentHeroSkill;

    int nationLevel;
    int heroLevel;
    byte rangeAttackUpgradeState;
    Vector3 currentTargetPosition;
    int spawnCounter;

    private string playerName;
    bool currentlySpawned;
    float nextPosSendTimer;

    private Vector3 groupCenter;

    NetworkSwarmGroup networkSwarmGroup;
    Boid groupHero;
    SpriteRenderer groupHeroSpriteRenderer;
    bool refreshFlag;

    [SerializeField]
    List<SwarmController> swarmPool;
    Dictionary<int, List<Boid>> tmpPoolBoids;

    public int SoldierUpgrade;
    private bool hasInitDoubleTrouble;
    public bool HasDoubleTrouble;
    private bool hasInitHeroicWorkAttitude;
    public bool HasHeroicWorkAttitude;
    private bool hasInitGoat;
    public bool HasGoat;
    private bool hasInitDragon;
    public bool HasDragon;
    private bool hasInitBallista;
    public bool HasBallista;
    private bool hasInitCatapult;
    public bool HasCatapult;

    public TerrorGoat GroupTerrorGoat;
    private int heroSkillCounter;
    private int groupStength;

    #region METHODS

    void Awake()
    {
        networkSwarmGroup = GetComponent<NetworkSwarmGroup>();
        SwarmController.OnSwarmCreated += HandleOnUnitCreated;
        TerrorGoat.OnTerrorGoatCreated += HandleOnTerrorGoatCreated;
        TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
        SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;
        swarmPool = new List<SwarmController>(SwarmPoolSize);
        CurrentSwarmEnergy = new SwarmEnergy(this, Balancing.Instance.DefaultStartEnergy, 1, 1);
        currentSwarmFormation = SwarmFormation.Circle;

        tmpPoolBoids = new Dictionary<int, List<Boid>>();

        CurrentPowerUpManager = GetComponent<PowerUpManager>();
    }

    void OnEnable()
    {
        swarmIDCounter = 0;
        swarms = new List<SwarmController>();
        IsRangeAttackCooldownActive = false;
        IsHeroAbilityCooldownActive = false;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        SwarmsController.OnEnemyArmyCollision += HandleOnArmyCollision;
        JalraRia.UI.UIShowEmojiReactionButtons.OnEmojiSelected += HandleOnEmojiSelected;
    }

    void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            if (currentSwarmState == SwarmController.SwarmState.RangeAttack && IsOwner ()) RequestPrepareRangeAttack();

            if (currentSwarmState == SwarmController.SwarmState.HeroRangeAttack && IsOwner ()) RequestPrepareHeroRangeAttack();
        }
    }

    void OnDisable()
    {
        SwarmsController.OnEnemyArmyCollision -= HandleOnArmyCollision;
        JalraRia.UI.UIShowEmojiReactionButtons.OnEmojiSelected -= HandleOnEmojiSelected;
    }

    void OnDestroy()
    {
        PlayerColors.FreeColorSlotId(UsedColorId);
        SwarmsController.Instance.RemoveGroup(this);
        SwarmController.OnSwarmCreated -= HandleOnUnitCreated;
        TerrorGoat.OnTerrorGoatCreated -= HandleOnTerrorGoatCreated;
        TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;

    }

    private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient.ID == PhotonNetwork.player.ID)
        {
            if (IsPlayerGroup() == false)
            {
                SetupSwarmForAi();
            }
        } else
        {
            if (IsPlayerGroup() == false && AiVision != null)
            {
                AiVision.DisableAi();
            }
        }
    }

    void FixedUpdate()
    {
        lastReportedGroupCenterPosition = GetGroupCenter();
        //send position to Indicator Controller
        if (SwarmIndicatorController.Instance != null)
        {
            if (nextPosSendTimer < SwarmIndicatorController.Instance.UpdateInterval)
            {
                nextPosSendTimer += Time.deltaTime;
            }
            else
            {
                nextPosSendTimer = 0.0f;
                // send position to indicator
                SwarmIndicatorController.Instance.NewSwarmPositionReported(groupID, SwarmIndicatorController.IndicatorType.Army, GetGroupCenter(), groupBoidCount, IsWholeArmyHiddenInTrees(), GetGroupStrength());
            }
        }

        if (OnSwarmCenterUpdated != null) OnSwarmCenterUpdated(groupID, lastReportedGroupCenterPosition);

        if (TargetSwarmEnergy != CurrentSwarmEnergy.CurrentEnergy) CurrentSwarmEnergy.CurrentEnergy = TargetSwarmEnergy;
        timeInFormation += Time.fixedDeltaTime;
        while (timeInFormation >= Balancing.Instance.EnergyRestoreIntervall)
        {
            timeInFormation -= Balancing.Instance.EnergyRestoreIntervall;
            // Aggregate formation action
            CurrentSwarmEnergy.UseSpecialFormation(currentSwarmFormation);
            CurrentSwarmEnergy.RestoreEnergyInNoEnergyState();

        }

        if (IsSplitCooldownActive)
        {
            if (Time.time >= splitCoolDownStartTime + Balancing.Instance.SplittCoolDown*swarmUpgrades.SplitCoolDown)
            {
                IsSplitCooldownActive = false;
            }
        }

        if (IsRangeAttackCooldownActive)
        {
            if (Time.time >= rangeAttackCooldownStartTime + Balancing.Instance.RangeAttackCoolDown*swarmUpgrades.RangeAttackCoolDown)
            {
                IsRangeAttackCooldownActive = false;
            }
        }

        if (IsHeroAbilityCooldownActive)
        {
            if (Time.time >= heroAbilityCooldownStartTime + heroAbilityColldownTime)
            {
                IsHeroAbilityCooldownActive = false;
            }
        }

        CheckTempBuffs();
    }

    void Update()
    {
        if (TimeController.Instance != null && TimeController.Instance.IsGameRunning)
        {
            TimeController.Instance.ReportPlaytime(Time.deltaTime, IsPlayerGroup());
        }
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].SetSwarmToRoundFinished();
            }
        }
    }

    void TransferGroupHero()
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                // neues Party-Mitglied gesucht
                if (swarms[i].gameObject.activeInHierarchy == true // die erstbeste Party im Boid-Pool ist oft noch im Pool und nicht aktiv. Deshalb versuchen wir eine im Swarm-Pool zu finden
                           )
                {
                    // fliegenden Helden übergeben (Portal)
                    swarms[i].HasHero = true;
                    if (groupHero != null)
                    {
                        groupHero.transform.SetParent(swarms[i].transform);
                        groupHero.transform.position = swarms[i].transform.position;
                        groupHero.transform.localPosition = new Vector3(0.0f, 3.0f, 0.0f);

                    }
                }
            }
        }

    }

    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = photonView.instantiationData;
        UnitValues unitValues = UnitValues.ReadBytes((byte[])instantiationData[0]);
        AiStrength = (AiStrength)unitValues.AiDifficulty;
        InitGroup(unitValues);

		if (photonView.isMine && isPlayerGroup)
		{
			UsedColorId = OptionController.Instance.PlayerColorId;
		    CameraController.Instance.InitFollowSwarm(this, Helpers.Vector2ToVector3(unitValues.SpawnPosition));
		}
		else
		{
			UsedColorId = PlayerColors.GetColorSlotId();
		}
		GroupColor = (Color)PlayerColors.Colors[UsedColorId];

		if (photonView.owner != null)
		{
			object nationLevelObject;
			photonView.owner.customProperties.TryGetValue("NationLevel", out nationLevelObject);
			if (nationLevelObject != null)
			{
				this.nationLevel = (int)nationLevelObject;
			}
			object heroLevelObject;
			photonView.owner.customProperties.TryGetValue("HeroLevel", out heroLevelObject);
			if (heroLevelObject != null)
			{
				this.heroLevel = (int)heroLevelObject;
			}
		    if (IsPlayerGroup())
		    {
                playerName = photonView.owner.name;
		        SetGoPlayerName(playerName, false);
                GameController.Instance.StartNewRound();
            }

		    initSwamUpgrades = ArmyUpgradeEffect.DeserializeFromHashtable(photonView.owner.customProperties);
            SwarmUpgrades = ArmyUpgradeEffect.DeserializeFromHashtable(photonView.owner.customProperties);
		    int startEnergy = Mathf.RoundToInt(Balancing.Instance.DefaultStartEnergy*swarmUpgrades.EnergyMax);
		    CurrentSwarmEnergy = new SwarmEnergy(this, startEnergy, swarmUpgrades.EnergyRegeneration,
		        swarmUpgrades.EnergyReduce);

		}

	    if (!isPlayerGroup && GetComponent<SwarmGroupAIController>() != null && TutorialController.Instance.CurrentTutorialStep == 2 )
	    {
	        CurrentSwarmEnergy.CurrentEnergy = CurrentSwarmEnergy.CurrentEnergy/2;
	    }

        this.SoldierUpgrade = unitValues.SoldierUpgrade;
        this.HasDoubleTrouble = unitValues.HasDoubleTrouble == 1;
        hasInitDoubleTrouble = HasDoubleTrouble;
        this.HasHeroicWorkAttitude = unitValues.HasHeroicWorkAttitude == 1;
        hasInitHeroicWorkAttitude = HasHeroicWorkAttitude;
        this.HasGoat = unitValues.HasGoat == 1;
        hasInitGoat = HasGoat;
        this.HasDragon = unitValues.HasDragon == 1;
        hasInitDragon = HasDragon;
        this.HasBallista = unitValues.HasBallista == 1;
        hasInitBallista = HasBallista;
        this.HasCatapult = unitValues.HasCatapult == 1;
        hasInitCatapult = HasCatapult;

        HeroId = unitValues.HeroID;
        hero = Player.Instance.CurrentNation.GetHeroByID(HeroId);

        if (unitValues.PlayerType == 1 && photonView.isMine)
        {
            Instance = this;
            SwarmsController.Instance.SetPlayerGroup(this);
            if (hero != null)
            {
                initHeroSkill = hero.GetCurrentActiveHeroSkill();
                currentHeroSkill = hero.GetCurrentActiveHeroSkill();
            }
        }
        else
        {
            if (!IsPlayerGroup())
            {
                SetBotDifficulty();
            }

            Hero clonedHero = null;
            if (hero != null)
            {
                clonedHero = hero.Clone();
                clonedHero.UnlockHero();
                heroLevel = unitValues.AiHeroUpgradeLevel;
                clonedHero.SetSkillsForAiLevel(heroLevel);
                clonedHero.UnlockHeroSkillForAi();
                currentHeroSkill = clonedHero.GetCurrentActiveHeroSkill();
                hero = clonedHero;
            }

            if (IsPlayerGroup() == false)
            {
                // Prepare for AI Bots
                nationLevel = unitValues.AiArmyUpgradeLevel;
                var botUpgradeEffects = UpgradeController.Instance.GetArmyUpgradeEffectsMaxedToLevelForAi(nationLevel);
                if (clonedHero != null)
                {
                    var clonedHeroUpgradeEffects = HeroSkillController.GetAvailableHeroUpgradeEffects(clonedHero,
                        Enums.SkillType.Passive);
                    botUpgradeEffects.Add(clonedHeroUpgradeEffects);
                }

                // take over undefined values of network values with unlock values
                if (unitValues.HasGoat == 0)
                    unitValues.HasGoat = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.Goat).UnlockLevel ? 1 : 0);
                if (unitValues.HasDragon == 0)
                    unitValues.HasDragon = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.Dragon).UnlockLevel ? 1 : 0);
                if (unitValues.HasBallista == 0)
                    unitValues.HasBallista = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.Ballista).UnlockLevel ? 1 : 0);
                if (unitValues.HasCatapult == 0)
                    unitValues.HasCatapult = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.Catapult).UnlockLevel ? 1 : 0);
                if (unitValues.HasDoubleTrouble == 0)
                    unitValues.HasDoubleTrouble = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.DoubleTrouble).UnlockLevel ? 1 : 0);
                if (unitValues.HasHeroicWorkAttitude == 0)
                    unitValues.HasHeroicWorkAttitude = (byte)(nationLevel >= (int)UpgradeController.Instance.GetUpgradeByID((int)UpgradeController.UpgradeId.HeroicWorkAttitude).UnlockLevel ? 1 : 0);

                // table on old statics
                SoldierUpgrade = 0;
                if (unitValues.HasGoat == 1)
                {
                    SoldierUpgrade = 1;
                }
                if (unitValues.HasDragon == 1)
                {
                    SoldierUpgrade = 2;
                }

                SwarmUpgrades = botUpgradeEffects;
                initSwamUpgrades = botUpgradeEffects;

                UnitCreator.Instance.PrepareSwarnGroupForBotAi(this);

                if (PhotonNetwork.isMasterClient)
                {
                    AiVision.EnableAi();
                }
                else
                {
                    AiVision.DisableAi();
                }
            }
        }
        if (hero != null)
        {
            GameObject groupHeroPrefab = null;
            if (hero.Id == 100) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero1);
            if (hero.Id == 101) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero2);
            if (hero.Id == 102) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero3);
            if (hero.Id == 103) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero4);
            if (hero.Id == 104) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero5);

            if (hero.Id == 105) groupHeroPrefab = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero1);

            if (groupHeroPrefab != null)
            {
                groupHero = groupHeroPrefab.GetComponent<Boid>();
                groupHero.gameObject.SetActive(true);
                groupHero.transform.parent = transform;
                groupHeroSpriteRenderer = groupHero.GetComponentInChildren<SpriteRenderer>();
                groupHeroSpriteRenderer.color = new Color(1, 1, 1, 1);
                groupHero.gameObject.SetActive(false);

            }
        }

        InitHeroSkillData();
        // The skill cards go with the army from the client that owns it: the player's selection,
        // random cards for the bots of the master client.
        if (photonView.isMine && SkillCardController.Instance != null)
        {
            if (isPlayerGroup)
            {
                InitActiveSkills(SkillCardController.Instance.GetCurrentSelectedSkillIds(), true);
            }
            else if (PhotonNetwork.isMasterClient)
            {
                InitActiveSkills(SkillCardController.Instance.GetRandomBotsSkillsIds(), false);
            }
        }
    }

    public bool IsOwner()
    {
		return PhotonNetwork.player.Equals(photonView.owner);
    }

    public string GetPlayerName()
    {
        return playerName;
    }

    public void CopyBotPlayerName()
    {
        playerName = swarmGroupAiController.BotPlayer;
    }

    private byte[] GetGroupPackage(NetworkSwarmGroup.RequestType requestType)
    {
        GroupPackage groupPackage = new GroupPackage();
        groupPackage.Timestamp = PhotonNetwork.time;
        groupPackage.SwarmPackages = new List<SwarmPackage>();
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                groupPackage.SwarmPackages.Add(swarms[i].GetSwarmDataPackage());
            }
        }
        groupPackage.RequestType = (byte)requestType;
        groupPackage.TargetPoint = Helpers.Vector3ToVector2(currentTargetPosition);
        return groupPackage.WriteBytes();
    }

    public bool IsSwarmAtTarget()
    {
        if (swarms.Count > 0 && swarms[0] != null)
        {
            return swarms[0].SwarmAtTarget;
        }
        else
        {
            return true;
        }
    }


    public void PhotonDestroySwarms()
    {
        foreach (SwarmController swarm in swarmPool)
        {
            PhotonNetwork.Destroy(swarm.gameObject);
        }

        foreach (SwarmController swarm in swarms)
        {
            PhotonNetwork.Destroy(swarm.gameObject);
        }
    }

    public Vector3 GetSwarmDirection()
    {
        if (swarms != null &&
            swarms.Count > 0)
        {
            return swarms[0].SwarmDirection;
        }
        else
        {
            return Vector3.zero;
        }
    }

    void HandleOnUnitCreated(SwarmController swarm, UnitValues unitValues)
    {
        if (groupID != unitValues.OwnerID) return;
        swarm.transform.parent = transform;

        if (photonView.isMine == false)
        {
            swarm.InitSwarm(unitValues, swarmTarget, false);
            AddSwarmToGroupPool(swarm);
            if (unitValues.IsActive == 1)
            {
                networkSwarmGroup.SendRequestOnGroupInit(PhotonNetwork.player.ID);
            }
        }
        else
        {
            currentSwarmFormation = (SwarmFormation)unitValues.Formation;
            swarm.InitSwarm(unitValues, swarmTarget, unitValues.IsActive == 1);
            if (unitValues.SpawnPosition != Vector2.zero)
            {
                swarm.transform.position = Helpers.Vector2ToVector3(unitValues.SpawnPosition);
            }
            if (unitValues.IsActive == 0)
            {
                AddSwarmToGroupPool(swarm);
            }
            else
            {
                if (!swarms.Contains(swarm))
                {
                    swarms.Add(swarm);
                }
                if (currentlySpawned)
                {
                    swarm.SetInvincible(GetInvincibleTimeForRespawn());
                    currentlySpawned = false;
                }
                RequestOnGroupUpdateForNewPlayer(-1);
            }
        }
    }

    void HandleOnTerrorGoatCreated(TerrorGoat terrorGoat, UnitValues unitValues)
    {
        if (groupID != unitValues.OwnerID) return;
        terrorGoat.transform.parent = transform;
        terrorGoat.Init();
        GroupTerrorGoat = terrorGoat;
        terrorGoat.gameObject.SetActive(false);
    }

    void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
    {
        if (terrorGoat.GroupId != this.groupID) return;
        if (!isActive)
        {
            // end server-side goat's life after 3 sec
            Invoke("StartDeactivateTerrorGoat", 3.0f);
        } else
        {
            MoveToSwarmCenter(GetGroupCenter());
        }
    }

    public void RequestOnGroupUpdateForNewPlayer(int targetId)
    {
        networkSwarmGroup.SendInitGroupUpdate(GetGroupPackage(NetworkSwarmGroup.RequestType.Update), targetId);
    }

    void DelayedBotRespawn()
    {
        // Beaten bots stay out of a last man standing round; the round's end brings them back.
        if (LiveMissionController.Instance != null && LiveMissionController.Instance.GetCurrentLiveMissionType() == LiveMissionType.LastManStanding)
        {
            return;
        }
        Respawn(swarmGroupAiController.UsedSlot, true);
    }

    /// <summary>
    /// Respawns the army at its own slot: a bot's slot of its AI, the player's slot of the room.
    /// With onlyIfDead a living army is left as it is.
    /// </summary>
    public void Respawn(bool isBot, bool onlyIfDead)
    {
        if (onlyIfDead && IsAlive())
        {
            return;
        }

        CancelInvoke("DelayedBotRespawn");
        int slot = isBot ? swarmGroupAiController.UsedSlot : NetworkController.Instance.UsedSlot;
        Respawn(slot, isBot);
    }

    /// <summary>
    /// Takes the army that just respawned off the field again (a last man standing round it may
    /// not join), on every client, without counting it as beaten.
    /// </summary>
    public void DeactivateRespawnedSwarm()
    {
        PhotonNetwork.RPC(photonView, "RequestDeactivateRespawnedSwarm", PhotonTargets.All, false);
    }

    [PunRPC]
    void RequestDeactivateRespawnedSwarm()
    {
        for (int i = swarms.Count - 1; i >= 0; i--)
        {
            if (swarms[i] != null)
            {
                swarms[i].DeactivateSwarm();
                AddSwarmToGroupPool(swarms[i]);
            }
        }
        swarms.Clear();

        if (groupHero != null)
        {
            groupHero.gameObject.SetActive(false);
        }

        if (SwarmIndicatorController.Instance != null)
        {
            SwarmIndicatorController.Instance.RemoveSwarmInidicator(groupID);
        }
    }

    public void Respawn(int slot, bool isBot = false)
    {
        Vector2 spawnPosition = Helpers.Vector3ToVector2(UnitCreator.Instance.EvaluateSpawnPosition(slot, isBot));
        byte legions;
        if (isBot)
        {
            if (Player.Instance != null && (int)Player.Instance.CurrentNation.Level <= 5)
            {
                legions = 1;
            }
            else
            {
                legions = (byte)UnityEngine.Random.Range(1, 4);
            }
        }
        else if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            legions = 3;
        }
        else
        {
            legions = (byte)LegionController.Instance.SelectedLegionCount;
        }

        if (hero != null)
        {
            HeroId = (byte)hero.Id;
        }

        int startEnergy = Mathf.RoundToInt(Balancing.Instance.DefaultStartEnergy*swarmUpgrades.EnergyMax);
        CurrentSwarmEnergy = new SwarmEnergy(this, startEnergy, swarmUpgrades.EnergyRegeneration, swarmUpgrades.EnergyReduce);
        networkSwarmGroup.SendRespawn(spawnPosition, legions, (byte)HeroId, isBot);
        heroSkillCounter = 0;
        IsHeroAbilityCooldownActive = false;
        IsSplitCooldownActive = false;
        IsRangeAttackCooldownActive = false;
    }

    public void RequestRespawn(Vector2 pos, byte legions, byte heroID, bool isBot)
    {
        Respawn(pos, legions, heroID, isBot);
    }

    private void Respawn(Vector2 pos, byte legions, byte heroID, bool isBot = false)
    {
        activeTempBuffs.Clear();
        spawnCounter++;
        currentSwarmState = SwarmController.SwarmState.Normal;
        CurrentActiveHeroEffectType = Enums.EffectType.None;
        for (int i = 0; i < swarms.Count; i++)
        {
            swarms[i].DeactivateBoids();
            swarms[i].DeactivateSpecialBoids();
            swarms[i].gameObject.SetActive(false);
        }
        swarms.Clear();

        UnitValues unitValues = new UnitValues
        {
            BoidCount = Balancing.Instance.PlayerLegionToBoidSize[legions - 1],
            PlayerType = isBot ? (byte)2 : (byte)1,
            SpawnPosition = pos,
            HeroID = heroID,
            SwarmState = 4,
            IsActive = 1,
            HasHeroicWorkAttitude = (byte)(hasInitHeroicWorkAttitude ? 1 : 0),
            HasDoubleTrouble = (byte)(hasInitDoubleTrouble ? 1 : 0)
        };
        AddSwarm(unitValues, true, true);

        if (photonView.isMine)
        {
            refreshFlag = !refreshFlag;
        }

        if (isBot && AiVision != null && PhotonNetwork.isMasterClient)
        {
            AiVision.EnableAi();
            if (spawnCounter > 1 && WillUserPotionBuff())
            {
                List<Buff> buffs = BuffController.Instance.GetListOfBuffs();
                int buffId = buffs[UnityEngine.Random.Range(0, buffs.Count)].Id;
                Buff buff = BuffController.Instance.GetBuffByID(buffId);
                if (buff.Effect.EffectType.ToString().ToLower().StartsWith("powerup"))
                {
                    PowerUp.PowerUpType powerUpType = PowerUp.PowerUpType.None;
                    switch (buff.Effect.EffectType)
                    {
                        case BuffEffect.BuffEffectType.PowerUpBomb:
                            powerUpType = PowerUp.PowerUpType.Bomb;
                            break;
                        case BuffEffect.BuffEffectType.PowerUpBoidMagnet:
                            powerUpType = PowerUp.PowerUpType.BoidMagnet;
                            break;
                        case BuffEffect.BuffEffectType.PowerUpPowerStar:
                            powerUpType = PowerUp.PowerUpType.PowerStar;
                            break;
                    }
                    PowerUpManager.Instance.HandleOnPowerUpCollected(GetGroupId(), powerUpType, Vector3.zero, false);
                }
                RequestAddPotionBuff(buffId);
            }
        }

        IsHeroAbilityCooldownActive = false;
        IsSplitCooldownActive = false;
        IsRangeAttackCooldownActive = false;
    }

    private bool WillUserPotionBuff()
    {
        if (AiVision == null)
        {
            return false;
        }
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
        return Helpers.RollTwoFaceDiceWithChance(AiVision.BotDifficulty.SkillSet.PotionBuffUsageOnRespawnProbability);
    }

    public void MoveToPoint(Vector3 tapPosition)
    {
        if (photonView.isMine)
        {
            switch (currentSwarmState)
            {
                case SwarmController.SwarmState.RangeAttack:
                    StartFireRangeAttack(tapPosition);
                    if (IsPlayerGroup())
                    {
                        InputController.Instance.ActionFreezeCoolDownIsActive = true;
                    }
                    break;
                case SwarmController.SwarmState.HeroRangeAttack:
                    StartFireHeroRangeAttack(tapPosition);
                    if (IsPlayerGroup())
                    {
                        InputController.Instance.ActionFreezeCoolDownIsActive = true;
                    }
                    break;
                default:
                    tapPosition.y = 0.0f;
                    networkSwarmGroup.SendOnSwarmMove(tapPosition);
                    break;
            }
        }
    }

    public void RequestOnMoveToPoint(Vector3 targetPosition)
    {
        currentTargetPosition = targetPosition;
        Move(targetPosition);
    }

    public void RequestOnTeleportToPoint(Vector3 targetPosition)
    {
        currentTargetPosition = targetPosition;
        TeleportToPoint(targetPosition);
    }

    public void RequestOnDropPoisonCloud(Vector3 targetPosition)
    {
        StartDropPoisionCloud(targetPosition);
    }

    private void Move(Vector3 targetPoint)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].MoveToPoint(targetPoint);
            }
        }

        if (OnNewSwarmGroupMoveOrder != null)
        {
            OnNewSwarmGroupMoveOrder(groupID, targetPoint);
        }
    }

    private void TeleportToPoint(Vector3 targetPoint)
    {
        StartCoroutine(AnimateTeleportToPoint(targetPoint));
    }

    private IEnumerator AnimateTeleportToPoint(Vector3 targetPoint)
    {
        float animationSpeed = 0.3f;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].TeleportToPoint(targetPoint, animationSpeed);
            }
        }

        if (OnHeroTeleport != null)
        {
            OnHeroTeleport(groupID, false);
        }
        yield return new WaitForSeconds(animationSpeed);

        if (OnHeroTeleport != null)
        {
            OnHeroTeleport(groupID, true);
        }
        yield return new WaitForSeconds(animationSpeed);

        if (IsTeleporterAttackActive())
        {
            UnitCreator.Instance.CreateTeleporterAttackTargetZone(targetPoint, Balancing.Instance.HeroTeleporterAttackBoidDamage, Balancing.Instance.HeroTeleporterAttackEnergyDamage, Balancing.Instance.HeroTeleporterAttackRadius, 0.5f, groupID);
        }

        currentSwarmState = SwarmController.SwarmState.Normal;
        if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
        {
            OnZoomInCameraForRangeAttack();
        }

        CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
        StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
    }

    private bool IsTeleporterAttackActive()
    {
        int availableUpgrades = hero != null ? HeroSkillController.GetCountOfAvailableActiveHeroUpgrades(hero) : 0;
        return availableUpgrades == 2;
    }

    public void MoveToSwarmCenter(Vector3 tapPosition)
    {
        networkSwarmGroup.SendOnSwarmStop(tapPosition);
    }

    public void RequestOnStoppGroupMovement(Vector3 tapPosition)
    {
        StoppGroupMovement(tapPosition);
    }

    private void StoppGroupMovement(Vector3 tapPosition)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].MoveToGroupCenter(tapPosition);
            }
        }
    }

    private int GetInvincibleTimeForRespawn()
    {
        int invincibleTime = Balancing.Instance.TimeInInvincibleStateAtRespawn;
        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            invincibleTime = Mathf.RoundToInt((!IsPlayerGroup() ? 0.1f : 0.5f)*invincibleTime);
        }
        return invincibleTime;
    }

    public int GetSwarmIdCounter()
    {
        return swarmIDCounter;
    }

    public void DeactivateSwarm(SwarmController swarm, bool isSwarmMerge)
    {
        if (OnSwarmDeactivate != null && photonView.ownerId == PhotonNetwork.player.ID)
        {
            OnSwarmDeactivate(swarm);
        }
        networkSwarmGroup.SendDeactivateSwarm(swarm.GetSwarmId(), isSwarmMerge);
    }

    public void FinishMergeSwarms(SwarmController swarm1, SwarmController swarm2)
    {
        SendMergeSwarms(swarm1.GetSwarmId(), swarm2.GetSwarmId());
    }

    public void UpdateGroup(NetworkSwarmGroup.RequestType requestType = NetworkSwarmGroup.RequestType.Update, bool sendGroupPackage = true)
    {
        UpdateGroupBoidCount();
        UpdateGroupSwarms();
        if (sendGroupPackage && networkSwarmGroup != null && PhotonNetwork.isMasterClient)
        {
            networkSwarmGroup.SendGroupUpdate(GetGroupPackage(requestType), requestType);
        }
    }

    public int GetGroupId()
    {
        return groupID;
    }
    private Vector3 lastReportedGroupCenterPosition;
    public Vector3 GetGroupCenter()
    {


        if (swarms.Count > 0)
        {
            Vector3 center = Vector3.zero;

            for (int i = 0; i < swarms.Count; i++)
            {
                center += swarms[i].GetSwarmPosition();
            }
            GroupCenter = center/swarms.Count;
            return GroupCenter;
        }
        return Vector3.zero;
    }

    private GameObject CreateGroupCenterGo()
    {
        if (groupCenterGo == null)
        {
            groupCenterGo = new GameObject("GroupCenter");
            groupCenterGo.transform.SetParent(this.transform);
        }
        return groupCenterGo;
    }

    public GameObject GetGroupCenterGo()
    {
        return groupCenterGo ?? CreateGroupCenterGo();
    }

    public Vector3 GroupCenter
    {
        get { return groupCenter; }
        private set
        {
            groupCenter = value;
            GetGroupCenterGo().transform.position = value;
        }
    }

    public float GetAverangeSwarmSpeed()
    {
        return swarms.Sum(swarm => swarm.SwarmSpeedPerSecond)/swarms.Count;
    }

    public int GetSwarmCount()
    {
        return swarms.Count;
    }

    public int GetGroupBoidCount()
    {
        return groupBoidCount;
    }

    public List<SwarmController> GetSwarms()
    {
        return swarms;
    }

    public List<SwarmController> GetSwarmPool()
    {
        return swarmPool;
    }

    public float GetWholeSwarmGroupRadius()
    {
        return Balancing.Instance.SwarmRadius[GetGroupStrength()];
    }

    public bool CanSwarmSplitCoolDownBeStartet()
    {
        if (GuiGame.Instance == null)
            return false;

        if (GuiGame.Instance.IsSplitButtonActive)
            return false;

        return true;
    }

    public bool CanSwarmBeSplitted()
    {
        // No empty cursor
        if (IsPlayerGroup())
        {
            if (InputController.Instance.ActionFreezeCoolDownIsActive)
                return false;
        }
        // CoolDown
        if (IsSplitCooldownActive)
            return false;

        // enough Energy
        if (CurrentSwarmEnergy.CurrentEnergy < GetEnergyCostsForSplitAttack())
            return false;

        // No NoEnergy-State
        if (CurrentSwarmEnergy.IsInNoEnergyState)
            return false;


        // No splitting limit
        if (!IsSwarmBigEnoughToBeSplitted())
            return false;

        return true;
    }

    public bool IsSwarmBigEnoughToBeSplitted()
    {
        int maxSplitAmount = Balancing.Instance.MaxSplitAmount;
        if (swarms.Count > maxSplitAmount/2)
            return false;

        int invisibleSwamsCount = 0;
        // Swarm is big enough
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                if (swarms[i].GetCurrentBoidCount() < Balancing.Instance.MinSizeForSplit)
                {
                    invisibleSwamsCount++;
                }
            }
        }
        if (invisibleSwamsCount >= swarms.Count)
            return false;

        return true;
    }

    public void UpdateGroupEnergy(float energy)
    {
        if (swarms == null || swarms.Count < 1)
            return;

        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].UpdateEnergyText(CurrentSwarmEnergy.CurrentEnergy, CurrentSwarmEnergy.EnergyMax);
            }
        }

        if (GuiGame.Instance == null)
            return;

        if (!GuiGame.Instance.InGameButtonsAvailable)
            return;

        if (CurrentSwarmEnergy == null)
        {
            Debug.LogWarning("#### CurrentSwarmEnergy is null");
            return;
        }


        if (isPlayerGroup && photonView.isMine && CurrentSwarmEnergy.IsInNoEnergyState)
        {
            if (GuiGame.Instance.IsHeroAbilityButtonActive) GuiGame.Instance.SetHeroButtonInActive();
            if (GuiGame.Instance.IsSplitButtonActive) GuiGame.Instance.SetSplitButtonInActive();
            if (GuiGame.Instance.IsRangeAttackButtonActive) GuiGame.Instance.SetRangeAttackButtonInActive();
            return;
        }

        // Split
        if (energy < Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce)
        {
            IsSplitCooldownActive = false;
            if (isPlayerGroup && photonView.isMine) GuiGame.Instance.SetSplitButtonInActive();
        }
        else if (!isSplitCooldownActive && !GuiGame.Instance.IsSplitButtonActive && energy > Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce)
        {
            StartSplittCoolDown();
        }

        // RangeAttack
        if (UpgradeController.Instance.IsRangAttackEnabled())
        {
            if (energy < Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce)
            {
                isRangeAttackCooldownActive = false;
                if (isPlayerGroup && photonView.isMine) GuiGame.Instance.SetRangeAttackButtonInActive();
            }
            else if (!isRangeAttackCooldownActive && !GuiGame.Instance.IsRangeAttackButtonActive && energy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce)
            {
                StartRangeAttackCooldown();
            }
        }

        // Hero range Attack
        if (currentHeroSkill != null && energy < (int)currentHeroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce)
        {
            isHeroAbilityCooldownActive = false;
            if (isPlayerGroup && photonView.isMine) GuiGame.Instance.SetHeroButtonInActive();
        }
        else if (currentHeroSkill != null && !isHeroAbilityCooldownActive && GuiGame.Instance != null && !GuiGame.Instance.IsHeroAbilityButtonActive && energy > (int)currentHeroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce)
        {
            StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
        }
    }


    public void UpdateGroupSwarms()
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].UpdateSwarmUI(groupBoidCount, GroupColor);
            }
        }
    }

    public bool IsWholeArmyHiddenInTrees()
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                if (swarms[i].IsHiddenInTrees == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public void CheckShowHideSwarmGroupHidden()
    {
        if (OnShowHideGroup != null)
        {
            OnShowHideGroup(groupID, photonView.isMine, isPlayerGroup, IsWholeArmyHiddenInTrees());
        }
    }

    public void UpdateSwarmScore(int scoreToAdd, LeaderboardController.PointIncreaseSource source = LeaderboardController.PointIncreaseSource.Mercenary)
    {
        if (photonView.isMine)
        {
            if (isPlayerGroup)
            {
                LeaderboardController.Instance.AddScoreToPlayer(GetGroupId(), photonView.owner.userId, scoreToAdd, 0, 0, 0, source);
            }
            else if (GetComponent<SwarmGroupAIController>() != null)
            {
                LeaderboardController.Instance.AddScoreToBot(GetGroupId(), GetComponent<SwarmGroupAIController>().BotPlayer, scoreToAdd, 0, 0, 0);
            }
        }
    }

    public void SetInNoEnergyState(bool isInNoEnergyState)
    {
        if (!photonView.isMine || !isPlayerGroup)
        {
            return;
        }

        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].SetIsNoEnergyState(isInNoEnergyState);
            }
        }

        IsSplitCooldownActive = false;
        isRangeAttackCooldownActive = false;
        isHeroAbilityCooldownActive = false;
        heroSkillCounter = 0;

        if (isInNoEnergyState)
        {
            GuiGame.Instance.DisableButtons();
        }
        else
        {
            if (CanSwarmBeSplitted() && CanSwarmSplitCoolDownBeStartet())
            {
                StartSplittCoolDown();
            }
            if (UpgradeController.Instance.IsRangAttackEnabled()) StartRangeAttackCooldown();

            if (currentHeroSkill != null) StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
        }
    }

    public void StartSplittCoolDown()
    {
        if (photonView.isMine && isPlayerGroup && TutorialController.Instance.IsShowSplitButton &&
            !IsSplitCooldownActive)
        {
            // at least one (big) Party or Energy for a extra small Party
            if (!isPlayerGroup || IsSwarmBigEnoughToBeSplitted() || CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce)
            {
                splitCoolDownStartTime = Time.time;
                IsSplitCooldownActive = true;

                if (GuiGame.Instance != null && isPlayerGroup)
                {
                    GuiGame.Instance.SwitchSplitButton(false, Balancing.Instance.SplittCoolDown * swarmUpgrades.SplitCoolDown
                        , IsSwarmBigEnoughToBeSplitted()
                        );
                }
            }
        }
    }

    public void StartRangeAttackCooldown()
    {
        if (photonView.isMine && !IsRangeAttackCooldownActive)
        {
            if (!isPlayerGroup || CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce)
            {
                rangeAttackCooldownStartTime = Time.time;
                IsRangeAttackCooldownActive = true;
                if (GuiGame.Instance != null && isPlayerGroup)
                {
                    GuiGame.Instance.SwitchRangeAttackButton(false, Balancing.Instance.RangeAttackCoolDown * swarmUpgrades.RangeAttackCoolDown);
                }
            }
        }
    }

    public void StartHeroAbilityCooldown(float cooldownTime)
    {
        if (photonView.isMine && !IsHeroAbilityCooldownActive && currentHeroSkill != null)
        {
            if (!isPlayerGroup || CurrentSwarmEnergy.CurrentEnergy > (int)currentHeroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce)
            {
                if (HasDoubleTrouble)
                {
                    heroSkillCounter++;
                    if (heroSkillCounter%2 != 0) return;
                }
                heroAbilityColldownTime = cooldownTime;
                heroAbilityCooldownStartTime = Time.time;
                IsHeroAbilityCooldownActive = true;
                if (GuiGame.Instance != null && isPlayerGroup)
                {
                    GuiGame.Instance.SwitchHeroAbilityButton(false, cooldownTime);
                    DebugController.Log(" --- SwarmGroupController - StartHeroAbilityCooldown - IsHeroAbilityCooldownActive = true + cooldownTime: "+ 
                        cooldownTime);
                }
            }
        }
    }

    public void ShowHideSwarmUI(bool hide)
    {
        foreach (SwarmController swarm in swarms)
        {
            if (swarm != null)
            {
                swarm.HideSwarmUI(hide);
            }
        }
    }

    public bool IsPlayerGroup()
    {
        return isPlayerGroup;
    }

    public float GetWeakestSwarmStrength()
    {
        float swarmStrength = float.PositiveInfinity;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] == null || !swarms[i].isActiveAndEnabled)
            {
                continue;
            }

            if (swarms[i].GetSwarmStrength() < swarmStrength)
            {
                swarmStrength = swarms[i].GetSwarmStrength();
            }
        }
        return swarmStrength;
    }

    public float GetStrongestSwarmStrength()
    {
        float swarmStrength = float.NegativeInfinity;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] == null || !swarms[i].isActiveAndEnabled)
            {
                continue;
            }

            if (swarms[i].GetSwarmStrength() > swarmStrength)
            {
                swarmStrength = swarms[i].GetSwarmStrength();
            }
        }
        return swarmStrength;
    }

    public void UpdateGroupBoidCount()
    {
        int oldGroupBoidCount = groupBoidCount;
        groupBoidCount = 0;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] == null)
            {
                continue;
            }
            groupBoidCount += swarms[i].GetCurrentBoidCount();
        }

        if (OnPlayerSwarmGroupSizeChanged != null && swarms.Count > 0 && swarms[0] != null)
        {
            OnPlayerSwarmGroupSizeChanged(groupID, groupBoidCount, GroupColor);
        }

        //  only Groupowners can send group update informations
        if (photonView.isMine && isPlayerGroup)
        {
            if (OnSwarmGroupSizeChanged != null)
            {
                OnSwarmGroupSizeChanged(oldGroupBoidCount, groupBoidCount);
            }

            CancelInvoke("CheckSplitAbilityAfterMerge");
            if (GuiGame.Instance != null)
            {
                if (CanSwarmBeSplitted())
                {
                    if (CanSwarmSplitCoolDownBeStartet())
                    {
                        StartSplittCoolDown();
                    }
                }
                else
                {
                    if (!IsSwarmBigEnoughToBeSplitted()) GuiGame.Instance.SetSplitButtonInActive();
                    if (IsSplitCooldownActive)
                    {
                        Invoke("CheckSplitAbilityAfterMerge", Balancing.Instance.SplittCoolDown*swarmUpgrades.SplitCoolDown);
                    }
                }
            }

            // add boids
            GameController.Instance.AddCollectedBoids(groupBoidCount - oldGroupBoidCount);
        }
        UpdateGroupStrength();
    }

    private void CheckSplitAbilityAfterMerge()
    {
        if (CanSwarmBeSplitted() && CanSwarmSplitCoolDownBeStartet())
        {
            StartSplittCoolDown();
        }
    }

    public ArmyUpgradeEffect GetSwarmUpgrades()
    {
        return swarmUpgrades;
    }

    public SwarmController.SwarmState GetCurrentSwarmState()
    {
        return currentSwarmState;
    }

    public void SetCurrentSwarmState(SwarmController.SwarmState swarmState)
    {
        currentSwarmState = swarmState;
    }

    public void AddSwarm(UnitValues unitValues, bool hasHero, bool respawn = false)
    {
        SwarmController swarm = GetSwarmFromGroupPool();
        if (swarm == null)
        {
            return;
        }
        swarm.InitSwarm(unitValues, swarmTarget, true);
        swarm.HasHero = hasHero;

        if (respawn)
        {
            if (groupHero != null)
            {
                groupHero.gameObject.SetActive(true);
                groupHero.transform.SetParent(swarm.transform);
                groupHero.transform.position = swarm.transform.position;
                groupHero.transform.localPosition = new Vector3(0.0f, 3.0f, 0.0f);
            }
            swarm.SetInvincible(GetInvincibleTimeForRespawn());
        }
    }

    public SwarmGroupController.RangeAttackInfo GetRangeAttackInfo()
    {
        int groupStrength = GetGroupStrength();
        SwarmGroupController.RangeAttackInfo rangeAttackInfo = new SwarmGroupController.RangeAttackInfo()
        {
            DamageVitality = (int)swarmRangeAttack.GetRangeAttackDamage(groupStrength, swarmUpgrades),
            DamageEnergy = (int)swarmRangeAttack.GetRangeAttackEnergyDamage(groupStrength, Balancing.HitIntensity.Regular),
            ImpactRadius = swarmRangeAttack.GetRangeAttackRadius(groupStrength),
            TimeTillImpact = GetRangeAttackArrowAirTime()
        };
        return rangeAttackInfo;
    }

    public float GetRangeAttackArrowAirTime()
    {
        return Balancing.Instance.RangeAttackDelay * swarmUpgrades.RangeAttackDelay;
    }

    public int GetGroupStrength()
    {
        return groupStength;
    }

    public void UpdateGroupStrength()
    {
        int groupStrengthCount = Balancing.Instance.MaxCollectableBoids.Count;
        for (int i = groupStrengthCount - 1; i > 0; i--)
        {
            if (groupBoidCount > Balancing.Instance.MaxCollectableBoids[i - 1])
            {
                groupStength = i;
                if (OnSwarmGroupStrengthChanged != null)
                {
                    OnSwarmGroupStrengthChanged(groupStength, groupID, photonView.isMine, isPlayerGroup);
                }

                return;
            }
        }

        groupStength = 0;
        if (OnSwarmGroupStrengthChanged != null)
        {
            OnSwarmGroupStrengthChanged(0, groupID, photonView.isMine, isPlayerGroup);
        }
    }

    /// <summary>
    /// Initialisate the Swarmgroup with the transmitted unit values.
    /// </summary>
    /// <param name="unitValues"></param>
    public void InitGroup(UnitValues unitValues)
    {
        groupID = unitValues.OwnerID;
        isPlayerGroup = (unitValues.PlayerType == 1);
        HeroId = unitValues.HeroID;
        if (unitValues.PlayerType == 2)
        {
            gameObject.AddComponent<SwarmGroupAIController>();
            isPlayerGroup = false;
        }

        rangeAttackUpgradeState = 0;
        if (unitValues.HasBallista >= 1) rangeAttackUpgradeState = 1;
        if (unitValues.HasCatapult >= 1) rangeAttackUpgradeState = 2;

        SwarmsController.Instance.AddGroup(this);
        currentlySpawned = true;
    }

    public bool IsMine()
    {
        return photonView.isMine & isPlayerGroup;
    }

    #region RANGE_ATTACK

    public bool CanFireRangeAttack()
    {
        if (IsRangeAttackCooldownActive)
        {
            return false;
        }

        if (CurrentSwarmEnergy.IsInNoEnergyState)
        {
            return false;
        }

        if (CurrentSwarmEnergy.CurrentEnergy < GetEnergyCostsForRangeAttack())
        {
            return false;
        }

        return true;
    }

    public float GetEnergyCostsForRangeAttack()
    {
        return Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce;
    }

    /// <summary>
    /// Request a range attack if possible on a local Cursor and prepare for target selection.
    /// </summary>
    /// <returns></returns>
    public bool StartPrepareRangeAttack()
    {
        if (CanFireRangeAttack())
        {
            networkSwarmGroup.SendPrepareRangeAttack();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts local the preparation for a range attack and does relevant changes to state and FX.
    /// </summary>
    public void RequestPrepareRangeAttack()
    {
        PrepareRangeAttack();
    }

    /// <summary>
    /// Starts the preparation for a range attack and does relevant changes to state and FX.
    /// </summary>
    private void PrepareRangeAttack()
    {
        if (currentSwarmState == SwarmController.SwarmState.RangeAttack)
        {
            currentSwarmState = SwarmController.SwarmState.Normal;
            if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
            {
                OnZoomInCameraForRangeAttack();
            }
            if (OnRangeAttackAborted != null)
            {
                OnRangeAttackAborted(groupID, photonView.isMine, isPlayerGroup);
            }
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }
        }
        else
        {
            currentSwarmState = SwarmController.SwarmState.RangeAttack;
            if (photonView.isMine && isPlayerGroup && OnZoomOutCameraForRangeAttack != null)
            {
                OnZoomOutCameraForRangeAttack(false);
            }
            if (OnRangeAttackInitialized != null)
            {
                OnRangeAttackInitialized(GetGroupId(), photonView.isMine, isPlayerGroup);
            }

            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].SwitchRangeAttack(SwarmController.SwarmState.RangeAttack);
                }
            }
        }
    }

    /// <summary>
    /// The direction from the group's center to the target, of the four that the attack's effect
    /// turns to. Vector3.Angle is unsigned (0..180), so a target to the left is mirrored to 180..360.
    /// </summary>
    public Enums.Direction GetRangeAttackDirection(Vector3 targetPos)
    {
        Vector3 rangeAttackVector = targetPos - GetGroupCenter();
        float rangeAttackDegree = Vector3.Angle(Vector3.forward, rangeAttackVector);
        if (rangeAttackVector.x < 0)
            rangeAttackDegree = 360 - rangeAttackDegree;
        return Helpers.GetFourDirectionFromAngle(rangeAttackDegree);
    }

    /// <summary>
    /// Sends the request for a range attack to target the givenposition on the network.
    /// </summary>
    /// <param name="targetPos"></param>
    public void StartFireRangeAttack(Vector3 targetPos)
    {
        CurrentSwarmEnergy.UseShootArrows();
        SwarmGroupController.RangeAttackInfo rangeAttackInfo = GetRangeAttackInfo();
        Enums.Direction rangeAttackDirection = GetRangeAttackDirection(targetPos);
        UnitCreator.Instance.CreateRangeAttackTargetZone(targetPos, rangeAttackInfo.DamageVitality, rangeAttackInfo.DamageEnergy, rangeAttackInfo.ImpactRadius, rangeAttackInfo.TimeTillImpact, rangeAttackUpgradeState
            , groupID, rangeAttackDirection);

        networkSwarmGroup.SendFireRangeAttack(targetPos);

        // remove ui in tutorial
        if (TutorialController.Instance.IsInTutorial && MissionController.Instance.GetCurrentMission() != null &&
                    MissionController.Instance.GetCurrentMission().MissionID.Equals("9"))
        {
            GUIController.Instance.ShowGameUI(false);
        }
    }

    public void StartTeleport(Vector3 targetPos)
    {
        networkSwarmGroup.SendTeleport(targetPos);
    }

    public void StartDropBomb(Vector3 targetPos)
    {
        UnitCreator.Instance.CreateBombImpactZone(targetPos, Balancing.Instance.PowerUpBombDamage, Balancing.Instance.PowerUpBombEnergyDamage, Balancing.Instance.PowerUpBombDamageImpactRadius, Balancing.Instance.PowerUpBombTimeTillArmed, groupID);
    }

    public void StartDropPoisionCloud(Vector3 targetPos)
    {
        StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
        CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);

        UnitCreator.Instance.CreatePoisonCloudZone(targetPos, (int)(Balancing.Instance.HeroPoisonCloudDamage * swarmUpgrades.PoisonDamage),
            (int)(Balancing.Instance.HeroPoisonCloudEnergyDamage * swarmUpgrades.PoisonDamage), Balancing.Instance.HeroPoisonCloudLifetime * swarmUpgrades.PoisonLifeTime, Balancing.Instance.HeroPoisonCloudRadius * swarmUpgrades.PoisonSize, Balancing.Instance.HeroPoisonCloudTimeTillActive, groupID);
        if (OnHeroVoodooPoisonCloudDropped != null) OnHeroVoodooPoisonCloudDropped(groupID);
    }

    /// <summary>
    /// Requests the range attack execution trough the network.
    /// </summary>
    /// <param name="targetPos"></param>
    public void RequestFireRangeAttack(Vector3 targetPos)
    {
        FireRangeAttack(targetPos);
    }

    /// <summary>
    /// Starts and manages the local range attack.
    /// </summary>
    /// <param name="targetPos"></param>
    private void FireRangeAttack(Vector3 targetPos)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].FireRangeAttack(targetPos);
                swarms[i].ChangeState(SwarmController.SwarmState.Normal);
            }
        }
        currentSwarmState = SwarmController.SwarmState.Normal;

        if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
        {
            OnZoomInCameraForRangeAttack();
        }

        if (CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce)
        {
            StartRangeAttackCooldown();
        }
        else
        {
            GuiGame.Instance.SetRangeAttackButtonInActive();
        }

        if (OnRangeAttackFired != null)
        {
            OnRangeAttackFired(GetGroupCenter(), groupID, photonView.isMine, isPlayerGroup);
        }
    }
    #endregion

    #region HERO_SKILLS

    public float GetEnergyCostsForHeroSkillUsage()
    {
        if (currentHeroSkill == null)
            return 0;

        return (int)currentHeroSkill.CastEnergyCost * CurrentSwarmEnergy.EnergyReduceFactor;
    }

    public void RequestPrepareHeroRangeAttack(int skillID = 0)
    {
        PrepareHeroRangeAttack();
    }

    public void RequestPrepareTeleport(int skillID = 0)
    {
        PrepareTeleport();
    }

    public void RequestStartActivateTerrorGoat(Vector3 position, Vector3 direction)
    {
        ActivateTerrorGoat(position, direction);
    }

    public void SendMoveTerrorGoat(Vector3 direction)
    {
        networkSwarmGroup.SendOnTerrorGoatMove(direction);
    }

    public void RequestSendOnTerrorGoatMove(Vector3 direction)
    {
        MoveTerrorGoat(direction);
    }

    public void SendExplodeTerrorGoat(Vector3 position)
    {
        networkSwarmGroup.SendOnTerrorGoatExplode(position);
    }

    public void RequestSendOnTerrorGoatExplode(Vector3 position)
    {
        ExplodeTerrorGoat(position);
    }

    public void SendOnTerrorGoatDeactivate()
    {
        networkSwarmGroup.SendTerrorGoatDeactivate();
    }

    public void RequestOnTerrorGoatDeactivate()
    {
        DeactivateTerrorGoat();
    }

    private void StartPrepareHeroRangeAttack(HeroSkill heroSkill)
    {
        if (CurrentSwarmEnergy.IsInNoEnergyState)
        {
            return;
        }
        if (CurrentSwarmEnergy.CurrentEnergy >= (int)heroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce)
        {
            networkSwarmGroup.SendPrepareHeroRangeAttack(heroSkill.ID);
        }
    }

    private void PrepareHeroRangeAttack()
    {
        if (currentSwarmState == SwarmController.SwarmState.HeroRangeAttack)
        {
            currentSwarmState = SwarmController.SwarmState.Normal;
            if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
            {
                OnZoomInCameraForRangeAttack();
            }
            if (OnHeroRangeAttackAborted != null)
            {
                OnHeroRangeAttackAborted(groupID, photonView.isMine, isPlayerGroup);
            }
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }
        }
        else
        {
            currentSwarmState = SwarmController.SwarmState.HeroRangeAttack;
            if (photonView.isMine && isPlayerGroup && OnZoomOutCameraForRangeAttack != null)
            {
                OnZoomOutCameraForRangeAttack(true);
            }
            if (OnHeroRangeAttackInitialized != null)
            {
                OnHeroRangeAttackInitialized(GetGroupCenter(), photonView.isMine, isPlayerGroup);
            }

            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].SwitchRangeAttack(SwarmController.SwarmState.HeroRangeAttack);
                }
            }
        }
    }

    private void StartPrepareTeleport(HeroSkill heroSkill)
    {
        networkSwarmGroup.SendPrepareTeleport(heroSkill.ID);
    }

    private void StartActivateTerrorGoat()
    {
        Vector3 direction = GetSwarmDirection();
        Vector3 position = GetGroupCenter();
        Vector2 envDimesions = EnvironmentController.Instance.GetEnvironmentDimension() / 2;
        float groupRadius = 30;

        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i].HasHero)
            {
                if (direction.magnitude < 0.05f)
                {
                    // if I am stunned, my direction is close to zero. Do let terror Goat come through the middle of my cluster from the wrong side.
                    // base this calculation relativly to the map center
                    direction = -swarms[i].GetSwarmPosition().normalized;
                }
                position = direction * (GetWholeSwarmGroupRadius() + 6) + swarms[i].GetSwarmPosition();
            }
        }
        // don't allow spawn out of bounds
        if (position.x <= -envDimesions.x)
        {
            position.x += groupRadius;
            direction.x = 1;
        }
        if (position.x >= envDimesions.x)
        {
            position.x -= groupRadius;
            direction.x = -1;
        }
        if (position.z <= -envDimesions.y)
        {
            position.z += groupRadius;
            direction.z = 1;
        }
        if (position.z >= envDimesions.y)
        {
            position.z -= groupRadius;
            direction.z = -1;
        }
        networkSwarmGroup.SendStartActivateTerrorGoat(Helpers.Vector3ToVector2(position), Helpers.Vector3ToVector2(direction));
    }

    private void PrepareTeleport()
    {
        if (currentSwarmState == SwarmController.SwarmState.Teleport)
        {
            currentSwarmState = SwarmController.SwarmState.Normal;
            if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
            {
                OnZoomInCameraForRangeAttack();
            }
            if (OnHeroTeleportAborted != null)
            {
                OnHeroTeleportAborted(groupID, photonView.isMine, isPlayerGroup);
            }
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }
        }
        else
        {
            currentSwarmState = SwarmController.SwarmState.Teleport;
            if (photonView.isMine && isPlayerGroup && OnZoomOutCameraForTeleporter != null)
            {
                OnZoomOutCameraForTeleporter((int)swarmUpgrades.CameraZoom);
            }
        }
    }

    public bool IsAlive()
    {
        return (this.swarms != null) && (this.swarms.Count > 0);
    }

    Coroutine spawnPoisonCloudTask;

    private void StartPreparePoisonCloud()
    {
        if (spawnPoisonCloudTask != null) return;

        int spawnAmount = Balancing.Instance.HeroPoisonCloudSpawnAmount;
        if (HeroSkillController.GetCountOfAvailableActiveHeroUpgrades(Player.Instance.CurrentNation.GetCurrentHero()) == 2)
        {
            spawnAmount = (int)(spawnAmount * Balancing.Instance.HeroPoisonCloudSpawnAmountMultiplier);
        }

        spawnPoisonCloudTask = StartCoroutine(SpawnPoisonClouds(spawnAmount, Balancing.Instance.HeroPoisonCloudSpawnFrequency));
    }

    private IEnumerator SpawnPoisonClouds(int amount, float interval)
    {
        for (int i = 0; i < amount; i++)
        {
            if (!IsAlive())
            {
                spawnPoisonCloudTask = null;
                yield break;
            }

            networkSwarmGroup.SendDropPoisonCloud(GetBombDropPointBehindSwarms());
            yield return new WaitForSeconds(interval);
        }

        spawnPoisonCloudTask = null;
    }

    private void ActivateTerrorGoat(Vector3 position, Vector3 direction)
    {
        StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
        CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
        currentSwarmState = SwarmController.SwarmState.TerrorGoat;
        if (GroupTerrorGoat != null)
        {
            GroupTerrorGoat.gameObject.SetActive(true);
            GroupTerrorGoat.Activate(position, direction, swarmUpgrades.GoatLifeTime);            
        }
        for (int i = 0; i < swarms.Count; i++)
        {
            swarms[i].ChangeState(SwarmController.SwarmState.TerrorGoat);
            // set all boids invincible to make "hide" effect
            swarms[i].CurrentSubSwarmState = SwarmController.SubSwarmState.Invincible;
        }
    }
    private void MoveTerrorGoat(Vector3 direction)
    {
        if (GroupTerrorGoat != null)
        {
            GroupTerrorGoat.Move(direction);
        }
    }
    private void ExplodeTerrorGoat(Vector3 position)
    {
        if (GroupTerrorGoat != null)
        {
            GroupTerrorGoat.StartExplosion(position);
        }
    }

    private void StartDeactivateTerrorGoat()
    {
        networkSwarmGroup.SendTerrorGoatDeactivate();
    }
    private void DeactivateTerrorGoat()
    {
        currentSwarmState = SwarmController.SwarmState.Normal;
        for (int i = 0; i < swarms.Count; i++)
        {
            swarms[i].ChangeState(SwarmController.SwarmState.Normal);
            swarms[i].CurrentSubSwarmState = SwarmController.SubSwarmState.Normal;
        }

        // recalculate strength for attack
        UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
    }

    void HandleOnIsNoEnergyState(bool isnoenergy, int groupid, bool ismine, bool isplayergroup)
    {
        if (groupid != GetGroupId()) return;

        if (currentSwarmState == SwarmController.SwarmState.HeroRangeAttack)
        {
            PrepareHeroRangeAttack();
        }
    }

    public bool CanUseHeroSkill(HeroSkill skill = null)
    {
        if (CurrentSwarmEnergy.IsInNoEnergyState)
        {
            return false;
        }

        if (IsHeroAbilityCooldownActive)
        {
            return false;
        }

        // Get current skill
        if (skill == null)
        {
            skill = currentHeroSkill;
        }

        if (skill == null)
        {
            return false;
        }

        return CurrentSwarmEnergy.CurrentEnergy >= (int)skill.CastEnergyCost * CurrentSwarmEnergy.EnergyReduceFactor;
    }

    public bool StartFireHeroRangeAttack(Vector3 targetPos)
    {
        if (!CanUseHeroSkill())
        {
            return false;
        }
        CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
        StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
        Enums.EffectType skillEffectType = currentHeroSkill.GetActiveSkillEffectType();
        int groupStrength = GetGroupStrength();
        float heroAttackRadius = Balancing.Instance.HeroAttackRadius;
        int heroAttackDamage = Mathf.RoundToInt(Balancing.Instance.HeroRangeAttackDamage[groupStrength] * swarmUpgrades.RangeAttackPower);
        int heroEnergyDamage = Balancing.Instance.HeroRangeEnergyDamage[groupStrength];
        bool isFullUpgrade = currentHeroSkill.IsActiveFullUpgrade;
        UnitCreator.Instance.CreateHeroRangeAttackTargetZone(targetPos, heroAttackDamage, heroEnergyDamage, heroAttackRadius, currentHeroSkill.CastTime, skillEffectType, isFullUpgrade, groupID);
        networkSwarmGroup.SendFireHeroRangeAttack((byte)skillEffectType, isFullUpgrade);
        return true;
    }

    public void RequestFireHeroRangeAttack(byte skillID, bool isFullUpgrade)
    {
        FireHeroRangeAttack((Enums.EffectType)skillID, isFullUpgrade);
    }

    private void FireHeroRangeAttack(Enums.EffectType skillEffectType, bool isFullUpgrade)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].SetHeroSkillFx(skillEffectType, isFullUpgrade, 0f);
                swarms[i].ChangeState(SwarmController.SwarmState.Normal);
            }
        }
        currentSwarmState = SwarmController.SwarmState.Normal;

        if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null)
        {
            OnZoomInCameraForRangeAttack();
        }

        if (OnHeroRangeAttackFired != null)
        {
            OnHeroRangeAttackFired(GetGroupCenter(), groupID, photonView.isMine, isPlayerGroup);
        }
    }
    #endregion

    #region SPLIT_ATTACK

    public bool SplitSwarm()
    {
        if (!CanSwarmBeSplitted())
        {
            return false;
        }

        networkSwarmGroup.SendSplit();
        return true;
    }

    /// <summary>
    /// Answers with the energy costs for a SplitAttack.
    /// </summary>
    /// <returns></returns>
    public float GetEnergyCostsForSplitAttack()
    {
        return Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce;
    }

    /// <summary>
    /// Requests a local Split-Event.
    /// </summary>
    public void RequestOnSplit()
    {
        IsSplitActive = true;
        Split();

        if (photonView.isMine)
        {
            if (CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce)
            {
                StartSplittCoolDown();
            }
            if (IsPlayerGroup())
            {
                InputController.Instance.ActionFreezeCoolDownIsActive = true;
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            networkSwarmGroup.SendGroupUpdate(
                GetGroupPackage(NetworkSwarmGroup.RequestType.Split),
                NetworkSwarmGroup.RequestType.Split);
        }
    }

    private void Split()
    {
        SwarmController[] currentSwarms = GetSwarms().ToArray();
        for (int i = 0; i < currentSwarms.Length; i++)
        {
            if (currentSwarms[i] != null)
            {
                currentSwarms[i].HandleSwarmSplit();
            }
        }

        if (currentSwarms.Length == 2 && IsPlayerGroup() && IsOwner())
        {
            MissionController.Instance.CheckMission(MissionType.Split, MissionTarget.SplitMaxUsage, 1);
        }

        if (OnGroupSplitStarted != null)
        {
            OnGroupSplitStarted(groupID);
        }
    }

    public void RequestDestroyOnMerge(int winnerId, Vector3 lastSwarmPositon, SwarmController.HitByType hitByType = SwarmController.HitByType.None)
    {
        if (winnerId == PhotonNetwork.player.ID)
        {
            if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Multiplayer)
            {
                GameController.Instance.RegisterKill();
            }
            if (Balancing.Instance.XpForKillActive)
            {
                GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpKillPlayer);
            }

            string killedPlayerName = string.Empty;
            foreach (SwarmGroupController group in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (group.groupID == groupID)
                {
                    if (group.IsPlayerGroup())
                    {
                        killedPlayerName = group.photonView.owner.name;
                    }
                    else
                    {
                        killedPlayerName = group.GetComponent<SwarmGroupAIController>().BotPlayer;
                    }
                    break;
                }
            }
            GUIController.Instance.ShowKilledPlayer(killedPlayerName);
        }

        heroSkillCounter = 0;
        RemovePotionBuffsAfterDeath();

        if (OnPlayerKilled != null)
        {
            OnPlayerKilled(groupID, winnerId, isPlayerGroup, hitByType);
        }

        if (PhotonNetwork.isMasterClient)
        {
            foreach (SwarmGroupController group in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (group.groupID == winnerId && winnerId != groupID)
                {
                    if (group.IsPlayerGroup())
                    {
                        LeaderboardController.Instance.AddScoreToPlayer(group.GetGroupId(), group.photonView.owner.userId, Balancing.Instance.PointsPerKill, 1, 0, 0, LeaderboardController.PointIncreaseSource.EnemyKilled);
                    }
                    else
                    {
                        LeaderboardController.Instance.AddScoreToBot(group.GetGroupId(), group.GetComponent<SwarmGroupAIController>().BotPlayer, Balancing.Instance.PointsPerKill, 1, 0, 0);
                    }
                    break;
                }
            }

            if (IsPlayerGroup())
            {
                LeaderboardController.Instance.AddScoreToPlayer(GetGroupId(), photonView.owner.userId, 0, 0, 1, 0, LeaderboardController.PointIncreaseSource.Mercenary);
            }
            else
            {
                LeaderboardController.Instance.AddScoreToBot(GetGroupId(), GetComponent<SwarmGroupAIController>().BotPlayer, 0, 0, 1, 0);
            }
        }

        if (photonView.isMine)
        {
            Color killedSwarmColor = Color.green;
            foreach (SwarmGroupController group in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (group.groupID == groupID)
                {
                    killedSwarmColor = group.GroupColor;
                }
            }
            StartCoroutine(PlayDeathAnimation(groupID, winnerId, lastSwarmPositon, winnerId == PhotonNetwork.player.ID, killedSwarmColor));
        }

        if (photonView.isMine && SwarmIndicatorController.Instance)
        {
            SwarmIndicatorController.Instance.RemoveSwarmInidicator(groupID);
        }

        if (groupHero != null)
        {
            groupHero.gameObject.SetActive(false);
        }
    }

    private IEnumerator PlayDeathAnimation(int id, int winnerId, Vector3 lastSwarmPositon, bool isWinner, Color killedSwarmColor)
    {
        if (isPlayerGroup && !isWinner || isPlayerGroup && winnerId == id)
        {
            CameraController.Instance.ZoomToLastSwarm(lastSwarmPositon);
            if (OnFocusOnDeathPosition != null)
            {
                OnFocusOnDeathPosition(true);
            }
        }

        GameObject tombStone = (GameObject)Instantiate(tombStonePrefab);
        tombStone.transform.position = lastSwarmPositon;
        tombStone.GetComponent<Tombstone>().Init(killedSwarmColor, isPlayerGroup && !isWinner || isPlayerGroup && winnerId == id);

        if (!isWinner)
        {
            yield return new WaitForSeconds(3f);
        }
        else
        {
            yield return new WaitForSeconds(4f);
        }

        if (isPlayerGroup && !isWinner || isPlayerGroup && winnerId == id)
        {
            PhotonPlayer killedByPlayer = new PhotonPlayer(true, 0, string.Empty);
            for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
            {
                if (SwarmsController.Instance.GetAllSwarmGroups()[i].groupID == winnerId)
                {
                    SwarmGroupController killGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (killGroup.GetComponent<SwarmGroupAIController>() != null)
                    {
                        killedByPlayer = new PhotonPlayer(true, killGroup.GetComponent<SwarmGroupAIController>().BotPlayer.GetHashCode() + 1000, killGroup.GetComponent<SwarmGroupAIController>().BotPlayer);
                    }
                    else
                    {
                        killedByPlayer = SwarmsController.Instance.GetAllSwarmGroups()[i].photonView.owner;
                    }
                }
            }

            if (OnFocusOnDeathPosition != null)
            {
                OnFocusOnDeathPosition(false);
            }

            if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Multiplayer)
            {
                GameController.Instance.RegisterDeath();
            }
            GUIController.Instance.ShowKilledByAndRespawnDelayed(killedByPlayer, 4.5f);
        }

        if (!isPlayerGroup)
        {
            if (AiVision != null)
            {
                AiVision.DisableAi();
            }
            Invoke("DelayedBotRespawn", 5f);
        }

        yield return new WaitForSeconds(3f);
        if (tombStone != null)
        {
            Destroy(tombStone);
        }
    }

    /// <summary>
    /// Sends a fight of swarm 1 (the winner) against swarm 2. A damage above 0 takes that many
    /// boids (the sword's, the protective shield's) instead of the damage of swarm 1's strength.
    /// </summary>
    public void SendFightSwarms(int swarmID1, int swarmID2, bool isSwarmStunned, int damage = 0, SwarmController.FightType fightType = SwarmController.FightType.Normal)
    {
        networkSwarmGroup.SendFightSwarms(swarmID1, swarmID2, isSwarmStunned, damage, fightType);
    }

    /// <summary>
    /// The swarm was hit by the terror goat of the group; a damage above 0 is the boid damage,
    /// otherwise the goat's damage upgrade sets it.
    /// </summary>
    public void SendHitByTerrorGoat(SwarmGroupController terrorGoatParentGroup, Vector3 collisionPosition, int swarmID, float damage = 0f)
    {
        float goatDamage = terrorGoatParentGroup.SwarmUpgrades.GoatDamage;
        DebugController.Log("--- SendHitByTerrorGoat - swarmUpgrades.GoatDamage: " + goatDamage);
        int boidDamage = damage > 0f ? Mathf.RoundToInt(damage) : (int)(Balancing.Instance.HeroTerrorGoatBoidDamage * goatDamage);
        int energyDamage = (int)(Balancing.Instance.HeroTerrorGoatEnergyDamage * goatDamage);
        networkSwarmGroup.SendHitByTerrorGoat(swarmID, terrorGoatParentGroup.groupID, collisionPosition, boidDamage, energyDamage);
    }

    /// <summary>
    /// Hit of an attack (bomb, dragon, ...) of the attacker's group on a swarm of this group. Every
    /// client sees the attack, the master client sends the hit once to all.
    /// </summary>
    public void SendHitByAttack(int swarmID, int attackerGroupID, int damage, SwarmController.HitByType hitByType)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        PhotonNetwork.RPC(photonView, "RequestHitByAttack", PhotonTargets.All, false, swarmID, attackerGroupID, damage, (byte)hitByType);
    }

    [PunRPC]
    void RequestHitByAttack(int swarmID, int attackerGroupID, int damage, byte hitByType)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null && swarms[i].GetSwarmId() == swarmID)
            {
                swarms[i].HitByRangeAttack(attackerGroupID, damage, 0, (SwarmController.HitByType)hitByType);
                break;
            }
        }
    }

    public void RequestFightSwarms(int swarmIDWinning, int swarmIDLosing, bool isSwarmStunned, int fixedDamage = 0, SwarmController.FightType fightType = SwarmController.FightType.Normal)
    {
        SwarmController winningSwarm = null;
        SwarmController loosingSwarm = null;
        List<SwarmGroupController> groupControllers = SwarmsController.Instance.GetAllSwarmGroups();
        for (int i = 0; i < groupControllers.Count; i++)
        {
            List<SwarmController> controllers = groupControllers[i].GetSwarms();
            for (int j = 0; j < controllers.Count; j++)
            {
                if (controllers[j].GetSwarmId() == swarmIDWinning)
                {
                    winningSwarm = controllers[j];
                    break;
                }
                if (controllers[j].GetSwarmId() == swarmIDLosing)
                {
                    loosingSwarm = controllers[j];
                    break;
                }
            }
        }

        if (winningSwarm == null || loosingSwarm == null)
        {
            Debug.LogWarning("### RequestFightSwarms - swarm lose or win is null - swarmIDWinning: " + swarmIDWinning + 
                " swarmIDLosing: " + swarmIDLosing);
            return;
        }

        if (UseFightTransferFx && winningSwarm.IsVisible && loosingSwarm.IsVisible)
        {
            GameObject fxObj = (GameObject)Instantiate(fightTransferFxPrefab);
            FightTransferFx fxTransfer = fxObj.GetComponent<FightTransferFx>();
            fxTransfer.Init(winningSwarm, loosingSwarm);
        }

        winningSwarm.StartFight(false);

        //stun swarm so it can't eat boids
        if (isSwarmStunned)
        {
            loosingSwarm.SlowDown();
        }

        int oldBoidCount = winningSwarm.GetCurrentBoidCount();
        int swarmStrength = winningSwarm.GetSwarmStrength(oldBoidCount);
        int damage = (int)Mathf.Ceil(Balancing.Instance.GetSwarmDamage(swarmStrength));

        if (damage < 1)
        {
            damage = 1;
        }

        //In PVP mode Swarm Upgrades are applied
		//Will need to be updated if Attack and Defense works different in modes
        damage = Mathf.RoundToInt(damage*(100+winningSwarm.SwarmUpgrades.Attack-loosingSwarm.SwarmUpgrades.Defense)/100);

        // A sword or shield hit takes the damage of its skill.
        if (fixedDamage > 0)
        {
            damage = fixedDamage;
        }

        if (damage < 1)
        {
            damage = 1;
        }

        damage = Mathf.Min(loosingSwarm.GetCurrentBoidCount(), damage);

        // tutorial hack: send only 1 boid to player Y
        if (TutorialController.Instance.CurrentTutorialStep == 0)
            if (loosingSwarm.IsPlayerSwarm())
                if(loosingSwarm.BoidCount > 1)
                    damage = 1;
                else
                    damage = 0;

        // subtract boids
        // A sword attack is paid by its skill card, not by the attacker's fight energy.
        if (fightType != SwarmController.FightType.Sword)
        {
		    winningSwarm.ParentGroup.CurrentSwarmEnergy.UseFight();
        }
	    loosingSwarm.ParentGroup.CurrentSwarmEnergy.UseFight();

        List<Boid> takenBoids = new List<Boid>();
        if (loosingSwarm.GetBoids() != null)
        {
            // visible boids are more valuable
            int numWorthyBoids = Mathf.Min(loosingSwarm.GetBoids().Count,
                Balancing.Instance.VisibleStartBoids[loosingSwarm.GetSwarmStrength()]);

            takenBoids = winningSwarm.AddBoidsAfterFight(damage, loosingSwarm.GetBoids(), numWorthyBoids);
        }
        if (winningSwarm.IsPlayerSwarm() && PhotonNetwork.player.Equals(winningSwarm.photonView.owner))
        {
            MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Soldier, damage);

            if (OnSwarmDealDamage != null)
            {
                OnSwarmDealDamage(winningSwarm, loosingSwarm, damage);
            }
        }

        if (loosingSwarm.IsPlayerSwarm() && PhotonNetwork.player.Equals(loosingSwarm.photonView.owner))
        {
            if (OnSwarmReceiveDamage != null)
            {
                OnSwarmReceiveDamage(loosingSwarm, winningSwarm, damage);
            }
        }

        // remove boids in temporary  pool for reincarnation 
        loosingSwarm.RemoveBoidsFromList(takenBoids);
        //remove boids physically
        loosingSwarm.ReduceBoidCount(damage);

        if (loosingSwarm.GetCurrentBoidCount() > 0)
        {
            loosingSwarm.StartFight(true);
        }

        //special handling for tutorial: add 1 boid to X, remove 1 boid from X - Player did a split to win fight
        if (loosingSwarm.IsPlayerSwarm())
        {
            if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
            {
                loosingSwarm.AddBoids(damage, false);
                winningSwarm.RemoveBoids(damage);
            }
        }

		winningSwarm.ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, false);
	    loosingSwarm.ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, false);

        if (loosingSwarm.GetCurrentBoidCount() <= 0)
        {
            SwarmsController.Instance.LastWinningSwarmGroup = winningSwarm.GetGroupId();
            SwarmsController.Instance.LastHitByType = SwarmController.HitByType.None;
            loosingSwarm.StopAndDeactivateSwarm(false);

            if (winningSwarm.IsPlayerSwarm() && PhotonNetwork.player.Equals(winningSwarm.photonView.owner))
            {
                if (CurrentActiveHeroEffectType == Enums.EffectType.WildStrike)
                    MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithNurgrimHeroSkill, 1);

                if (CurrentPowerUpManager.CurrentActivePowerUp == PowerUp.PowerUpType.PowerStar)
                    MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithPowerStar, 1);

                if (winningSwarm.CurrentSwarmState == SwarmController.SwarmState.Split)
                    MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithSplit, 1);
            }
        }
    }

    public void RequestHitByTerrorGoat(int swarmId, int terrorGoatGroupId, Vector3 collisionPosition, int boidDamage, int energyDamage)
    {
        SwarmController swarm = null;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i].GetSwarmId() == swarmId) swarm = swarms[i];
        }
        if (swarm != null)
        {
            swarm.HitByTerrorGoat(collisionPosition, boidDamage, energyDamage, true);
        }

        if (PhotonNetwork.isMasterClient)
        {
            List<SwarmGroupController> groupControllers = SwarmsController.Instance.GetAllSwarmGroups();
            for (int i = 0; i < groupControllers.Count; i++)
            {
                SwarmGroupController group = groupControllers[i];
                if (group.GetGroupId() == terrorGoatGroupId)
                {
                    SwarmController swarmThatGotHit = SwarmsController.Instance.GetSwarmControllerOfSwarmId(swarmId);
                    int scoreToAdd = 0;
                    if (swarmThatGotHit != null)
                    {
                        int neededboidCount = swarmThatGotHit.BoidCount;
                        if (neededboidCount > boidDamage)
                        {
                            scoreToAdd = boidDamage;
                        }
                        else
                        {
                            scoreToAdd = neededboidCount;
                        }
                    }
                    else
                    {
                        scoreToAdd = boidDamage;
                    }
                    if (group.IsPlayerGroup())
                    {
                        LeaderboardController.Instance.AddScoreToPlayer(group.GetGroupId(), group.GetPhotonUserId(), scoreToAdd, 0, 0, 0, LeaderboardController.PointIncreaseSource.TerrorGoatAttack);
                    }
                    else
                    {
                        LeaderboardController.Instance.AddScoreToBot(group.GetGroupId(), group.GetComponent<SwarmGroupAIController>().BotPlayer, scoreToAdd, 0, 0, 0);
                    }
                    break;
                }
            }
        }
    }

    public void SendMergeSwarms(int swarmID1, int swarmID2)
    {
        networkSwarmGroup.SendMergeSwarms(swarmID1, swarmID2);
    }

    public void RequestMergeSwarms(int swarmID1, int swarmID2)
    {
        SwarmController winningSwarmObject = null;
        SwarmController losingSwarmObject = null;

        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i].GetSwarmId() == swarmID1)
            {
                winningSwarmObject = swarms[i];
            }
            if (swarms[i].GetSwarmId() == swarmID2)
            {
                losingSwarmObject = swarms[i];
            }
        }

        if (winningSwarmObject != null && losingSwarmObject != null)
        {
            winningSwarmObject.AddBoidsAfterMerge(losingSwarmObject.BoidCount, losingSwarmObject.GetBoids());
            losingSwarmObject.StopAndDeactivateSwarm(true);
            winningSwarmObject.ChangeState(SwarmController.SwarmState.Normal);
        }

        UpdateGroupBoidCount();
    }

    public void HandleBorderCollision(Vector3 borderNormal)
    {
        if (OnBorderCollisionDetected != null)
        {
            OnBorderCollisionDetected(borderNormal);
        }
    }

    public void HandleRangeAttackZoneEntered()
    {
        if (OnEnteredRangeAttackZone != null)
        {
            OnEnteredRangeAttackZone();
        }
    }

    #endregion

    #endregion

    #region BOT_SECTION
    #region PROPERTIES

    public AiVision AiVision
    {
        get { return aiVision; }
        set { aiVision = value; }
    }
    #endregion

    #region METHODS

    private void SetBotDifficulty()
    {
        foreach (BotDifficulty botDifficulty in Balancing.Instance.BotDifficulties)
        {
            if (AiStrength == botDifficulty.Strength && AiVision != null)
            {
                AiVision.BotDifficulty = botDifficulty.Clone();
                break;
            }
        }
    }

    [ContextMenu("Set AiDriven")]
    public void BecomeAiDriven()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        SetBotDifficulty();

        isPlayerGroup = false;
        SetupSwarmForAi(true);
    }

    private void SetupSwarmForAi(bool isOfflinePlayerOverride = false)
    {
        if (!IsSetUpForAi())
        {
            SwarmGroupAIController swarmGroupAiController = UnitCreator.Instance.PrepareSwarnGroupForBotAi(this);
            swarmGroupAiController.ManualInit(this, isOfflinePlayerOverride);
        }

        if (AiVision != null)
        {
            AiVision.EnableAi();
        }
    }

    public void SetGoPlayerName(string nameOfPlayer, bool offlinePlayer)
    {
        string fullName = "Player(" + groupID + ") '" + nameOfPlayer + "'";

        if (offlinePlayer)
        {
            fullName += " - Offline";
        }

        if (!isPlayerGroup)
        {
            fullName += " [" + AiStrength + " Bot]";
        }
        else
        {
            fullName += " [Human]";
        }

        name = fullName;
    }

    public bool IsSetUpForAi()
    {
        if (AiVision == null)
        {
            return false;
        }
        if (swarmGroupAiController == null)
        {
            return false;
        }
        if (botAi == null)
        {
            return false;
        }
        return true;
    }

    public void SetBotAiReferences(GameObject botAiGo, SwarmGroupAIController aiController)
    {
        botAi = botAiGo;
        swarmGroupAiController = aiController;
    }

    private float CalcBoidCountDiff(int oldBoidCount, int newBoidCount)
    {
        return (oldBoidCount > 0) ? (100*newBoidCount/oldBoidCount - 100) : newBoidCount;
    }

    public void ReportSwarmFightResult(SwarmController swarm, int oldBoidCount, int newBoidCount)
    {
        if (AiVision != null && AiVision.MainAiBehaviorTree != null)
        {
            int boidChange = Mathf.RoundToInt(CalcBoidCountDiff(oldBoidCount, newBoidCount));
            string boidChangeEvent = (boidChange < 0) ? "OnLostSwarmFight" : "OnWonSwarmFight";
            AiVision.MainAiBehaviorTree.SendEvent<object>(boidChangeEvent, boidChange);
        }
    }


    private void HandleOnArmyCollision(SwarmController swarm1, SwarmController swarm2, Vector3 origin)
    {
        if (swarm1.GetGroupId() == groupID && swarm2.GetGroupId() != groupID)
        {
            // Potential fight detected
            if (AiVision != null && AiVision.MainAiBehaviorTree != null)
            {
                AiVision.MainAiBehaviorTree.SendEvent<object>("OnSwarmCollision", swarm2);
            }

        } else if (swarm2.GetGroupId() == groupID && swarm1.GetGroupId() != groupID)
        {
            // Potential fight detected
            if (AiVision != null && AiVision.MainAiBehaviorTree != null)
            {
                AiVision.MainAiBehaviorTree.SendEvent<object>("OnSwarmCollision", swarm1);
            }
        }
    }

    /// <summary>
    /// Uses a power-up: the given one (a live mission's bomb), or with None the one the group
    /// holds first.
    /// </summary>
    public void SendUsePowerUp(PowerUp.PowerUpType powerUpType = PowerUp.PowerUpType.None)
    {
        var spawnPosition = UnitCreator.Instance.EvaluateSpawnPosition(0, false);
        networkSwarmGroup.SendPowerUpUsed(powerUpType != PowerUp.PowerUpType.None ? powerUpType : CurrentPowerUpManager.CurrentPowerUpType, spawnPosition);
    }

    public void ReportObstacleCollision(SwarmController swarmController, Obstacle obstacle)
    {
        if (!isPlayerGroup && PhotonNetwork.isMasterClient)
        {
            AiVision.OnObstacleCollision(swarmController, obstacle);
        }
    }
    #endregion
    #endregion
    #region POWER_UPS

    public PowerUpManager CurrentPowerUpManager;

    public void RequestPowerUpUsed(PowerUp.PowerUpType powerUpType, Vector3 position)
    {
        CurrentPowerUpManager.UsePowerUp(powerUpType);
        foreach (SwarmController swarm in swarms)
        {
            swarm.SetPowerUpFx(powerUpType, CurrentPowerUpManager.GetPowerUpTimeLeft(powerUpType));
        }

        if (powerUpType == PowerUp.PowerUpType.BoidMagnet)
        {
            if (swarms.Count == 0)
            {
                return;
            }
            // Add boids to each swarm
            int boidsToAdd = Balancing.Instance.PowerUpBoidMagnetBoidCount/swarms.Count;
            foreach (SwarmController swarm in swarms)
            {
                swarm.AddBoidsFromMercenary(boidsToAdd, new[] {Vector3.zero}, false, true); // Zero Vector  does intensity +2 on hit effect
            }
        }

        if (PhotonNetwork.isMasterClient && powerUpType == PowerUp.PowerUpType.Bomb)
        {
            StartDropBomb(GetBombDropPointBehindSwarms());
        }

        if (powerUpType == PowerUp.PowerUpType.PowerStar)
        {
            foreach (SwarmController swarm in swarms)
            {
                swarm.SetPowerStar(Balancing.Instance.PowerUpStarDuration);

                if (PhotonNetwork.isMasterClient)
                {
                    UpdateGroup();
                }
            }
        }
    }

    private void ResetCurrentActiveHeroEffectType()
    {
        CurrentActiveHeroEffectType = Enums.EffectType.None;
    }

    private Vector3 GetBombDropPointBehindSwarms()
    {
        Vector3 swarmDirection = GetSwarmDirection();
        Vector3 dropPoint = -swarmDirection*GetWholeSwarmGroupRadius() + GetGroupCenter();
        // Range Attack: Prefer last swarm unit as origin of rangeAttack
        if (swarms.Count > 1)
        {
            List<Vector3> possibleDropPoints = new List<Vector3>();
            foreach (SwarmController swarm in swarms)
            {
                Vector3 swarmPos = swarm.GetSwarmPosition();
                Vector3 offset = swarmPos - GetGroupCenter();
                if (Vector3.Angle(offset, GetSwarmDirection()) < 90)
                {
                }
                else
                {
                    possibleDropPoints.Add(swarmPos);
                }
            }

            //Set Bomb where the swarm is the furthest away from the group-center
            Vector3? furthestSwarmPosition = null;
            float distnce = 0;
            foreach (var point in possibleDropPoints)
            {
                var newDistance = Vector3.Distance(GetGroupCenter(), point);
                if (furthestSwarmPosition == null || newDistance > distnce)
                {
                    distnce = newDistance;
                    furthestSwarmPosition = point;

                }
            }

            if (furthestSwarmPosition != null)
            {
                dropPoint = -swarmDirection*GetWholeSwarmGroupRadius() + (Vector3) furthestSwarmPosition;
            }
        }
        return dropPoint;
    }
    #endregion

    #region BUFFS

    public int ActiveBuffId { get; private set; }

    public void RequestAddPotionBuff(int activeBuffByPotionId)
    {
        if (photonView != null)
        {
            PhotonNetwork.RPC(photonView, "AddPotionBuff", PhotonTargets.All, false, activeBuffByPotionId);
        }
    }

    [PunRPC]
    void AddPotionBuff(int buffId)
    {
        var buff = BuffController.Instance.GetBuffByID(buffId);
        if (buff != null)
        {
            ActiveBuffId = buffId;
            DebugController.Log("Received AddPotionBuff(" + GetGroupId() + ", " + buff.Effect.EffectType + "(" + buffId + ")");
            ChangeSwarmUpgradeValue(buff.Effect.EffectType, buff.Effect.EffectValue );
            switch (buff.Effect.EffectType)
            {
                case (BuffEffect.BuffEffectType.PowerUpBomb):
                case (BuffEffect.BuffEffectType.PowerUpBoidMagnet):
                case (BuffEffect.BuffEffectType.PowerUpPowerStar):
                    break;
                default:
                    foreach (var swarmController in swarms)
                    {
                        if (swarmController != null)
                        {
                            swarmController.SetPotionFx(buff.Color);
                        }
                    }
                    break;
            }
        }
    }
    void RemovePotionBuff(int buffId)
    {
        var buff = BuffController.Instance.GetBuffByID(buffId);

        if (buff != null)
        {
            // Reset ActiveBuffByPotionId
            ActiveBuffId = 0;

            DebugController.Log("Received RemovePotionBuff(" + GetGroupId() + ", " + buff.Effect.EffectType + "(" + buffId + ")");
            switch (buff.Effect.EffectType)
            {
                case BuffEffect.BuffEffectType.PowerUpAllUpgrades:
                    swarmUpgrades = initSwamUpgrades.GetClone();
                    HasGoat = hasInitGoat;
                    HasDragon = hasInitDragon;
                    HasBallista = hasInitBallista;
                    HasCatapult = hasInitCatapult;
                    HasDoubleTrouble = hasInitDoubleTrouble;
                    currentHeroSkill = initHeroSkill;
                    break;
                default:
                    ChangeSwarmUpgradeValue(buff.Effect.EffectType, -buff.Effect.EffectValue );
                    break;
            }
        }
    }
    void RemovePotionBuffsAfterDeath()
    {
        if (ActiveBuffId > 0)
        {
            RemovePotionBuff(ActiveBuffId);
            ActiveBuffId = 0;
        }
    }
    private string GetPhotonUserId()
    {
        return photonView.owner.userId;
    }

    public void ChangeSwarmUpgradeValue(BuffEffect.BuffEffectType effectType, float value)
    {
        if (Math.Abs(value) < float.Epsilon && effectType != BuffEffect.BuffEffectType.PowerUpAllUpgrades) return;

        DebugController.Log("Changing Modifier " + effectType + " by " + value);
        switch (effectType)
        {
            case BuffEffect.BuffEffectType.XP:
                swarmUpgrades.Xp = BuffController.ChangeEffectModifier(swarmUpgrades.Xp, value);
                break;
            case BuffEffect.BuffEffectType.Gold:
                swarmUpgrades.Gold = BuffController.ChangeEffectModifier(swarmUpgrades.Gold, value);
                break;
            case BuffEffect.BuffEffectType.Attack:
                swarmUpgrades.Attack = BuffController.ChangeEffectModifier(swarmUpgrades.Attack, value);
                break;
            case BuffEffect.BuffEffectType.Defense:
                swarmUpgrades.Defense = BuffController.ChangeEffectModifier(swarmUpgrades.Defense, value);
                break;
            case BuffEffect.BuffEffectType.Speed:
                swarmUpgrades.Speed = BuffController.ChangeEffectModifier(swarmUpgrades.Speed, value);
                break;
            case BuffEffect.BuffEffectType.Energy:
                swarmUpgrades.EnergyMax = BuffController.ChangeEffectModifier(swarmUpgrades.EnergyMax, value);
                break;
            case BuffEffect.BuffEffectType.EnergyRegen:
                swarmUpgrades.EnergyRegeneration = BuffController.ChangeEffectModifier(swarmUpgrades.EnergyRegeneration, value);
                break;
            case BuffEffect.BuffEffectType.RangeAttack:
                swarmUpgrades.RangeAttackPower = BuffController.ChangeEffectModifier(swarmUpgrades.RangeAttackPower, value);
                break;
            case BuffEffect.BuffEffectType.CoolDown:
                swarmUpgrades.RangeAttackCoolDown = BuffController.ChangeEffectModifier(swarmUpgrades.RangeAttackCoolDown, value);
                swarmUpgrades.SplitCoolDown = BuffController.ChangeEffectModifier(swarmUpgrades.SplitCoolDown, value);
                swarmUpgrades.HeroSkillCoolDown = BuffController.ChangeEffectModifier(swarmUpgrades.HeroSkillCoolDown, value);
                break;
            case BuffEffect.BuffEffectType.PowerUpAllUpgrades:
                var armyUpgradeEffectsMaxedToLevelForAi = UpgradeController.Instance.GetAllArmyUpgradeEffectsForPotion();
                var heroUpgradeEffectsMaxedToLevelForAi = HeroSkillController.GetAllHeroUpgradeEffectsForPotion(hero, Enums.SkillType.Passive);
                armyUpgradeEffectsMaxedToLevelForAi.Add(heroUpgradeEffectsMaxedToLevelForAi);
                swarmUpgrades = armyUpgradeEffectsMaxedToLevelForAi;
                if (hero != null)
                {
                    currentHeroSkill = hero.GetHighestActiveHeroSkill();
                }
                HasGoat = true;
                HasDragon = true;
                HasBallista = true;
                HasCatapult = true;
                HasDoubleTrouble = true;
                break;
            default:
                DebugController.LogWarning (effectType + " not integrated!");
                break;
        }
        if (OnSwarmUpgradesChanged != null)
        {
            OnSwarmUpgradesChanged(GetGroupId());
        }
    }
    #endregion

    public void OnInitGroupUpdate(GroupPackage groupPackage, int targetId)
    {
        if (targetId != -1)
        {
            // if we transmit a target id the update is just for one player => all other ignore it
            if (PhotonNetwork.player.ID != targetId) return;
        }
        for (int i = 0; i < groupPackage.SwarmPackages.Count; i++)
        {
            // find swarm
            SwarmController localSwarm = GetSwarmFromGroupPool(groupPackage.SwarmPackages[i].SwarmID);
            if (localSwarm == null)
            {
                Debug.LogWarning("Didn't found a swarm in GetSwarmFromGroupPool(), probably deleted?");
                continue;
            }

            RemoveSwarmFromGroupPool(localSwarm);
            localSwarm.InitPackage(groupPackage.SwarmPackages[i],
                groupPackage.TargetPoint, (NetworkSwarmGroup.RequestType)groupPackage.RequestType);
        }
    }

    public void OnGroupUpdate(GroupPackage groupPackage)
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                for (int j = 0; j < groupPackage.SwarmPackages.Count; j++)
                {
                    if (swarms[i].GetSwarmId() == groupPackage.SwarmPackages[j].SwarmID)
                    {
                        swarms[i].SetSwarmDataPackage(groupPackage.SwarmPackages[j], groupPackage.Timestamp,
                            (NetworkSwarmGroup.RequestType)groupPackage.RequestType);
                        break;
                    }
                }
            }
        }
    }

    public void RequestDeactivateSwarm(int swarmID, bool isSwarmMerge)
    {
        if (OnSwarmDestroyWithID != null)
        {
            OnSwarmDestroyWithID(swarmID);
        }
        Vector3 swarmPosition = Vector3.zero;
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null && swarms[i].GetSwarmId() == swarmID)
            {
                SwarmsController.Instance.RemoveDestroyedSwarmFromStayAwayList(swarms[i]);
                swarmPosition = swarms[i].transform.position;
                // do not render fx animation for every swarm on swarm merge
                if ((!isSwarmMerge) && swarms[i].IsVisible)
                {
                    GameObject newSwarmFxObject = FXPool.Instance.GetPooledObject(FXPool.PoolType.DeathCloudFx);
                    if (newSwarmFxObject != null)
                    {
                        newSwarmFxObject.transform.position = swarmPosition;
                        newSwarmFxObject.SetActive(true);
                    }
                }

                swarms[i].DeactivateSwarm();
                AddSwarmToGroupPool(swarms[i]);
                swarms.Remove(swarms[i]);

                TransferGroupHero();
                break;
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            if (swarms.Count <= 0)
            {
                networkSwarmGroup.SendDestroyOnMerge(SwarmsController.Instance.LastWinningSwarmGroup,
                    swarmPosition, SwarmsController.Instance.LastHitByType);
            }
        }
    }

    public bool HasAiHeroSkill(HasHeroSkill.AiHeroSkill heroSkillType)
    {
        switch (heroSkillType)
        {
            case HasHeroSkill.AiHeroSkill.InstantRangeAttack:
                return HeroId == 101;
            case HasHeroSkill.AiHeroSkill.Shield:
                return HeroId == 102;
            case HasHeroSkill.AiHeroSkill.Charge:
                return HeroId == 100;
            default:
                return false;
        }
    }


    public bool UseHeroSkill()
    {
        if (CurrentSwarmEnergy.IsInNoEnergyState)
        {
            return false;
        }

        if (IsHeroAbilityCooldownActive)
        {
            return false;
        }

        if (hero == null)
        {
            return false;
        }

        currentHeroSkill = hero.GetCurrentActiveHeroSkill();

        if (currentHeroSkill == null)
        {
            return false;
        }

        if (currentHeroSkill != null)
        {
            for (int i = 0; i < currentHeroSkill.SkillEffects.Count; i++)
            {
                if (currentHeroSkill.SkillEffects[i].EffectType == Enums.EffectType.LightningStrike)
                {
                    StartPrepareHeroRangeAttack(currentHeroSkill);
                }
                else if (currentHeroSkill.SkillEffects[i].EffectType == Enums.EffectType.Teleporter)
                {
                    StartPrepareTeleport(currentHeroSkill);
                }
                else if (currentHeroSkill.SkillEffects[i].EffectType == Enums.EffectType.PoisonCloud)
                {
                    StartPreparePoisonCloud();
                }
                else if (currentHeroSkill.SkillEffects[i].EffectType == Enums.EffectType.TerrorGoat)
                {
                    StartActivateTerrorGoat();
                }
                else
                {
                    // Leave early if not enough Energy
                    if (!CanUseHeroSkill(currentHeroSkill))
                    {
                        DebugController.Log("Player " + groupID + " hasn't enough energy for heroskill " + currentHeroSkill.NameKey);
                        return false;
                    }
                    CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
                    if (CurrentSwarmEnergy.CurrentEnergy > (int)currentHeroSkill.CastEnergyCost*swarmUpgrades.EnergyReduce)
                    {
                        StartHeroAbilityCooldown((currentHeroSkill.CooldownTime) * swarmUpgrades.HeroSkillCoolDown);
                    }
                    networkSwarmGroup.SendUseHeroSkill(currentHeroSkill.ID);
                }
            }
        }
        else
        {
            DebugController.Log("Hero has no active skill");
        }

        if (OnHeroSkillUsed != null)
        {
            OnHeroSkillUsed(hero, GetGroupCenter());
        }

        return true;
    }

    public void RequestUseHeroSkill(int heroSkillID)
    {
        HeroSkill heroSkill = HeroSkillController.Instance.GetSkillByID(heroSkillID);
        if (heroSkill == null)
        {
            DebugController.LogWarning("heroSkillID " + heroSkillID + " not found");
            return;
        }
        for (int i = 0; i < heroSkill.SkillEffects.Count; i++)
        {
            if (heroSkill.SkillEffects[i].EffectType == Enums.EffectType.ProtectiveShield)
            {
                for (int boidIndex = 0; boidIndex < swarms.Count; boidIndex++)
                {
                    swarms[boidIndex].SetHeroSkillFx(heroSkill.SkillEffects[i].EffectType, heroSkill.IsActiveFullUpgrade, (int)heroSkill.SkillEffects[i].EffectTime);
                    swarms[boidIndex].SetInvincible((int)heroSkill.SkillEffects[i].EffectTime);
					UpdateGroup(NetworkSwarmGroup.RequestType.Update , true);
                }
                CurrentActiveHeroEffectType = Enums.EffectType.ProtectiveShield;

                Invoke("ResetCurrentActiveHeroEffectType", ((int)heroSkill.SkillEffects[i].EffectTime));
            }
            if (heroSkill.SkillEffects[i].EffectType == Enums.EffectType.WildStrike)
            {
                for (int boidIndex = 0; boidIndex < swarms.Count; boidIndex++)
                {
                    swarms[boidIndex].StartSpeedUp();
                    swarms[boidIndex].SetHeroSkillFx(heroSkill.SkillEffects[i].EffectType, heroSkill.IsActiveFullUpgrade, swarms[boidIndex].GetSpeedUpTime());
                }
                CurrentActiveHeroEffectType = Enums.EffectType.WildStrike;
				// Ultra Balancing Hack - "wild strike" effect might run longer than "speedup" effect, to allow enough distance to the pursuer
                Invoke("ResetCurrentActiveHeroEffectType", 3f);
            }
        }
    }

    //This is where you would write the data to send.  It will automatically be detected as the observed component is part of a prefab which has a PhotonView
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(refreshFlag);
            stream.SendNext(CurrentSwarmEnergy.CurrentEnergy);
        }
        else
        {
            refreshFlag = (bool)stream.ReceiveNext();
            CurrentSwarmEnergy.CurrentEnergy = (int)stream.ReceiveNext();
        }
    }

    #region BUFF

    private void CheckTempBuffs()
    {
        if (activeTempBuffs.Count == 0) return;
        foreach (var buff in activeTempBuffs)
        {
            if(buff.IsExpired())
            {
                expiredBuffs.Add(buff);
                RemoveTempBuffEffect(buff);
            }
        }
        foreach (var buff in expiredBuffs)
        {
            activeTempBuffs.Remove(buff);
        }
        expiredBuffs.Clear();
    }

    public List<TempBuff> GetActiveBuffs()
    {        
        return activeTempBuffs;
    }

    public void UpdateSwarmUpgrades()
    {
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].UpdateArmyUpgrades(swarmUpgrades);
            }
        }
    }

    public void AddTempBuff(BuffEffect.BuffEffectType buffType, int buffValue)
    {
        var tempBuff = new TempBuff() {Type = buffType, BuffValue = buffValue/100f, EndTime = Helpers.GetPhotonServerTime()};
        switch (buffType)
        {
            case BuffEffect.BuffEffectType.Attack:
                if (!IsTempBuffActive(buffType))
                {
                    swarmUpgrades.Attack += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpAttackDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;

            case BuffEffect.BuffEffectType.Defense:
                if (!IsTempBuffActive(buffType))
                {
                    swarmUpgrades.Defense += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpDefenseDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;

            case BuffEffect.BuffEffectType.Speed:
                if (!IsTempBuffActive(buffType))
                {
                    swarmUpgrades.Speed += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpSpeedDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;

            case BuffEffect.BuffEffectType.Energy:
                CurrentSwarmEnergy.CurrentEnergy = Mathf.RoundToInt(CurrentSwarmEnergy.CurrentEnergy + buffValue);
                break;

            default:
                DebugController.LogWarning("Unable to add TempBuff, not implemented BuffEffectType." + buffType);
                break;
        }

        UpdateSwarmUpgrades();
        if (IsPlayerGroup() && IsOwner() && OnPowerUpAdded != null)
        {
            OnPowerUpAdded(tempBuff);
        }
    }

    private void RemoveTempBuffEffect(TempBuff tempBuff)
    {
        switch (tempBuff.Type)
        {
            case BuffEffect.BuffEffectType.Attack:
                swarmUpgrades.Attack  -= tempBuff.BuffValue;
                break;

            case BuffEffect.BuffEffectType.Defense:
                swarmUpgrades.Defense -= tempBuff.BuffValue;
                break;

            case BuffEffect.BuffEffectType.Speed:
                swarmUpgrades.Speed  -= tempBuff.BuffValue;
                break;

            default:
                DebugController.LogWarning("Unable to remove TempBuff-Effect, unknown BuffEffectType." + tempBuff.Type);
                break;
        }
        UpdateSwarmUpgrades();

        if (IsPlayerGroup() && IsOwner() && OnPowerUpRemoved != null)
        {
            OnPowerUpRemoved(tempBuff.Type);
        }
    }

    private bool IsTempBuffActive(BuffEffect.BuffEffectType type)
    {
        return
            activeTempBuffs.Any(anActiveTempBuff => anActiveTempBuff.Type == type);
    }

    private void AddOrUpdateTempBuff(TempBuff tempBuff)
    {
        TempBuff addedBuff = null;
        foreach (var buff in activeTempBuffs)
        {
            if (buff.Type == tempBuff.Type)
            {
                addedBuff = buff;
                break;
            }
        }

        if (addedBuff != null)
        {
            addedBuff.EndTime += addedBuff.Duration;
        }
        else
        {
            activeTempBuffs.Add(tempBuff);
        }
    }
    #endregion

    #region ACTIVE_SKILLS

    /// <summary>
    /// The skill cards the army carries, each a component beside this controller.
    /// </summary>
    private List<ActiveSkill> activeSkills = new List<ActiveSkill>();

    /// <summary>
    /// The range attack every army is lent for an arrow festival live mission.
    /// </summary>
    private ActiveSkill liveMissionRangeAttack;

    /// <summary>
    /// The data of the hero's active skill, by hero and stars; null without a hero.
    /// </summary>
    public ActiveSkillData HeroSkillData { get; private set; }

    /// <summary>
    /// Stars of the hero's active skill, 0 without a hero.
    /// </summary>
    public int HeroStars
    {
        get { return HeroSkillData != null ? HeroSkillData.Stars : 0; }
    }

    /// <summary>
    /// The group belongs to the golden goat of a running golden goat live mission.
    /// </summary>
    public bool IsGoldenGoat
    {
        get
        {
            if (LiveMissionController.Instance == null || LiveMissionController.Instance.GetCurrentLiveMissionType() != LiveMissionType.GoldenGoat)
            {
                return false;
            }
            LiveMissionGoldenGoat goldenGoat = LiveMissionController.Instance.GetCurrentLiveMission() as LiveMissionGoldenGoat;
            return goldenGoat != null && goldenGoat.CurrentGoldGoatPlayerId == groupID;
        }
    }

    public Hero.HeroIds GetActiveHeroId()
    {
        return hero != null ? (Hero.HeroIds)hero.Id : Hero.HeroIds.None;
    }

    public List<ActiveSkill> GetActiveSkills()
    {
        return activeSkills;
    }

    /// <summary>
    /// The army's skill of the type that can be used now (a skill put aside for a live mission
    /// is not); null when it has none.
    /// </summary>
    public ActiveSkill GetActiveSkill(ActiveSkillType activeSkillType)
    {
        for (int i = 0; i < activeSkills.Count; i++)
        {
            if (activeSkills[i] != null && activeSkills[i].enabled && activeSkills[i].GetActiveSkillData() != null
                && activeSkills[i].GetActiveSkillData().SkillType == activeSkillType)
            {
                return activeSkills[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The army's skill of the type of its hero's active skill; null when it has none.
    /// </summary>
    public ActiveSkill GetActiveHeroSkill()
    {
        return HeroSkillData != null ? GetActiveSkill(HeroSkillData.SkillType) : null;
    }

    /// <summary>
    /// Equips the skill card in battle (on every client): it takes the place of the skill of the
    /// given type, or of none when a slot is free.
    /// </summary>
    public void QuickEquipActiveSkill(int skillId, ActiveSkillType skillTypeToReplace = ActiveSkillType.None)
    {
        PhotonNetwork.RPC(photonView, "RequestQuickEquipActiveSkill", PhotonTargets.All, false, skillId, (byte)skillTypeToReplace);
    }

    [PunRPC]
    void RequestQuickEquipActiveSkill(int skillId, byte skillTypeToReplace)
    {
        ActiveSkill replacedSkill = GetActiveSkill((ActiveSkillType)skillTypeToReplace);
        if (replacedSkill != null)
        {
            UnequipActiveSkill(replacedSkill);
        }

        int equippedSkills = activeSkills.Count - (liveMissionRangeAttack != null ? 1 : 0);
        if (SkillCardController.Instance == null || equippedSkills >= SkillCardController.Instance.GetMaxSelectedSkillCards())
        {
            return;
        }
        ActiveSkillData skillData = SkillCardController.Instance.GetSkillDataById(skillId);
        if (skillData != null)
        {
            // The player's own cards wear down; other armies use a copy.
            EquipActiveSkill(IsMine() ? skillData : skillData.CopyValues());
        }
    }

    /// <summary>
    /// The skills for a live mission: an arrow festival lends every army a range attack and puts
    /// the sword, shield and dragon aside; any other mission (None at its end) gives them back.
    /// </summary>
    public void UpdateActiveSkills(LiveMissionType liveMissionType)
    {
        bool isArrowFestival = liveMissionType == LiveMissionType.ArrowFestival;
        for (int i = 0; i < activeSkills.Count; i++)
        {
            ActiveSkillData skillData = activeSkills[i] != null ? activeSkills[i].GetActiveSkillData() : null;
            if (skillData != null && (skillData.SkillType == ActiveSkillType.Sword || skillData.SkillType == ActiveSkillType.Schild || skillData.SkillType == ActiveSkillType.Dragon))
            {
                activeSkills[i].enabled = !isArrowFestival;
            }
        }

        if (isArrowFestival && GetActiveSkill(ActiveSkillType.RangeAttack) == null && SkillCardController.Instance != null)
        {
            ActiveSkillData rangeAttackData = null;
            foreach (ActiveSkillData skillData in SkillCardController.Instance.GetAllSkillDatas().Values)
            {
                if (skillData.SkillType == ActiveSkillType.RangeAttack && (rangeAttackData == null || skillData.Stars < rangeAttackData.Stars))
                {
                    rangeAttackData = skillData;
                }
            }
            if (rangeAttackData != null)
            {
                rangeAttackData = rangeAttackData.CopyValues();
                rangeAttackData.Amount = 1;
                liveMissionRangeAttack = EquipActiveSkill(rangeAttackData);
            }
        }
        else if (!isArrowFestival && liveMissionRangeAttack != null)
        {
            UnequipActiveSkill(liveMissionRangeAttack);
            liveMissionRangeAttack = null;
        }
    }

    /// <summary>
    /// Shows or hides the effect of a skill on every swarm of the army.
    /// </summary>
    public void SetActiveSkillFX(ActiveSkillType activeSkillType, bool isActive)
    {
        if (swarms == null)
        {
            return;
        }
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] == null)
            {
                continue;
            }
            switch (activeSkillType)
            {
                case ActiveSkillType.Speed:
                    ActiveSkillSpeedFx speedFx = swarms[i].GetComponentInChildren<ActiveSkillSpeedFx>(true);
                    if (speedFx != null && speedFx.gameObject != swarms[i].gameObject)
                    {
                        speedFx.gameObject.SetActive(isActive);
                    }
                    break;
            }
        }
    }

    private void InitHeroSkillData()
    {
        HeroSkillData = null;
        if (hero == null || SkillCardController.Instance == null)
        {
            return;
        }
        // The player's own hero has the stars it was summoned with (as the hero menu and skill
        // button show them); another army's hero one star for each active skill it learned.
        int stars = Mathf.Clamp(HeroSkillController.GetCountOfAvailableActiveHeroUpgrades(hero), 1, 3);
        HeroSkillData = IsMine() ? SkillCardController.Instance.GetHeroSkillDataById(hero.GetActiveHeroSkillDataId())
            : SkillCardController.Instance.GetHeroSkillDataByHeroId(hero.Id, stars);
    }

    private void InitActiveSkills(List<int> skillIds, bool useOwnCards)
    {
        for (int i = 0; i < skillIds.Count; i++)
        {
            ActiveSkillData skillData = SkillCardController.Instance.GetSkillDataById(skillIds[i]);
            if (skillData != null)
            {
                EquipActiveSkill(useOwnCards ? skillData : skillData.CopyValues());
            }
        }
    }

    private ActiveSkill EquipActiveSkill(ActiveSkillData skillData)
    {
        Type skillComponentType = GetActiveSkillComponentType(skillData.SkillType);
        if (skillComponentType == null)
        {
            return null;
        }
        ActiveSkill activeSkill = (ActiveSkill)gameObject.AddComponent(skillComponentType);
        activeSkills.Add(activeSkill);
        activeSkill.InitSkillData(skillData);
        return activeSkill;
    }

    private void UnequipActiveSkill(ActiveSkill activeSkill)
    {
        activeSkills.Remove(activeSkill);
        Destroy(activeSkill);
    }

    private static Type GetActiveSkillComponentType(ActiveSkillType activeSkillType)
    {
        switch (activeSkillType)
        {
            case ActiveSkillType.RangeAttack:
                return typeof(ActiveSkillRangeAttack);
            case ActiveSkillType.Split:
                return typeof(ActiveSkillSplit);
            case ActiveSkillType.Speed:
                return typeof(ActiveSkillSpeed);
            case ActiveSkillType.Sword:
                return typeof(ActiveSkillSword);
            case ActiveSkillType.Schild:
                return typeof(ActiveSkillShield);
            case ActiveSkillType.Dragon:
                return typeof(ActiveSkillDragon);
            default:
                return null;
        }
    }
    #endregion

    #region EMOJIS

    private void HandleOnEmojiSelected(int emojiId)
    {
        // Only the local player's army sends the emoji the player picked.
        if (IsMine())
        {
            PhotonNetwork.RPC(photonView, "RequestEmoji", PhotonTargets.All, false, emojiId);
        }
    }

    [PunRPC]
    void RequestEmoji(int emojiId)
    {
        if (OnEmojiRequested != null)
        {
            OnEmojiRequested(photonView.ownerId, GetGroupCenter(), emojiId, groupID, GetPlayerName(), isPlayerGroup);
        }
    }
    #endregion

    #region BOID_POOLING
    void AddSwarmToGroupPool(SwarmController swarm)
    {
        swarmPool.Add(swarm);
        swarm.gameObject.SetActive(false);
    }

    SwarmController GetSwarmFromGroupPool()
    {
        SwarmController newSwarm = null;
        //Mandatory Fill, when empty:
        if (swarms.Count + swarmPool.Count < SwarmPoolSize)
        {
            DebugController.LogWarning("No Swarm in SwarmPool left. Search for SwarmController in GameObject Children.");
            // lets try to find it in the GO Hierarchy
            var swarmsInGO = gameObject.GetComponentsInChildren<SwarmController>();
            foreach (var swarmInGO in swarmsInGO)
            {
                if (!swarmInGO.gameObject.activeSelf)
                {
                    swarmPool.Add(swarmInGO);
                }
            }
        }

        int lowestIDFromPoolSwarms = 100000;

        for (int i = 0; i < swarmPool.Count; i++)
        {
            if (swarmPool[i].gameObject.activeSelf == false)
            {
                if (lowestIDFromPoolSwarms > swarmPool[i].GetSwarmId())
                {
                    lowestIDFromPoolSwarms = swarmPool[i].GetSwarmId();
                    newSwarm = swarmPool[i];
                }
            }
        }

        RemoveSwarmFromGroupPool(newSwarm);

        return newSwarm;
    }

    SwarmController GetSwarmFromGroupPool(int swarmID)
    {
        for (int i = 0; i < swarmPool.Count; i++)
        {
            if (swarmPool[i].GetSwarmId() == swarmID)
            {
                return swarmPool[i];
            }
        }

        //Mandatory Fill, when empty:
        var swarmsInGO = gameObject.GetComponentsInChildren<SwarmController>();
        foreach (var swarmInGO in swarmsInGO)
        {
            if (swarmInGO.GetSwarmId() == swarmID)
            {
                return swarmInGO;
            }
        }

        return null;
    }

    void RemoveSwarmFromGroupPool(SwarmController swarm)
    {
        if (swarm != null)
        {
            swarm.gameObject.SetActive(true);
            swarmPool.Remove(swarm);
            if (!swarms.Contains(swarm))
            {
                swarms.Add(swarm);
            }
        }
    }
    #endregion

    #region TEMP_POOL
    public void AddGroupPoolBoids(int swarmID, Boid boid)
    {
        if (tmpPoolBoids.ContainsKey(swarmID))
        {
            tmpPoolBoids[swarmID].Add(boid);
        }
        else
        {
            List<Boid> tmpBoids = new List<Boid>();
            tmpBoids.Add(boid);
            tmpPoolBoids.Add(swarmID, tmpBoids);
        }
        boid.IsCurrentlyInBoidPool = true;

        if (boid != null)
        {
            // move to a later stage to keep visualisation
            boid.gameObject.SetActive(false);
        }
    }
    public List<Boid> GetGroupPoolBoids(int swarmID)
    {
        foreach (KeyValuePair<int, List<Boid>> tmpPoolBoid in tmpPoolBoids)
        {
            if (tmpPoolBoid.Key == swarmID)
            {
                return tmpPoolBoid.Value;
            }
        }
        return null;
    }

    public void RemoveBoidsFromGroupPool(int swarmID)
    {
        if (tmpPoolBoids.ContainsKey(swarmID))
        {
            tmpPoolBoids.Remove(swarmID);
        }
    }

    #endregion

    public Boid GetHero()
    {
        return groupHero;
    }

    public SpriteRenderer GetHeroSpriteRenderer()
    {
        return groupHeroSpriteRenderer;
    }

    #region PUBLIC_DELEGATES
    public delegate void OnBorderCollisionDetectedHandler(Vector3 borderNormal);
    public delegate void OnEnteredRangeAttackZoneHandler();
    public delegate void OnEmojiRequestedHandler(int photonActorId, Vector3 pos, int emojiId, int swarmGroupID, string playerName, bool isPlayerGroup);
    public delegate void OnFocusOnDeathPositionHandler(bool focusOn);
    public delegate void OnGroupSlitEndedHandler(int groupId);
    public delegate void OnGroupSplitStartedHander(int groupId);
    public delegate void OnHeroRangeAttackAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroRangeAttackFiredHandler(Vector3 origin, int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroRangeAttackInitializedHandler(Vector3 origin, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroSkillUsedHandler(Hero hero, Vector3 origin);
    public delegate void OnHeroTeleportAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroTeleportHandler(int groupId, bool appear);
    public delegate void OnHeroVoodooPoisonCloudDroppedHandler(int groupId);
    public delegate void OnNewSwarmGroupMoveOrderHandler(int ownerId, Vector3 targetPoint);
    public delegate void OnPlayerKilledHandler(int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType);
    public delegate void OnPlayerSwarmGroupSizeChangedHandler(int playerId, int newAmount, Color color);
    public delegate void OnPowerUpAddedHandler(TempBuff buff);
    public delegate void OnPowerUpRemovedHandler(BuffEffect.BuffEffectType buffEffect);
    public delegate void OnRangeAttackAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnRangeAttackFiredHandler(Vector3 origin, int grouID, bool isMine, bool isPlayerGroup);
    public delegate void OnRangeAttackInitializedHandler(int swarmID, bool isMine, bool isPlayerGroup);
    public delegate void OnShowHideGroupHandler(int groupID, bool isMine, bool isPlayerGroup, bool isHidden);
    public delegate void OnSwarmCenterUpdatedHandler(int groupId, Vector3 swarmCenterPosition);
    public delegate void OnSwarmDealDamageHandler(SwarmController swarm, SwarmController otherSwarm, int dmg);
    public delegate void OnSwarmDestoyHandler(SwarmController swarmController);
    public delegate void OnSwarmDestroyWithIDHandler(int swarmID);
    public delegate void OnSwarmGroupSizeChangedHandler(int oldAmount, int newAmount);
    public delegate void OnSwarmGroupStrengthChangedHandler(int newGroupStrength, int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnSwarmReceiveDamageHandler(SwarmController swarm, SwarmController otherSwarm, int dmg);
    public delegate void OnSwarmUpgradesChangedHandler(int playerId);
    public delegate void OnZoomInCameraRangeAttackHandler();
    public delegate void OnZoomOutCameraForRangeAttackHandler(bool isHeroRangeAttack);
    public delegate void OnZoomOutCameraForTeleporterHandler(int zoomFactor);
    #endregion

    public struct RangeAttackInfo
    {
        public int DamageVitality;
        public int DamageEnergy;
        public float ImpactRadius;
        public float TimeTillImpact;
    }
}
