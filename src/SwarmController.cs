/*
 * Runs one army (a "swarm") of soldier sprites under a Photon-synced SwarmGroupController. It
 * holds the swarm's boid count, its boid objects, position, direction and states, and raises
 * static events for other systems. Each fixed step, FixedUpdate calls SetPosition to advance the
 * simulated position, pushes it out of stronger swarms and obstacles, ticks the invincibility and
 * power-star timers and moves the boid objects; Update only interpolates the transform between the
 * last two simulated positions. Every count change goes through the BoidCount setter, which
 * refreshes the UI, strength events and formation. InitSwarm depends on OnEnable having created
 * the tree list and on the transform parent carrying the SwarmGroupController.
 */
using JalraRia.Environment;
using JalraRia.SwarmLogic;
using JalraRia.ConquerObject;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// This controller handles the one, entire swarm consisting of many boids
/// </summary>
[Serializable]
public class SwarmController : Photon.MonoBehaviour
{
    /// <summary>
    /// Rotated toward SwarmDirection in FixedUpdate. Its SwarmCenter component supplies the radius
    /// used for boid movement, the collider size and the check that pulls stray boids back.
    /// </summary>
    public GameObject SwarmCenter;

    /// <summary>
    /// InitSwarm appends SwarmCenter here. GetSwarmCenter reads entries by group id minus one, so
    /// the entry added there is found with id 1.
    /// </summary>
    public List<GameObject> SwarmCenterList;

    /// <summary>
    /// Turns a boid count into a strength level. That level indexes most Balancing tables used
    /// here: radius, speed, split time, rotation and visible boid counts.
    /// </summary>
    public SwarmStrength SwarmStrength;

    public SwarmBottom SwarmBottom;

    public ArmyUpgradeEffect SwarmUpgrades; //makes current soldier upgrades available to all (needed in network)

    /// <summary>
    /// Event handler called when the first swarm is spawned in the level.
    /// </summary>
    public static event OnSwarmIsSpawnedHandler OnSwarmIsSpawned;

    /// <summary>
    /// Raised from ActivateSwarm only for the locally owned player-controlled swarm.
    /// </summary>
    public delegate void OnSwarmIsSpawnedHandler();

    /// <summary>
    /// Event handler called when an existing swarm is splitted into two new swarms by the split
    /// skill, with the reach of the shock wave it sends ahead.
    /// </summary>
    public static event OnSwarmSplittedHandler OnSwarmSplit;

    /// <summary>
    /// Raised by SplitSwarm only when a positive shock wave scale was passed.
    /// </summary>
    public delegate void OnSwarmSplittedHandler(SwarmController swarm, int shockWaveScale);

    /// <summary>
    /// Event handler called if the boid count of the plyears swarm changed.
    /// </summary>
    public static event OnPlayerSwarmBoidCountChangedHandler OnPlayerSwarmBoidCountChanged;

    /// <summary>
    /// Raised by the BoidCount setter only when this is the player-controlled swarm owned by the
    /// local Photon player.
    /// </summary>
    public delegate void OnPlayerSwarmBoidCountChangedHandler(SwarmController swarm);

    /// <summary>
    /// Event handler called when a swarm is created in the scene.
    /// </summary>
    public static event OnSwarmCreatedHandler OnSwarmCreated;

    /// <summary>
    /// Raised from OnPhotonInstantiate with the UnitValues decoded from the instantiation data.
    /// </summary>
    public delegate void OnSwarmCreatedHandler(SwarmController swarm, UnitValues unitValues);

    /// <summary>
    /// Event handler called when a swarm becomes hidden by trees.
    /// </summary>
    public static event OnShowHideSwarmHandler OnShowHideSwarm;

    /// <summary>
    /// Raised by ShowSwarm with false and by HideSwarm with true, so it also fires when the UI
    /// tween is skipped because the swarm UI is inactive.
    /// </summary>
    public delegate void OnShowHideSwarmHandler(SwarmController swarm, bool isHidden);

    /// <summary>
    /// Event handler called when a swarm enters a tree it hides in.
    /// </summary>
    public static event OnSwarmBecameHiddenByTreesHandler OnSwarmBecameHiddenByTrees;

    /// <summary>
    /// Raised by AddHideInThisTree the first time a given tree id is added. The swarm may still be
    /// visible at that point, because hiding needs more trees than the strength threshold.
    /// </summary>
    public delegate void OnSwarmBecameHiddenByTreesHandler(int swarmOwnerId, Vector3 origin);

    /// <summary>
    /// Raised by ShowSwarmAfterHiddenInTrees with the Photon owner id, whereas the hidden event
    /// passes groupID.
    /// </summary>
    public static event OnSwarmExitHiddenByTreesHandler OnSwarmExitHiddenByTrees;

    public delegate void OnSwarmExitHiddenByTreesHandler(int swarmOwnerId, Vector3 origin);

    /// <summary>
    /// Raised at the end of AddBoidsFromMercenary on every client that runs it, not only on the
    /// master client.
    /// </summary>
    public static event OnSwarmPickedUpMercenariesHandler OnSwarmPickedUpMercenaries;

    public delegate void OnSwarmPickedUpMercenariesHandler(int swarmOwnerId, Vector3 origin);

    /// <summary>
    /// Event handler called when a swarm is stop moving (is inside the target area).
    /// </summary>
    public static event OnWholeSwarmGroupStoppedHandler OnWholeSwarmGroupStopped;

    /// <summary>
    /// Raised by SetPosition when the swarm reaches the group-center target while it is the only
    /// swarm of its group.
    /// </summary>
    public delegate void OnWholeSwarmGroupStoppedHandler(int ownerId);

    /// <summary>
    /// Raised with true by SlowDown and by the range and terror goat bomb hits, and with false by
    /// SetPosition once the slow window has passed while the swarm is moving.
    /// </summary>
    public static event OnSlowDownSwarmHandler OnSlowDown;

    /// <summary>
    /// The bool is true when a slow-down starts and false when it ends.
    /// </summary>
    public delegate void OnSlowDownSwarmHandler(SwarmController swarm, bool slowDown);
    
    /// <summary>
    /// Fired by the sub-state setter whenever the swarm leaves or re-enters Normal, so entering
    /// PowerStar also fires it with true.
    /// </summary>
    public static event OnInvincibleSwarmHandler OnInvincibleSwarm;

    public delegate void OnInvincibleSwarmHandler(SwarmController swarm, bool isInvicible);

    /// <summary>
    /// Fired by the sub-state setter only when PowerStar is entered or left.
    /// </summary>
    public static event OnPowerStarSwarmHandler OnPowerStarSwarm;

    public delegate void OnPowerStarSwarmHandler(SwarmController swarm, bool isPowerStarActivated);

    /// <summary>
    /// Raised only by DeactivateSwarm, with the swarm id and its last simulated position.
    /// </summary>
    public static event OnSwarmDestroyedHandler OnSwarmDestroyed;

    public delegate void OnSwarmDestroyedHandler(int swarmId, Vector3 origin);

    /// <summary>
    /// Raised from the BoidCount setter only while the swarm is visible, with the group id, the
    /// direction of change and the new strength.
    /// </summary>
    public static event OnSwarmStrengthChangedHandler OnSwarmStrengthChanged;

    public delegate void OnSwarmStrengthChangedHandler(int ownerId, bool increased, int newStrength);

    /// <summary>
    /// Raised only while the swarm is visible and not in the Split state; the bool is true on a
    /// level up.
    /// </summary>
    public static event OnSwarmLeveledHandler OnSwarmLeveled;

    public delegate void OnSwarmLeveledHandler(int groupId, bool grow);

    /// <summary>
    /// Event handler called when the shields of a swarm of the group change.
    /// </summary>
    public static event OnSwarmShieldCountChangedHandler OnSwarmShieldCountChanged;

    /// <summary>
    /// Raised by ActivateShield with the group id and the shield count after clamping.
    /// </summary>
    public delegate void OnSwarmShieldCountChangedHandler(int groupId, int shieldCount);

    /// <summary>
    /// Sent each network tick as a byte in OnPhotonSerializeView, so every client must keep the
    /// same values.
    /// </summary>
    public enum SwarmState
    {
        Normal = 0,
        /// <summary>
        /// SplitSwarm writes the value 1 into UnitValues.SwarmState, and InitSwarm compares against
        /// 1 to recognise the new half of a split.
        /// </summary>
        Split = 1,
        RangeAttack,
        HeroRangeAttack,
        Spawn,
        Teleport,
        /// <summary>
        /// While in this state, the ends of the invincibility and power-star timers do not reset
        /// the sub-state, and StopSpeedUp and arrival at the group center keep the state.
        /// </summary>
        TerrorGoat, //for network situations: this swarm will stop and deactivate after TG stop and deactivate
        /// <summary>
        /// Set by SetPosition when the swarm comes to rest at its group-center target.
        /// </summary>
        Idle
    }

    /// <summary>
    /// Carried as a byte in SwarmPackage and applied on other clients through the
    /// CurrentSubSwarmState setter, so value order must match on all clients.
    /// </summary>
    public enum SubSwarmState
    {
        Invincible = 0,
        Normal = 1,
        PowerStar,
        None,
        Inactive,
        Fighting,
        InCage,
        WholeSwarm,
        Zero
    }
        
    public enum SwarmAnimation
    {
        Idle = 0,
        Move,
        Fight,
        RangeAttack,
        BoidDeath,
        Collect,
        Fire
    }

    /// <summary>
    /// The HitByType passed to a range hit that destroys the swarm is stored in
    /// SwarmsController.LastHitByType. The first five values also select a kill mission for the
    /// attacker.
    /// </summary>
    public enum HitByType
    {
        RangeAttack = 0,
        HeroRangeAttack = 1,
        Bomb = 2,
        BombByRangeAttack = 3,
        PoisonCloud = 4,
        Dragon = 5,
        TerrorGoat = 6,
        BombExploded = 7,
        BombExplodedByRemote = 8,
        None = 9
    }

    /// <summary>
    /// How a fight was started: a collision of armies, or a sword attack with the damage of the
    /// sword skill.
    /// </summary>
    public enum FightType
    {
        Normal = 0,
        Sword = 1
    }

    //The swarm may stay awayt from these swarms if they have more bots
    public List<SwarmController> StayAwayFromThisSwarms = new List<SwarmController>();

    //The swarm may stay awayt from these terrorGoats
    public List<TerrorGoat> StayAwayFromThisTerrorGoats = new List<TerrorGoat>();

    //The swarm may stay awayt from these obstacles
    public List<Obstacle> StayAwayFromThisObstacles = new List<Obstacle>();

    /// <summary>
    /// Set normalized by the move tasks and by split, and overwritten by network reads. SetPosition
    /// normalizes its own copy again before using it.
    /// </summary>
    public Vector3 SwarmDirection;

    /// <summary>
    /// When true, SetPosition stops advancing the swarm and SwarmSpeedPerSecond reports 0.
    /// </summary>
    public bool SwarmAtTarget;

    /// <summary>
    /// Switched on by ActivateSwarm; SetSwarmToRoundFinished and StopAndDeactivateSwarm switch it
    /// off. While it is false, the move requests return early and SetPosition does not move.
    /// </summary>
    public bool CanMoveSwarm;

    public bool HasHero { get; set;}

    /// <summary>
    /// newSwarmSpeed is a distance per fixed step, so it is scaled to per second. Example: 0.1
    /// units per step with a fixedDeltaTime of 0.02 gives 0.1 × 50 = 5 units per second.
    /// </summary>
    public float SwarmSpeedPerSecond
    {
        get
        {
            if (SwarmAtTarget) 
            { 
                return 0.0f; 
            }

            return (newSwarmSpeed * (1.0f / Time.fixedDeltaTime));
        }
    }

    public float IdleSpeed = 0.01f;
    public float IdleMultSeparation = 0.5f;
    public float IdleMultCohesion = 0.01f;
    public float IdleMultAlignment = 0.125f;
    public float Neighborhood = 5f;
    public float MinDistanceToNeighbor = 2.5f;
    public float BoidTargetingFactor = 1f;
    public float BoidInitBoundary = 3f;

    /// <summary>
    /// Holds only the soldier objects that exist in the scene. Its length follows
    /// GetVisibleBoidCountOfGivenBoidCount, not BoidCount itself.
    /// </summary>
    [SerializeField]
        List<Boid> boids = new List<Boid>(); //swarm population

    List<Boid> specialBoids = new List<Boid>(); //the types of boids for terrorGoats, catapults...
        
    /// <summary>
    /// Rebuilt by UpdateCompleteBoidList as soldiers, then special boids, then the hero. Animation,
    /// movement and parenting loops run over it, so it must be refreshed after any change to boids
    /// or specialBoids.
    /// </summary>
    List<Boid> completeBoidList = new List<Boid>();

    //Zoom/Fade
    public bool IsVisible; 

    [SerializeField]
        SwarmState currentSwarmState;

    [SerializeField]
        SubSwarmState currentSubSwarmState;
    /// <summary>
    /// Only read inside the CurrentSubSwarmState setter, to compare the previous state with the new
    /// one.
    /// </summary>
    SubSwarmState _oldSubState;

    /// <summary>
    /// Last alpha applied by a fade step. ShowSwarm and HideSwarm start their tweens from it, so a
    /// fade reversed halfway continues smoothly.
    /// </summary>
    float currentAlpha = 1;

    /// <summary>
    /// Last position received from the network. It is copied into currentPosition only while sync
    /// is on.
    /// </summary>
    Vector3 correctPlayerPos = Vector3.zero;

    /// <summary>
    /// Only the Circle case is handled by SetRotation, MoveBoidsIntoFormation and
    /// UpdateArmyUpgrades.
    /// </summary>
    SwarmFormation currentSwarmFormation;

    /// <summary>
    /// Scratch fields shared by many methods. Each writer sets them right before use, so nothing
    /// may rely on their value between calls.
    /// </summary>
    Vector3 newBoidPosition = Vector3.zero;
    Vector3 newBoidLocalPosition = Vector3.zero;

    /// <summary>
    /// Seconds left of invincibility, counted down by FixedUpdate. It also drives
    /// IsInvincibleWithProtectiveShield.
    /// </summary>
    float invincibleTimer;

    /// <summary>
    /// Seconds left of the power star, counted down by FixedUpdate.
    /// </summary>
    float powerStarTimer;

    SwarmCenter swarmCenterScript;

    [SerializeField]
        IngameGameFeedback ingameGameFeedback;

    [SerializeField]
        SetSwarmPlayerName swarmPlayerNameText;

    [SerializeField]
        SwarmEnergyText swarmEnergyText;

    [SerializeField]
        SwarmCounterText swarmCounterText;

    [SerializeField]
        SwarmBoidCount swarmBoidCount;

    [SerializeField]
        SwarmDamageText swarmDamageText;

    [SerializeField]
        SwarmStateText swarmStateText;

    [SerializeField]
        GameObject swarmUI;

    [SerializeField]
        GameObject boidsParent;

    /// <summary>
    /// Kept equal to boidCount by the setter. SetPosition re-applies it through BoidCount whenever
    /// the two differ.
    /// </summary>
    [SerializeField]
        int targetBoidCount;

    [SerializeField]
        CanvasGroup uiCanvasGroup;

    [SerializeField]
        GameObject ui;

    [SerializeField]
        WholeSwarmCollider wholeSwarmCollider;

    [SerializeField]
        SwarmFX swarmFx;

    /// <summary>
    /// Marker object moved to each move or teleport target. SwitchRangeAttack hides its renderer
    /// when range attack is toggled off.
    /// </summary>
    GameObject swarmTarget;

    /// <summary>
    /// True when UnitValues.PlayerType is 1; this marks the player-controlled swarm.
    /// </summary>
    bool isControlSwarm;
    
    int boidCount;

    int swarmID;

    int groupID;

    /// <summary>
    /// Distance for one fixed step, computed by the last SetPosition call. It stays 0 when the
    /// swarm cannot move or is at its target.
    /// </summary>
    float newSwarmSpeed;

    Vector3 newSwarmTargetPosition;

    bool isRotationActive;

    Quaternion targetQuaternion;

    float targetQuaternionSpeed;

    /// <summary>
    /// True during the dash after a split. Both move tasks wait until it clears before redirecting
    /// the swarm.
    /// </summary>
    bool speedUp;

    /// <summary>
    /// Seconds left of the dash, counted down in SetPosition.
    /// </summary>
    float speedUpTime;

    /// <summary>
    /// Full dash length, used to find how far into the dash the swarm is.
    /// </summary>
    float speedUpTimeMax; 

    bool isSwarmInSplitState;

    /// <summary>
    /// Allowed x and z ranges, each stored as (min, max), taken from half the environment size in
    /// InitSwarm.
    /// </summary>
    Vector2 movementLimitX;
    Vector2 movementLimitZ;

    //Slow Down
    bool isSlowedDown;

    /// <summary>
    /// Speed is divided by this factor while Time.time is within slowDownTime seconds of
    /// slowDownStartTime.
    /// </summary>
    float slowDownFactor;

    float slowDownStartTime;

    float slowDownTime;

    //Move the whole swarm to target point
    bool moveSwarmToCenter;

    /// <summary>
    /// Ground point (y = 0) that the swarm steers to when moving to the group center. Arrival is
    /// within 0.5 units.
    /// </summary>
    Vector3 moveSwarmToCenterPosition;

    /// <summary>
    /// Ids of the trees the swarm is inside. The count is compared with strength raised to 1.25 for
    /// hiding, and with a per-strength table for forest slowdown.
    /// </summary>
    List<int> hideInThisTrees;

    [SerializeField]
        bool isHidden;

    Color tempColor;

    SwarmAnimation currentSwarmAnimation;

    //Network Sync
    bool sync;

    /// <summary>
    /// Position before the last fixed step. Update lerps from here to currentPosition.
    /// </summary>
    Vector3 lastPosition;

    Vector3 currentPosition;

    Transform myTransform;

    UnitValues currentUnitValues;

    /// <summary>
    /// Countdown that spreads transform writes of invisible swarms over fixed steps, one step per
    /// group index in each cycle.
    /// </summary>
    int updatePositionIn;

    /// <summary>
    /// Kept so that a new MoveToPoint call can stop the previous task before starting its own.
    /// </summary>
    IEnumerator MoveToPointTaskEnumerator;

    IEnumerator MoveToCenterTaskEnumerator;


    //--------------------------------------------------------------------------------------------


    public SwarmState CurrentSwarmState { get { return currentSwarmState; } set { currentSwarmState = value; } }

    public SubSwarmState CurrentSubSwarmState
    {
        get { return currentSubSwarmState; }
        set
        {
            // Invincibility events fire on leaving Normal, OnInvincibleSwarm(true), and on returning
            // to it, OnInvincibleSwarm(false). PowerStar events fire only on entering or leaving
            // PowerStar.
            _oldSubState = currentSubSwarmState;
            currentSubSwarmState = value;

            if (_oldSubState != SubSwarmState.Normal && currentSubSwarmState == SubSwarmState.Normal)
            {
                if (OnInvincibleSwarm != null) { OnInvincibleSwarm.Invoke(this, false); }
            }

            if (_oldSubState == SubSwarmState.Normal && currentSubSwarmState != SubSwarmState.Normal)
            {
                if (OnInvincibleSwarm != null) { OnInvincibleSwarm.Invoke(this, true); }
            }

            if (_oldSubState != SubSwarmState.PowerStar && currentSubSwarmState == SubSwarmState.PowerStar)
            {
                if (OnPowerStarSwarm != null) { OnPowerStarSwarm.Invoke(this, true); }
            }

            if (_oldSubState == SubSwarmState.PowerStar && currentSubSwarmState != SubSwarmState.PowerStar)
            {
                if (OnPowerStarSwarm != null) { OnPowerStarSwarm.Invoke(this, false); }
            }

            // SwarmBottom is updated on every assignment, including one that repeats the current
            // value.
            SwarmBottom.SetSubSwarmState(currentSubSwarmState);
        }
    }

    public int BoidCount
    {
        get { return boidCount; }
        set
        {
            // Strength is read before and after the change, so level-up and level-down effects
            // compare the two levels.
            int oldStrength = GetSwarmStrength();
            int oldValue = boidCount;
            boidCount = value;

            // Keeping targetBoidCount in step stops the check in SetPosition from assigning the
            // count again on the next fixed step.
            targetBoidCount = value;

            int currentStrength = GetSwarmStrength();
            SwarmStrength.SwarmStrengthChangeType swarmStrengthChangeType = global::SwarmStrength.SwarmStrengthChangeType.None;
        
            swarmCounterText.SetCounterText(boidCount);

            // The bar shows progress inside the current strength band. Example with table entries
            // 30 and 60 at strength 1: minBoids is 30 and the range is 60 − 30 = 30, so 45 boids
            // show 15 of 30. At strength 0 the bar runs from 10 up to the first entry minus 10.
            int maxBoidsFromOldStrength = Balancing.Instance.MaxCollectableBoids[Mathf.Max(0, currentStrength - 1)];
            int maxBoidsFromCurrentStrength = Balancing.Instance.MaxCollectableBoids[currentStrength];

            int minBoids = (currentStrength == 0) ? 10 : maxBoidsFromOldStrength;
            int maxBoids = (currentStrength == 0) ? maxBoidsFromCurrentStrength - 10 : maxBoidsFromCurrentStrength - maxBoidsFromOldStrength; 
            swarmBoidCount.SetBoidCount(boidCount - minBoids, maxBoids);

            //show marks when boids become different
            if (IsVisible && currentSwarmState != SwarmController.SwarmState.Split)
            {
                
                // Level events only fire while the swarm is visible and not splitting. A
                // level-down also needs a previous count above 0, so the first count set during
                // init never counts as a loss.
                if (oldStrength < currentStrength)
                {
                    swarmStrengthChangeType = global::SwarmStrength.SwarmStrengthChangeType.LevelUp;
                    if (OnSwarmLeveled != null) { OnSwarmLeveled.Invoke(groupID, true); }
                }

                if (oldValue > 0 && oldStrength > currentStrength)
                {
                    swarmStrengthChangeType = global::SwarmStrength.SwarmStrengthChangeType.LevelDown;
                    if (OnSwarmLeveled != null) { OnSwarmLeveled.Invoke(groupID, false); }
                }            
            }

            this.SwarmStrength.SetSwarmStrength(boidCount, oldValue, swarmStrengthChangeType);

            // Only the locally owned, player-controlled swarm reports its count change.
            if (isControlSwarm && photonView.ownerId == PhotonNetwork.player.ID)
            {
                if (OnPlayerSwarmBoidCountChanged != null) { OnPlayerSwarmBoidCountChanged.Invoke(this); }
            }

            // The collider size, bottom sprite and rotation speed all depend on strength, so they
            // are refreshed on every count change.
            MoveBoidsIntoFormation();

            ParentGroup.UpdateGroupBoidCount();

            if (IsVisible)
            {
                // On a level-down the method returns after shrinking, so the growth branch below
                // is never reached in the same call.
                if (oldStrength > currentStrength)
                {
                    // Boids left outside the smaller radius are snapped back inside.
                    CheckVisibleBoidPositions();

                    if (OnSwarmStrengthChanged != null) { OnSwarmStrengthChanged.Invoke(groupID, false, currentStrength); }

                    // The shrink effect is skipped when the count reached 0 or during a split.
                    if(oldStrength != currentStrength && boidCount > 0 && currentSwarmState != SwarmState.Split && swarmFx != null) { swarmFx.SetArmyShrinkFx(currentStrength); }

                    UpdateSpecialBoidPosition(currentStrength);
                    return;
                }

                if (oldStrength < currentStrength)
                {

                    if (OnSwarmStrengthChanged != null) { OnSwarmStrengthChanged.Invoke(groupID, true, currentStrength); }

                    if(swarmFx != null) {
                        swarmFx.SetArmyGrowFx();
                    }
                
                    UpdateSpecialBoidPosition(currentStrength);
                }
            }
        }
    }
        
    /// <summary>
    /// Set true by AddHideInThisTree once enough trees cover the swarm. ShowSwarmAfterHiddenInTrees
    /// and InitSwarm set it false.
    /// </summary>
    public bool IsHiddenInTrees { get { return isHidden; } private set { isHidden = value; } }

    /// <summary>
    /// Set in InitSwarm from the SwarmGroupController on the transform parent. Most methods
    /// dereference it without a check, so InitSwarm must run first.
    /// </summary>
    public SwarmGroupController ParentGroup;

    /// <summary>
    /// Shields of the shield skill left on this swarm; each one takes a lost fight instead of the
    /// swarm's boids.
    /// </summary>
    public int ShieldCount { get; private set; }

    /// <summary>
    /// The swarm belongs to the golden goat of a golden goat live mission.
    /// </summary>
    public bool IsGoldenGoat { get { return ParentGroup != null && ParentGroup.IsGoldenGoat; } }

    /// <summary>
    /// The swarm is invincible by its hero's protective shield: the invincibility set by the hero
    /// skill still runs while the group's hero effect is the protective shield.
    /// </summary>
    public bool IsInvincibleWithProtectiveShield
    {
        // The timer is set by SetInvincible and StartFight. The protective-shield check reads the
        // group's active hero effect at the time of the call.
        get { return invincibleTimer > 0f && ParentGroup != null && ParentGroup.CurrentActiveHeroEffectType == Enums.EffectType.ProtectiveShield; }
    }


    //--------------------------------------- INIT / INTERFACE -------------------------------------

    /// <summary>
    /// Initial setup.
    /// </summary>
    public void InitSwarm(UnitValues unitValues, GameObject sTarget, bool isActive)
    {
        // A UnitValues.SwarmState of 1 marks the second half of a split. That half takes its boid
        // objects from the group pool instead of spawning new ones.
        isSwarmInSplitState = unitValues.SwarmState == 1;

        currentUnitValues = unitValues;

        moveSwarmToCenter = false;
        CurrentSwarmState = SwarmState.Normal;
        // This assignment goes through the setter, so an invincible or power-star state carried
        // over from earlier use is ended and its events fire.
        CurrentSubSwarmState = SubSwarmState.Normal;
        ShieldCount = 0;

        currentSwarmFormation = (SwarmFormation)unitValues.Formation;

        currentPosition = Helpers.Vector2ToVector3(unitValues.SpawnPosition);
        myTransform = transform;
        myTransform.position = currentPosition;

        // Every later call to ParentGroup depends on this lookup, so the swarm must already be
        // parented under its group object.
        ParentGroup = transform.parent.GetComponent<SwarmGroupController>();
        
        boids = new List<Boid>();
        specialBoids = new List<Boid>();

        if (!isSwarmInSplitState)
        {
            // Only a fresh swarm clears the tree list and cancels a pending show. A split half
            // keeps the list it already has.
            InitHeroAndBoids(unitValues.BoidCount);

            CancelInvoke("ShowSwarmAfterHiddenInTrees");
            hideInThisTrees.Clear();
            IsHiddenInTrees = false;
        }
        else
        {
            SwarmAtTarget = false;  

            // The pool entry is keyed by unitValues.SwarmID. The boids were parked there by
            // AddVisibleBoidsForNewSwarmToGroupPool on the splitting swarm, and they are
            // reactivated and re-owned here.
            List<Boid> poolBoids = ParentGroup.GetGroupPoolBoids(unitValues.SwarmID);
                
            if (poolBoids != null)
            {
                for (int i = 0; i < poolBoids.Count; i++)
                {
                    poolBoids[i].IsCurrentlyInBoidPool = false;
                    poolBoids[i].gameObject.SetActive(true);
                    poolBoids[i].SetParentSwarm(this);
                    boids.Add(poolBoids[i]);
                }
            }

            // The pool entry is removed even when it was null or empty, so a second init cannot
            // reuse it.
            ParentGroup.RemoveBoidsFromGroupPool(unitValues.SwarmID);
        }
            
        // The combined list must exist before the BoidCount setter and the animation calls below
        // iterate it.
        UpdateCompleteBoidList();

        BoidCount = unitValues.BoidCount;
         
        if (isSwarmInSplitState)
        {
            // A split half may hold more pooled objects than its count allows, so the extra ones
            // are trimmed; none are added.
            CheckVisibleBoidCount(false);
        }

        if (!isSwarmInSplitState)
        {
            SetAnimationToBoids(SwarmAnimation.Idle, SwarmDirection);
        }
        else
        {
            // The split half starts in the move animation, facing the direction it was split
            // toward.
            SetAnimationToBoids(SwarmAnimation.Move, Helpers.Vector2ToVector3(unitValues.SwarmDirection));
        }

        isControlSwarm = (unitValues.PlayerType == 1);
        swarmTarget = sTarget;
        swarmEnergyText.SetEnergy(ParentGroup.CurrentSwarmEnergy.CurrentEnergy);
        swarmEnergyText.SetEnergyText(ParentGroup.CurrentSwarmEnergy.CurrentEnergy, ParentGroup.CurrentSwarmEnergy.EnergyMax);

        if (isControlSwarm)
        {
            // Tutorial steps 0 and 2 show localized army names instead of the Photon player's
            // name.
            if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
            {
                swarmPlayerNameText.SetPlayerName(I2.Loc.ScriptLocalization.Get("Tutorial.Army"));    
            }
            else
            {
                swarmPlayerNameText.SetPlayerName(ParentGroup.photonView.owner.name);    
            }                    
        }
        else
        {
            if (TutorialController.Instance.CurrentTutorialStep == 0)
            {
                swarmPlayerNameText.SetPlayerName(I2.Loc.ScriptLocalization.Get("Tutorial.EnemyArmy"));
            }
            else if (TutorialController.Instance.CurrentTutorialStep == 2)
            {
                // Only the first word of the localized name is shown.
                swarmPlayerNameText.SetPlayerName(I2.Loc.ScriptLocalization.Get("Tutorial.Hunir").Split(' ')[0]);    
            }
            else
            {
               UpdateBotNameLabel(); 
            }
        }

        swarmCenterScript = SwarmCenter.GetComponent<SwarmCenter>();
        // The center is always given group id 1 and appended, which is why GetSwarmCenter(1)
        // returns it.
        swarmCenterScript.SetGroupID(1);
        SwarmCenterList.Add(SwarmCenter);

        // Resets the scale, which the teleport animation may have left shrunk.
        ScaleTo(1.0f);

        ShowSwarmUI(true);
            
        // ActivateSwarm enables movement, applies the formation and starts invisible. The next
        // FixedUpdate switches visibility according to the whole-swarm collider.
        ActivateSwarm(Helpers.Vector2ToVector3(unitValues.SwarmDirection));           
            
        float environmentWidth = EnvironmentController.Instance.GetEnvironmentDimension().x;
        // Example: an environment width of 200 gives an x range of −100 to 100. SetPosition clamps
        // every step to this range.
        movementLimitX = new Vector2(-environmentWidth / 2f, environmentWidth / 2f);

        float environmentHeight = EnvironmentController.Instance.GetEnvironmentDimension().y;
        movementLimitZ = new Vector2(-environmentHeight / 2f, environmentHeight / 2f);

        AddSceneObstaclesToStayAwayList();

        // The tween carries the id "fadeIn" so that StopAndDeactivateSwarm can kill it.
        DOTween.To(FadeAlphaIn, 0f, 1f, 0.75f).SetId("fadeIn").SetEase(Ease.OutQuint);
            
        if (isActive)
        {
            // Special units (goat, dragon, ballista, catapult) are only placed when the caller
            // marks the swarm active.
            CheckSpecialBoids(GetSwarmStrength(BoidCount));
        }

        // Sync is enabled last, after the spawn position is set, so correctPlayerPos starts at the
        // real position.
        EnableSync(true);
    }

    public void UpdateBotNameLabel()
    {
        // The label is the bot name from the group's SwarmGroupAIController.
        string label = ParentGroup.GetComponent<SwarmGroupAIController>().BotPlayer;

        // In debug builds with ShowAiStrategyInEditor set, the label gains the AI state on the
        // master client, which runs AiVision, or " [Bot]" elsewhere.
        if (Debug.isDebugBuild && Balancing.Instance.ShowAiStrategyInEditor)
        {
            if (ParentGroup.AiVision != null && PhotonNetwork.isMasterClient)
            {
                label += " [" + ParentGroup.AiVision.AiState + "]";
            }
            else
            {
                label += " [Bot]";
            }
        }

        swarmPlayerNameText.SetPlayerName(label);
    }


    //--------------------------------------- PUBLIC METHODS ---------------------------------------

    public int GetSwarmId()
    {
        return swarmID;
    }

    public int GetGroupId()
    {
        return groupID;
    }

    public Vector3 GetSwarmDirection()
    {
        return SwarmDirection;
    }

    public void SetPosition(Vector3 newPosition)
    {
        currentPosition = newPosition;
    }


    /// <summary>
    /// Called when the player picks up mercenaries on the map and adds them to his swarm group.
    /// </summary>
    /// <param name="boidCountToAdd">amount of picked up mercenaries.</param>
    public void AddBoidsFromMercenary(int boidCountToAdd, Vector3[] mercenaryPosition, bool getRandomPositionsFromMercenaryCampCenter, bool magnet = false)
    {
        // The request is capped so that the total never exceeds Balancing.MaxBoidAmount.
        // tempBoidCountToAdd is the total count after adding.
        int tempBoidsToAdd = GetTempBoidCountToAdd(boidCountToAdd);

        int tempBoidCountToAdd = tempBoidsToAdd + BoidCount;

        // Three placement modes exist. In camp mode, boids appear around mercenaryPosition[0]. In
        // magnet mode, they appear at points built from the AI vision ranges around the swarm.
        // Otherwise each boid starts at its own mercenary position.
        if (getRandomPositionsFromMercenaryCampCenter)
        {
            // Only the number of extra objects the new total allows is created. This can be fewer
            // than the boids added.
            int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(tempBoidCountToAdd) - boids.Count;

            for (int i = 0; i < visibleBoids; i++)
            {
                newBoidLocalPosition = GetRandomBoidLocalPosition(tempBoidCountToAdd);
                newBoidPosition = mercenaryPosition[0] + newBoidLocalPosition;
                AddVisibleBoid(newBoidPosition, newBoidLocalPosition, true, false);
            }
        }
        else if (magnet)
        {
            int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(tempBoidCountToAdd) - boids.Count;

            // In magnet mode, no more objects are created than boids were picked up.
            if (visibleBoids > boidCountToAdd) { visibleBoids = boidCountToAdd; }

            for (int i = 0; i < visibleBoids; i++)
            {
                float alertDistance = ParentGroup.AiVision.GetAlertDistance();
                float visibilityRange = ParentGroup.AiVision.GetVisibilityRange();

                Vector2 randomPoint = Helpers.GetRandomPointInAnnulus(visibilityRange, alertDistance) * visibilityRange;
                newBoidPosition = Helpers.Vector2ToVector3(randomPoint) + currentPosition;

                AddVisibleBoid(newBoidPosition, GetRandomBoidLocalPosition(tempBoidCountToAdd), true, false);
            }                    
        }
        else
        {
            // This path creates one object per picked-up boid and reads mercenaryPosition[i], so
            // the array needs at least boidCountToAdd entries.
            for (int i = 0; i < boidCountToAdd; i++)
            {
                newBoidPosition = mercenaryPosition[i];
                AddVisibleBoid(newBoidPosition, GetRandomBoidLocalPosition(tempBoidCountToAdd), true, false);
            }
        }

        // Only the master client writes the count. During the tutorial it only grows the player's
        // swarm. A strength change triggers an immediate group update.
        if (PhotonNetwork.isMasterClient)
        {
            int currentStrength = GetSwarmStrength(tempBoidCountToAdd);
            bool swarmHasNewStrength = currentStrength != GetSwarmStrength(BoidCount);

            if (!TutorialController.Instance.IsInTutorial || IsPlayerSwarm())
            {
                BoidCount = tempBoidCountToAdd;   
            }
            
            if (swarmHasNewStrength)
            {
                ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
            }
        }

        // Score, group update and missions run on the owning client with the requested amount, not
        // the capped one.
        if (IsMine())
        {
            UpdateGroupAndCheckMission(boidCountToAdd, false, LeaderboardController.PointIncreaseSource.Mercenary);
        }

        // Trims objects in case the count did not grow, for example on non-master clients.
        CheckVisibleBoidCount(false);

        if (OnSwarmPickedUpMercenaries != null) { OnSwarmPickedUpMercenaries.Invoke(groupID, GetSwarmPosition()); }
    }

    public void AddBoidsAfterMerge(int boidCountToAdd, List<Boid> boidsToAdd)
    {
            // Capped so that the total stays at MaxBoidAmount. Example: MaxBoidAmount 500 and
            // BoidCount 480 with 40 to add leaves 20 to add, and only the first 20 boids in the
            // list are reused.
            if (BoidCount + boidCountToAdd > Balancing.Instance.MaxBoidAmount)
            {
                boidCountToAdd = Balancing.Instance.MaxBoidAmount - BoidCount;
            }
        
        for (int i = 0; i < boidsToAdd.Count; i++)
            {
            if (i == boidCountToAdd) { break; }   

            Boid boid = boidsToAdd[i];
            newBoidPosition = boid.transform.position;
            newBoidLocalPosition = boid.transform.position - currentPosition;
            
            // Reused boids are re-parented under this group before InitVisibleBoid sets them up
            // for this swarm.
            boid.transform.parent = ParentGroup.transform;

            InitVisibleBoid(boid, newBoidPosition, GetRandomBoidLocalPosition((BoidCount + boidCountToAdd)), false, false);   
            boid.SetAnimation(currentSwarmAnimation, SwarmDirection);
        }

        // The caller's list is emptied, including any boids beyond the cap.
        boidsToAdd.Clear();
            BoidCount += boidCountToAdd;

            CheckVisibleBoidCount(false);

            ui.GetComponent<SetAlphaUI>().FadeInUI();

        // The hero gets the same animation so that it matches the soldiers it joined.
        if (HasHero && ParentGroup.GetHero() != null)
        { 
            ParentGroup.GetHero().SetAnimation(currentSwarmAnimation, SwarmDirection);
        }          
    }

    public List<Boid> AddBoidsAfterFight(int boidCountToAdd, List<Boid> boidsToAdd, int minAmountWhichSwarmLosingShouldKeep)
    {
        // The new count is capped at MaxBoidAmount. How many of the loser's objects can be taken
        // over follows from the visible count at that total, minus the objects this swarm already
        // has.
        int newBoidCount = BoidCount + boidCountToAdd;

        if (newBoidCount > Balancing.Instance.MaxBoidAmount)
        {
            newBoidCount = Balancing.Instance.MaxBoidAmount;
        }

        int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(newBoidCount);
        int currentVisibleBoids = Mathf.Max(0, visibleBoids - boids.Count);

        List<Boid> usedBoids = new List<Boid>();

        for (int i = 0; i < currentVisibleBoids; i++)
        {
            // Stops taking boids once the losing list would drop to its minimum. Example: with 10
            // in the list and a minimum of 4, the loop takes 6, then 10 − 6 ≤ 4 ends it.
            if (i >= boidsToAdd.Count || boidsToAdd.Count - usedBoids.Count <= minAmountWhichSwarmLosingShouldKeep) { break; }   

            Boid boid = boidsToAdd[i];
            usedBoids.Add(boid);
            newBoidPosition = boid.transform.position;
            newBoidLocalPosition = boid.transform.position - currentPosition;
            
            boid.transform.parent = ParentGroup.transform;

            InitVisibleBoid(boid, newBoidPosition, GetRandomBoidLocalPosition(BoidCount + boidCountToAdd), false, false);   
            boid.SetAnimation(currentSwarmAnimation, SwarmDirection);
        }

        BoidCount = newBoidCount;

        ParentGroup.ReportSwarmFightResult(this, BoidCount - boidCountToAdd, BoidCount);

        UpdateGroupAndCheckMission(boidCountToAdd, true, LeaderboardController.PointIncreaseSource.MeleeAttack);

        CheckVisibleBoidCount(false);

        // The caller receives exactly the boids taken over, for example to strip them from the
        // losing swarm with RemoveBoidsFromList.
        return usedBoids;
    }

    public void AddBoids(int boidCountToAdd, bool isFromMerge = false)
    {
        // Like AddBoidsFromMercenary but without a source position: new objects appear at random
        // spots inside the swarm.
        int tempBoidsToAdd = GetTempBoidCountToAdd(boidCountToAdd);

        int tempBoidCountToAdd = tempBoidsToAdd + BoidCount;

        int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(tempBoidCountToAdd) - boids.Count;

        if (visibleBoids > 0)
        {
            newBoidPosition = Vector3.zero;
            newBoidLocalPosition = Vector3.zero;

            for (int i = 0; i < visibleBoids; i++)
            {
                newBoidLocalPosition = GetRandomBoidLocalPosition(tempBoidCountToAdd);
                newBoidPosition = currentPosition + newBoidLocalPosition;
                AddVisibleBoid(newBoidPosition, newBoidLocalPosition, true, false);
            }
        }

        BoidCount = tempBoidCountToAdd;
    
        // Merges skip score and missions and send a Merge group update instead.
        if (!isFromMerge)
        {
            UpdateGroupAndCheckMission(boidCountToAdd, true, LeaderboardController.PointIncreaseSource.Mercenary);
        }
        else
        {
            ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Merge, true);
        }

        CheckVisibleBoidCount(false);
    }

    /// <summary>
    /// Only drops references from boids; the objects themselves are not deactivated here. The
    /// passed list is emptied afterwards.
    /// </summary>
    public void RemoveBoidsFromList(List<Boid> boidsToRemoveFromList)
    {
        for (int i = 0; i < boidsToRemoveFromList.Count; i++)
        {
            boids.Remove(boidsToRemoveFromList[i]);
        }
        boidsToRemoveFromList.Clear();
    }
        
    /// <summary>
    /// Lose a given amount of boids.
    /// </summary>
    /// <param name="reduceCount">Amount of boids to lose.</param>
    public void ReduceBoidCount(int reduceCount)
    {
        // The count never goes below 0. The group receives the old and the new count before the
        // setter runs. Extra objects are then retired with DeactivateIn, not killed.
        int newBoidCount = Mathf.Max(0, BoidCount - reduceCount);

        ParentGroup.ReportSwarmFightResult(this, BoidCount, newBoidCount);
        BoidCount = newBoidCount;

        CheckVisibleBoidCount(false);
    }

    public void RemoveBoids(int boidCountToRemove)
    {
        // Unlike ReduceBoidCount, the surplus objects play the kill animation, which is delayed by
        // DeathAnimationTimeToWait except during a split.
        int newBoidCount = Mathf.Max(0, BoidCount - boidCountToRemove);

        int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(newBoidCount);
        int boidsToRemove = boids.Count - visibleBoids;
            
        if (boidsToRemove > 0)
        {
            for (int i = 0; i < boidsToRemove; i++)
            {
                if (CurrentSwarmState != SwarmState.Split)
                {
                    boids[i].Kill(SwarmDirection, Balancing.Instance.DeathAnimationTimeToWait);
                }
                else
                {
                    boids[i].Kill(SwarmDirection, 0);
                }
            }

            // The killed objects are the first ones in the list, so removing from index 0 the same
            // number of times drops exactly those.
            for (int i = 0; i < boidsToRemove; i++)
            {
                boids.RemoveAt(0);
            }

            UpdateCompleteBoidList();
        }

        BoidCount = newBoidCount;

        // The damage text always shows the requested amount, even when the count hit 0 first.
        swarmDamageText.SetDamageText(-boidCountToRemove);

        // Losing boids forgets every tree and shows the swarm at once if it was hidden.
        hideInThisTrees.Clear();
        ShowSwarmAfterHiddenInTrees();
    }

    public void UpdateSwarmUI(int groupBoidCount, Color groupColor)
    {
        // Does nothing while the swarm UI is inactive, which is the case whenever the swarm is not
        // visible.
        if (!swarmUI.activeInHierarchy)
        {
            return;
        }

        ui.transform.localScale = Vector3.one;

        SwarmStrength.gameObject.SetActive(true);
        this.SwarmStrength.SetSwarmStrength(BoidCount, BoidCount, global::SwarmStrength.SwarmStrengthChangeType.None);

        SwarmBottom.gameObject.SetActive(true);
        this.SwarmBottom.SetSwarmBottomColor(groupColor);
    }

    public void UpdateEnergyText(int energy, int energyMax)
    {
        swarmEnergyText.SetEnergyText(energy, energyMax);
    }

    public void SetIsNoEnergyState(bool isInNoEnergyState)
    {
        swarmEnergyText.SetIsNoEnergyState(isInNoEnergyState);
    }

    /// <summary>
    /// Splits the swarm. A split by the split skill (stars: its mastery, above 0) also sends a
    /// shock wave of shockWaveScale ahead of the new swarm that stuns the enemies it reaches; a
    /// plain split sends none.
    /// </summary>
    public void HandleSwarmSplit(int stars = 0, int shockWaveScale = 0)
    {
        // Without stars, the shock wave scale is forced to 0, so SplitSwarm raises no OnSwarmSplit
        // event.
        SplitSwarm(stars > 0 ? shockWaveScale : 0);
    }

    /// <summary>
    /// Puts up the shield skill's shields on this swarm; 0 takes them all down.
    /// </summary>
    public void ActivateShield(int shields)
    {
        // Negative values are stored as 0. Every change, including one to the same value, raises
        // OnSwarmShieldCountChanged.
        ShieldCount = Mathf.Max(0, shields);

        if (OnSwarmShieldCountChanged != null) { OnSwarmShieldCountChanged.Invoke(groupID, ShieldCount); }
    }

    /// <summary>
    /// One shield is lost in place of a lost fight. The master client decides the fight, so the
    /// loss is sent to every client.
    /// </summary>
    public void RemoveShield()
    {
        // Buffered is false, so clients that join later do not replay the removal.
        PhotonNetwork.RPC(photonView, "RequestRemoveShield", PhotonTargets.All, false);
    }

    [PunRPC]
    void RequestRemoveShield()
    {
        // A removal when no shields are left does nothing, so duplicate RPCs cannot drive the
        // count negative.
        if (ShieldCount > 0)
        {
            ActivateShield(ShieldCount - 1);
        }
    }

    public void UpdateArmyUpgrades(ArmyUpgradeEffect armyUpgrades)
    {
        // Only the Circle formation is handled; any other formation leaves SwarmUpgrades
        // unchanged.
        switch (currentSwarmFormation)
        {
            case SwarmFormation.Circle:

                    SwarmUpgrades.Attack = Balancing.Instance.FormationBonusAttackCircle * armyUpgrades.Attack;
                    SwarmUpgrades.Defense = Balancing.Instance.FormationBonusDefenseCircle * armyUpgrades.Defense;
                    SwarmUpgrades.Speed = Balancing.Instance.FormationBonusSpeedCircle * armyUpgrades.Speed;
                break;
        }
    }

    public void ChangeFormation(SwarmFormation formation)
    {
        // The upgrades are always multiplied by the Circle formation bonuses, whatever formation
        // is passed.
        ArmyUpgradeEffect tempUpgrades = ParentGroup.GetSwarmUpgrades();

        SwarmUpgrades.Attack = Balancing.Instance.FormationBonusAttackCircle * tempUpgrades.Attack;
        SwarmUpgrades.Defense = Balancing.Instance.FormationBonusDefenseCircle * tempUpgrades.Defense;
        SwarmUpgrades.Speed = Balancing.Instance.FormationBonusSpeedCircle * tempUpgrades.Speed;

        currentSwarmFormation = formation;
        MoveBoidsIntoFormation();
    }

    public void ChangeState(SwarmState state)
    {
        CurrentSwarmState = state;
    }

    /// <summary>
    /// Acts as a toggle. A different state is switched on. Passing the current state again hides
    /// the target marker and returns to Normal.
    /// </summary>
    public void SwitchRangeAttack(SwarmState setToState)
    {
        if (CurrentSwarmState != setToState)
        {
            // Activate Range Attack
            CurrentSwarmState = setToState;
        }
        else
        {
            swarmTarget.GetComponent<Renderer>().enabled = false;
            CurrentSwarmState = SwarmState.Normal;
        }
    }

    /// <summary>
    /// Stops the swarm. Deactivate the swarm and all it's children.
    /// </summary>
    /// <param name="isSwarmMerge">Swarm merge.</param>
    public void StopAndDeactivateSwarm(bool isSwarmMerge)
    {
        // Killing the fade-in tween first stops it from writing alpha into boids that are being
        // pooled.
        DOTween.Kill("fadeIn");

        CanMoveSwarm = false;

        // The UI is moved back under the group before it is deactivated, so it survives the
        // swarm's deactivation.
        ui.transform.parent = ParentGroup.transform;
        ui.SetActive(false);

        DeactivateBoids();
        DeactivateSpecialBoids();

        if (swarmFx != null) { swarmFx.FreeAllFx(); }

        StayAwayFromThisSwarms.Clear();
        StayAwayFromThisTerrorGoats.Clear();

        if (gameObject == null)
        {
            return;
        }

        // The group decides the rest; isSwarmMerge is passed through to it.
        ParentGroup.DeactivateSwarm(this, isSwarmMerge);
    }

    /// <summary>
    /// Deactivates the whole swarm but not the swarm-group.
    /// </summary>
    public void DeactivateSwarm()
    {
        // Unlike StopAndDeactivateSwarm, this leaves CanMoveSwarm as it is, stops all coroutines
        // such as moves and teleports, and raises OnSwarmDestroyed.
        IsVisible = false;

        ui.transform.parent = ParentGroup.transform;
        ui.SetActive(false);

        DeactivateBoids();
        DeactivateSpecialBoids();

        if (swarmFx != null) { swarmFx.FreeAllFx(); }

        StopAllCoroutines();

        StayAwayFromThisSwarms.Clear();
        StayAwayFromThisTerrorGoats.Clear();

        if (OnSwarmDestroyed != null) { OnSwarmDestroyed.Invoke(GetSwarmId(), GetSwarmPosition()); }
    }

    public List<Boid> GetBoids()
    {
        // Returns the live list, not a copy, so callers see later changes and can change it.
        return boids;
    }

    public int GetCurrentBoidCount()
    {
        return BoidCount;
    }

    public Vector3 GetSwarmPosition()
    {
        return currentPosition;
    }

    public Vector3 GetCorrectedSwarmPosition()
    {
        return correctPlayerPos;
    }

    public GameObject GetSwarmCenter(int groupId)
    {
        // Group ids are 1-based. An id of 0 or one beyond the list size throws instead of
        // returning null.
        int swarmCenterIndex = groupId - 1;
        return SwarmCenterList[swarmCenterIndex];
    }

    public int GetSwarmStrength()
    {
        return GetSwarmStrength(BoidCount);
    }

    public int GetSwarmStrength(int currentBoidCount)
    {
        return this.SwarmStrength.GetSwarmStrength(currentBoidCount);
    }

    public void RemoveSwarmCenter(GameObject swarmCenter)
    {
        SwarmCenterList.Remove(swarmCenter);
        swarmCenter.SetActive(false);
    }

    public void RemoveSwarmCenter(int swarmCenterId)
    {
        GameObject swarmCenter = GetSwarmCenter(swarmCenterId);

        if (swarmCenter != null)
        { 
            SwarmCenterList.Remove(swarmCenter);
        }
    }
        
    public void MoveAiSwarmToPoint(Vector3 goal)
    {
        // Ignored for the player-controlled swarm, whose moves come from player input instead.
        if (isControlSwarm) { return; }

        MoveToPoint(goal);
    }

    public bool IsPlayerSwarm()
    {
        return isControlSwarm;
    }

    public bool IsMine()
    {
        return photonView.isMine;
    }

    public void StartFight(bool lostFight)
    {
        // A lost fight makes the swarm invincible for TimeSwarmsStaysInvincibleIfHit seconds. A
        // won fight only plays the fight animation.
        if (lostFight)
        {
            CurrentSubSwarmState = SubSwarmState.Invincible;
            invincibleTimer = Balancing.Instance.TimeSwarmsStaysInvincibleIfHit;
        }
        else
        {
            SetAnimationToBoids(SwarmAnimation.Fight, SwarmDirection); 
        }
    }

    /// <summary>
    /// The boids swing their swords for the sword skill.
    /// </summary>
    public void StartSwordAttack()
    {
        SetAnimationToBoids(SwarmAnimation.Fight, SwarmDirection);
    }

    public void SetInvincible(int timeInSeconds)
    {
        // A zero or negative time only sets the timer. The state stays as it is, so FixedUpdate
        // does not restore Normal either.
        if (timeInSeconds > 0)
        {
            CurrentSubSwarmState = SubSwarmState.Invincible;
        }

        invincibleTimer = timeInSeconds;
    }

    public void SetPowerStar(float timeInSeconds)
    {
        if (timeInSeconds > 0)
        {
            CurrentSubSwarmState = SubSwarmState.PowerStar;
        }

        powerStarTimer = timeInSeconds;
    }

    public bool IsInvincible()
    {
        return CurrentSubSwarmState == SubSwarmState.Invincible;
    }

    public void MoveToGroupCenter(Vector3 tapPosition)
    {
        MoveToCenter(tapPosition);
    }

    public void MoveToPoint(Vector3 targetPosition)
    {
        if (!CanMoveSwarm || !gameObject.activeInHierarchy)
        {
            return;
        }

        // Restarting replaces any pending move, so only the latest target applies.
        if (MoveToPointTaskEnumerator != null)
        {
            StopCoroutine(MoveToPointTaskEnumerator);
        }

        MoveToPointTaskEnumerator = MoveToPointTask(targetPosition);
        StartCoroutine(MoveToPointTaskEnumerator);
    }

    public void TeleportToPoint(Vector3 targetPosition, float animationSpeed)
    {
        if (!CanMoveSwarm || !gameObject.activeInHierarchy)
        {
            return;
        }
            
        // The swarm stands still during the shrink, teleport and grow animation.
        SwarmAtTarget = true;

        SetAnimationToBoids(SwarmAnimation.Idle, SwarmDirection);
        SetRotation();

        StartCoroutine(AnimateTeleportToPoint(targetPosition, animationSpeed));
    }

    IEnumerator AnimateTeleportToPoint(Vector3 targetPosition, float animationSpeed)
    {
        // Shrinks to 0.01 over animationSpeed seconds, moves the swarm and marker, then grows back
        // over the same time. Total duration is twice animationSpeed.
        DOTween.To(ScaleTo, transform.localScale.x, 0.01f, animationSpeed).SetEase(Ease.Linear);
        yield return new WaitForSeconds(animationSpeed);

        swarmTarget.transform.position = targetPosition;

        currentPosition = targetPosition;
        myTransform.localPosition = currentPosition;
        // Setting lastPosition too keeps Update from lerping across the jump.
        lastPosition = currentPosition;

        ChangeState(SwarmState.Normal);

        DOTween.To(ScaleTo, transform.localScale.x, 1.0f, animationSpeed).SetEase(Ease.Linear);
        yield return new WaitForSeconds(animationSpeed);

        // Sets the exact final scale after the grow tween.
        ScaleTo(1.0f);
    }

    void ScaleTo(float scaleTo)
    {
        transform.localScale = Vector3.one * scaleTo;
    }

    public void SetHeroSkillFx(Enums.EffectType effectType, bool isFullUpgrade, float duration = 0)
    {
        if (swarmFx != null)
        {
            swarmFx.SetHeroSkillFx(effectType, HasHero, isFullUpgrade, duration);
        }
    }

    public void SetPowerUpFx(PowerUp.PowerUpType powerUpType, float duration)
    {
        if (swarmFx != null)
        {
            swarmFx.SetPowerUpFx(powerUpType, GetSwarmStrength(), duration);
        }
    }

    #region Boid

    IEnumerator MoveToPointTask(Vector3 targetPosition)
    {
        // A move issued during a split dash waits on fixed steps until the dash ends, then ends it
        // formally before turning.
        while (speedUp)
        {
            yield return new WaitForFixedUpdate();
        }
        StopSpeedUp();

        // A point move cancels any group-center target.
        moveSwarmToCenter = false;

        SwarmDirection = targetPosition - currentPosition;
        SwarmDirection.Normalize();

        swarmTarget.transform.position = targetPosition;

        SwarmAtTarget = false;

        SetRotation();

        SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
    }

    public void SlowDown()
    {
        // The slow lasts SlowDownTimeOnAttack seconds from now. A new slow replaces the timing of
        // any running one.
        slowDownStartTime = Time.time;
        slowDownTime = Balancing.Instance.SlowDownTimeOnAttack;
        slowDownFactor = Balancing.Instance.SlowDownFactorOnAttack;
        isSlowedDown = true;

        if (OnSlowDown != null) { OnSlowDown.Invoke(this, true); }
    }

    /// <summary>
    /// Handels the range attack ability hit on this swarm
    /// </summary>
    public void HitByRangeAttack(int attackerSwarmGroupID, int boidDamage, int energyDamage, HitByType hitByType)
    {
        // Energy is only drained while the group still has energy.
        if (!ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
        {
            ParentGroup.CurrentSwarmEnergy.LoseEnergy(energyDamage);
        }

        slowDownStartTime = Time.time;
        slowDownTime = Balancing.Instance.SlowDownTimeOnRangeAttackHit;
        slowDownFactor = Balancing.Instance.SlowDownFactorOnRangeAttackHit;
        isSlowedDown = true;

        if (OnSlowDown != null) { OnSlowDown.Invoke(this, true); }

        // In the tutorial, the player swarm always keeps one boid. Example: 5 boids hit for 8 take
        // 4 damage and keep 1.
        if (TutorialController.Instance != null)
        {
            if (TutorialController.Instance.IsInTutorial)
            {
                if (IsPlayerSwarm())
                {
                    if (BoidCount - boidDamage <= 0)
                    {
                        boidDamage = BoidCount - 1;
                    }
                }
            }
        }

        // A hit smaller than the count removes boids. Otherwise the swarm is destroyed, but only
        // on the master client; other clients wait for the group state.
        if (BoidCount > boidDamage)
        {
            // Missions count only when the local player made the attack and it did not hit their
            // own group.
            if (attackerSwarmGroupID == PhotonNetwork.player.ID && attackerSwarmGroupID != GetGroupId())
            {
                MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Soldier, boidDamage);
            }

            RemoveBoids(boidDamage);
        }
        else
        {
            // A killing blow credits the whole remaining count and, for the first five hit types,
            // one kill-type mission.
            if (attackerSwarmGroupID == PhotonNetwork.player.ID && attackerSwarmGroupID != GetGroupId())
            {
                MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Soldier, BoidCount);

                switch (hitByType) 
                {
                    case SwarmController.HitByType.RangeAttack: 
                        MissionController.Instance.CheckMission(MissionType.RangeAttack, MissionTarget.RangeAttackKill, 1);
                        break;

                    case SwarmController.HitByType.HeroRangeAttack:
                        MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithMjolnarHeroSkill, 1);
                        break;

                    case SwarmController.HitByType.Bomb:
                        MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithBomb, 1);
                        break;

                    case SwarmController.HitByType.BombByRangeAttack:
                        MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithBombByRangeAttack, 1);
                        break;

                    case SwarmController.HitByType.PoisonCloud: 
                        MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.KillWithPoisonCloud, 1);
                        break;
                }
            }
                
            if (PhotonNetwork.isMasterClient)
            {
                // The winner and hit type are recorded before deactivation so that
                // SwarmsController can read them afterwards.
                SwarmsController.Instance.LastWinningSwarmGroup = attackerSwarmGroupID;
                SwarmsController.Instance.LastHitByType = hitByType;
                StopAndDeactivateSwarm(false);   
            }
        }
    }

    public void HitByTeleporterAttack(int attackerSwarmGroupID, int boidDamage, int energyDamage = 0)
    {
        DebugController.Log("########### HitByTeleporterAttack - attackerSwarmGroupID: " + attackerSwarmGroupID 
            + " boidDamage: " + boidDamage + " energyDamage: " + energyDamage);

        if (!ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
        {
            ParentGroup.CurrentSwarmEnergy.LoseEnergy(energyDamage);
        }
            
        // Same rule as a range hit: a hit smaller than the count removes boids; otherwise only the
        // master client deactivates the swarm.
        if (BoidCount > boidDamage)
        {
            RemoveBoids(boidDamage);
        }
        else if (PhotonNetwork.isMasterClient)
        {
            StopAndDeactivateSwarm(false);
        }
    }


    public void HitByTerrorGoatBomb(int attackerSwarmGroupID, int boidDamage, int energyDamage)
    {
        DebugController.Log("########### HitByTerrorGoatBomb - attackerSwarmGroupID: " + attackerSwarmGroupID 
            + " boidDamage: " + boidDamage + " energyDamage: " + energyDamage);

        // Applies the range-hit slow, then passes the hit on without a hit effect.
        slowDownStartTime = Time.time;
        slowDownTime = Balancing.Instance.SlowDownTimeOnRangeAttackHit;
        slowDownFactor = Balancing.Instance.SlowDownFactorOnRangeAttackHit;
        isSlowedDown = true;

        if (OnSlowDown != null) { OnSlowDown.Invoke(this, true); }

        HitByTerrorGoat(Vector3.zero, boidDamage, energyDamage, false);
    }

    /// <summary>
    /// Handels when the swarm was hit by a TG
    /// </summary>
    public void HitByTerrorGoat(Vector3 collisionPosition, int boidDamage, int energyDamage, bool spawnHitFx)
    {
        DebugController.Log("####### HitByTerrorGoat - boidDamage: " + boidDamage + " energyDamage: " + energyDamage);

        if (!ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
        {
            ParentGroup.CurrentSwarmEnergy.LoseEnergy(energyDamage);
        }

        // The hit effect at the collision point is only spawned when requested.
        if (spawnHitFx)
        {
            swarmFx.SetTerrorGoatHitFx(collisionPosition);
        }

        if (BoidCount > boidDamage)
        {
            RemoveBoids(boidDamage);
        }
        else if (PhotonNetwork.isMasterClient)
        {
            StopAndDeactivateSwarm(false);
        }
    }

    public void FireRangeAttack(Vector3 target)
    {
        SetAnimationToBoids(SwarmAnimation.RangeAttack, SwarmDirection);

        // The upgrade is looked up by its id. If it exists and has sub-upgrades, the arrow effect
        // comes from the second pool; otherwise from the first.
        Upgrade upgrade = UpgradeController.Instance.GetUpgradeByID(1106);

        GameObject slash = null;
        if (upgrade != null)
        {
            if (upgrade.GetSubUpgradesCount() > 0)
            {
                slash = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_2);
            }
            else
            {
                slash = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_1);
            }
        }
        else
        {
            slash = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_1);
        }
            
        // The pool may return nothing, in which case no effect is shown.
        if (slash != null)
        {
            slash.transform.position = myTransform.position;
            slash.SetActive(true);        
        }
    }

    public void AddHideInThisTree(int treeId, HideSwarmInTree tree)
    {
        // Each tree counts once, so re-entering a tree does not raise the hidden event again.
        if (!hideInThisTrees.Contains(treeId))
        {
            hideInThisTrees.Add(treeId);
            if (OnSwarmBecameHiddenByTrees != null) { OnSwarmBecameHiddenByTrees.Invoke(groupID, GetSwarmPosition()); }
        }

        tree.HideTree(photonView.isMine && isControlSwarm);

        // Hiding needs more trees than strength raised to 1.25. Example: strength 2 gives about
        // 2.38, so 3 trees are needed; strength 0 needs 1.
        if (hideInThisTrees.Count > Mathf.Pow(GetSwarmStrength(BoidCount), 1.25f))
        {
            // Any pending show is cancelled. Swarms stronger than MaxSwarmStrengthToHideInForest
            // are scheduled to show again after 0.25 s instead of hiding.
            CancelInvoke("ShowSwarmAfterHiddenInTrees");

            //Balancin: Bigger swarms may stay visible under trees
            if (GetSwarmStrength(BoidCount) > Balancing.Instance.MaxSwarmStrengthToHideInForest)
            {
                Invoke("ShowSwarmAfterHiddenInTrees", 0.25f);
            }
            else
            {
                IsHiddenInTrees = true;
                HideSwarm(); 
            }
        }
    }

    public void RemoveHideInThisTree(int treeId, HideSwarmInTree tree)
    {
        hideInThisTrees.Remove(treeId);

        // Showing is delayed by 0.25 s. If the swarm enters enough trees again in that time,
        // AddHideInThisTree cancels it.
        if (hideInThisTrees.Count <= Mathf.Pow(GetSwarmStrength(BoidCount), 1.25f))
        {
            Invoke("ShowSwarmAfterHiddenInTrees", 0.25f);
        }

        tree.ShowTree(photonView.isMine && isControlSwarm);
    }

    public void StartSpeedUp()
    {
        speedUp = true;
        SwarmAtTarget = false;

        // The dash marks the swarm as Split until StopSpeedUp runs.
        CurrentSwarmState = SwarmState.Split;

        speedUpTime = GetSpeedUpTime();
        speedUpTimeMax = speedUpTime;

        SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
    }

    public float GetSpeedUpTime()
    {
        // The dash length comes from the strength's SplitTime entry multiplied by the group's
        // SplitTime upgrade.
        return Balancing.Instance.SplitTime[GetSwarmStrength(BoidCount)] * ParentGroup.GetSwarmUpgrades().SplitTime;
    }

    public void SetSwarmToRoundFinished()
    {
        HideSwarmUI(true);
        CanMoveSwarm = false;
    }

    public void HideSwarmUI(bool hide)
    {
        ShowSwarmUI(!hide);
    }

    public void DeactivateBoids()
    {
        // Without a BoidPool instance, the list is left unchanged.
        if (BoidPool.Instance == null)
        {
            return;
        }

        for (int i = 0; i < boids.Count; i++)
        {
            if (boids[i] != null)
            {
                BoidPool.Instance.FreePooledObject(boids[i]);
            }
        }

        boids.Clear();
    }

    public void DeactivateSpecialBoids()
    {
        for (int i = 0; i < specialBoids.Count; i++)
        {
            if (specialBoids[i] == null) { continue; }

            // Each special boid is briefly activated to move it under the group, then deactivated
            // again.
            specialBoids[i].gameObject.SetActive(true);
            specialBoids[i].transform.parent = ParentGroup.transform;
            specialBoids[i].gameObject.SetActive(false);
        }

        specialBoids.Clear();
    }

    public void ChangeVisible(bool isNowVisible)
    {
        if (isNowVisible)
        {
            BecameVisible();
        }
        else
        {
            BecameInvisible();
        }

        // IsVisible is set after the helpers run; both helpers also set it themselves.
        IsVisible = isNowVisible;
    }

    public SwarmAnimation GetCurrentSwarmAnimation()
    {
        return currentSwarmAnimation;
    }

    public void SetAnimationToBoids(SwarmAnimation swarmAnimation, Vector3 swarmDirection)
    {
        for (int i = 0; i < completeBoidList.Count; i++)
        {
            if (completeBoidList[i] == null) { continue; }

            completeBoidList[i].SetAnimation(swarmAnimation, swarmDirection);
        }

        // Stored so that boids added later, and the hero after a merge, can take the same
        // animation.
        currentSwarmAnimation = swarmAnimation;
    }

    public float GetRadius()
    {
        return Balancing.Instance.SwarmRadius[GetSwarmStrength(BoidCount)];
    }

    public float GetSwarmColliderSize()
    {
        // Adds a 3-unit margin to the center radius; CheckVisibleBoidPositions uses the same
        // margin.
        return swarmCenterScript.GetSwarmRadius() + 3f;
    }

    public void AddSpecialBoid(BoidPool.PoolType boidType, int currentSwarmStrength)
    {
        GameObject boidObject = BoidPool.Instance.GetPooledObject(boidType);

        if (boidObject != null)
        {
            Boid boid = boidObject.GetComponent<Boid>();
            boidObject.SetActive(true);

            // Each special type has its own corner: goat at (−x, +z), dragon at (+x, +z), ballista
            // at (+x, −z), catapult at (−x, −z), all at height 1.4. The distance is the strength's
            // radius times a factor that Helpers.FXLinear derives from strength over 0 to 10, with
            // outputs 0.8 to 0.45.
            float swarmRadius = Balancing.Instance.SwarmRadius[currentSwarmStrength];

            Vector3 localPosition = Vector3.zero;
            localPosition.y = 1.4f;

            float distanceFactor = Helpers.FXLinear(currentSwarmStrength, 0f, 10f, 0.8f, 0.45f, false);

            if (boidType == BoidPool.PoolType.Goat)
            {
                localPosition.x = -swarmRadius * distanceFactor;
                localPosition.z = swarmRadius * distanceFactor;
                boid.Init(this, Boid.BoidType.Goat, currentPosition + localPosition, localPosition);
            }
            else if (boidType == BoidPool.PoolType.Dragon)
            {
                localPosition.x = swarmRadius * distanceFactor;
                localPosition.z = swarmRadius * distanceFactor;
                boid.Init(this, Boid.BoidType.Dragon, currentPosition + localPosition, localPosition);
            }
            else if (boidType == BoidPool.PoolType.Ballista)
            {
                localPosition.x = swarmRadius * distanceFactor;
                localPosition.z = -swarmRadius * distanceFactor;
                boid.Init(this, Boid.BoidType.Ballista, currentPosition + localPosition, localPosition);
            }
            else if (boidType == BoidPool.PoolType.Catapult)
            {
                localPosition.x = -swarmRadius * distanceFactor;
                localPosition.z = -swarmRadius * distanceFactor;
                boid.Init(this, Boid.BoidType.Catapult, currentPosition + localPosition, localPosition);
            }

            boid.BoidSpriteRenderer.color = new Color(1f, 1f, 1f, 1f);
            specialBoids.Add(boid);

            // When the swarm is not visible, the new unit is parked under the group and
            // deactivated.
            if (!IsVisible)
            {
                SetBoidToInvisibleState(boid, currentPosition + localPosition, localPosition);
            }
        }
    }

    /// <summary>
    /// Where the special unit of the type stands (the dragon the dragon skill fires from); the
    /// swarm's position when it has none.
    /// </summary>
    public Vector3 GetSpecialBoidPosition(Boid.BoidType boidType)
    {
        for (int i = 0; i < specialBoids.Count; i++)
        {
            if (specialBoids[i] != null && specialBoids[i].CurrentBoidType == boidType)
            {
                // Uses the stored local offset, so the result follows currentPosition even when
                // the object is not active.
                return currentPosition + specialBoids[i].CurrentLocalPosition;
            }
        }

        return currentPosition;
    }

    public void UpdateSpecialBoidPosition(int currentSwarmStrength)
    {
        // Uses the same corner rules as AddSpecialBoid, but moves existing units instead of
        // placing them.
        foreach (Boid boid in specialBoids)
        {
            float swarmRadius = Balancing.Instance.SwarmRadius[currentSwarmStrength];

            Vector3 localPosition = Vector3.zero;
            localPosition.y = 1.4f;

            float distanceFactor = Helpers.FXLinear(currentSwarmStrength, 0f, 10f, 0.8f, 0.45f, false);

            if (boid.CurrentBoidType == Boid.BoidType.Goat)
            {
                localPosition.x = -swarmRadius * distanceFactor;
                localPosition.z = swarmRadius * distanceFactor;
                boid.MoveTo(currentPosition + localPosition, localPosition);
            }
            else if (boid.CurrentBoidType == Boid.BoidType.Dragon)
            {
                localPosition.x = swarmRadius * distanceFactor;
                localPosition.z = swarmRadius * distanceFactor;
                boid.MoveTo(currentPosition + localPosition, localPosition);
            }
            else if (boid.CurrentBoidType == Boid.BoidType.Ballista)
            {
                localPosition.x = swarmRadius * distanceFactor;
                localPosition.z = -swarmRadius * distanceFactor;
                boid.MoveTo(currentPosition + localPosition, localPosition);
            }
            else if (boid.CurrentBoidType == Boid.BoidType.Catapult)
            {
                localPosition.x = -swarmRadius * distanceFactor;
                localPosition.z = -swarmRadius * distanceFactor;
                boid.MoveTo(currentPosition + localPosition, localPosition);
            }

            if (!IsVisible)
            {
                SetBoidToInvisibleState(boid, currentPosition + localPosition, localPosition);
            }
        }
    }


    #endregion//Boid


    #region Unity
    private void OnEnable()
    {
        myTransform = transform;
        // A new tree list is created on each enable, so tree membership does not survive
        // disabling.
        hideInThisTrees = new List<int>();
        CurrentSwarmState = SwarmController.SwarmState.Normal;
        SwarmUpgrades = new ArmyUpgradeEffect(true);

        swarmUI.SetActive(false);

        // On the first enable ParentGroup is still unset, so sync starts off until InitSwarm
        // enables it.
        EnableSync(ParentGroup != null);

        completeBoidList = new List<Boid>();

        if (StayAwayFromThisSwarms != null)
        {
            StayAwayFromThisSwarms.Clear();    
        }

        if (StayAwayFromThisTerrorGoats != null)
        {
            StayAwayFromThisTerrorGoats.Clear();
        }
    }

    private void OnDisable()
    {
        EnableSync(false);
        // A pending delayed show must not fire on a disabled swarm.
        CancelInvoke("ShowSwarmAfterHiddenInTrees");
    }     

    private void OnDestroy()
    {
        DeactivateBoids();
        DeactivateSpecialBoids();
        CancelInvoke("ShowSwarmAfterHiddenInTrees");
    }

    private void Update()
    {
        if (IsVisible)
        {
            // Interpolates by the share of the fixed step that has elapsed. Example: with a
            // fixedDeltaTime of 0.02, 0.01 s after the last fixed step the transform sits halfway
            // between the two positions.
            myTransform.localPosition = Vector3.Lerp(lastPosition, currentPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        }
    }

    private void FixedUpdate()
    {
        lastPosition = currentPosition;
        // Simulates one fixed step from the previous position. All corrections below then adjust
        // currentPosition.
        currentPosition = SetPosition(1, lastPosition);

        // Visibility is decided here, once per fixed step, by the whole-swarm collider.
        bool isVisibleNow = wholeSwarmCollider.IsVisible();

        if (isVisibleNow != IsVisible)
        {
            ChangeVisible(isVisibleNow);
        }

        if (isRotationActive)
        {
            // Turns toward the target rotation at fixedDeltaTime × targetQuaternionSpeed per step.
            // Rotation stops within 0.5 degrees, and the bottom sprite is only turned while
            // visible.
            Quaternion rotation = Quaternion.Lerp(SwarmCenter.transform.rotation, targetQuaternion, Time.fixedDeltaTime * targetQuaternionSpeed);

            if (Quaternion.Angle(rotation, targetQuaternion) < 0.5f)
            {
                isRotationActive = false;
            }

            SwarmCenter.transform.localEulerAngles = rotation.eulerAngles;

            if (IsVisible)
            {
                this.SwarmBottom.SetSwarmBottomRotation(rotation.eulerAngles);
            }
        }

        //Keep distance to swarms that are stronger
        float ownRadius = 0f;

        // The radius is only looked up when there is something to check against.
        if (StayAwayFromThisSwarms.Count > 0)
        {
            ownRadius = GetRadius();
        }

        for (int i = 0; i < StayAwayFromThisSwarms.Count; i++)
        {
            SwarmController otherSwarm = StayAwayFromThisSwarms[i];

            // Only swarms with at least as many boids, or with a power star, push this one away.
            if (BoidCount <= otherSwarm.BoidCount || otherSwarm.currentSubSwarmState == SubSwarmState.PowerStar)
            {
                float otherRadius = Balancing.Instance.SwarmRadius[otherSwarm.GetSwarmStrength(otherSwarm.BoidCount)];
                float distance = Vector3.Distance(otherSwarm.GetSwarmPosition(), currentPosition);

                // Overlap is allowed up to 1 unit. Example: radii 5 and 4 at a distance of 6 push
                // this swarm 5 + 4 − 1 − 6 = 2 units straight away from the other.
                if (distance < ownRadius + otherRadius - 1f)
                {
                    Vector3 direction = otherSwarm.GetSwarmPosition() - currentPosition;
                    direction.Normalize();
                    currentPosition = currentPosition - direction * (ownRadius + otherRadius - 1f - distance);
                }
            }
        }

        //Keep distance to obstacles
        ownRadius = 0f;

        if (StayAwayFromThisObstacles.Count > 0)
        {
            ownRadius = GetRadius();
        }

        for (int i = 0; i < StayAwayFromThisObstacles.Count; i++)
        {
            Obstacle obstacle = StayAwayFromThisObstacles[i];
            float obstacleRadius = obstacle.GetRadius();
            float distance = Vector3.Distance(obstacle.GetPosition(), currentPosition);

            // Obstacles push out by the same rule, and each contact is reported to the group.
            if (distance < ownRadius + obstacleRadius - 1f)
            {
                Vector3 direction = obstacle.GetPosition() - currentPosition;
                direction.Normalize();
                currentPosition = currentPosition - direction * (ownRadius + obstacleRadius - 1f - distance);

                ParentGroup.ReportObstacleCollision(this, obstacle);
            }
        }

        // The simulated position is kept on the ground plane.
        currentPosition.y = 0f;

        if (invincibleTimer > 0f)
        {
            invincibleTimer -= Time.fixedDeltaTime;

            // When the timer runs out, the swarm returns to Normal and sends a group update. In
            // the TerrorGoat state the expiry passes without a reset, and the timer is not
            // decremented again once it is at or below 0.
            if (CurrentSwarmState != SwarmState.TerrorGoat && invincibleTimer <= 0f)
            {
                CurrentSubSwarmState = SubSwarmState.Normal;
                ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
            }
        }

        if (powerStarTimer > 0f)
        {
            powerStarTimer -= Time.fixedDeltaTime;

            if (CurrentSwarmState != SwarmState.TerrorGoat && powerStarTimer <= 0f)
            {
                CurrentSubSwarmState = SubSwarmState.Normal;
                ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
            }
        }

        // Only visible swarms move their boid objects, each toward currentPosition within the
        // center radius.
        if (IsVisible)
        {
            float swarmRadius = swarmCenterScript.GetSwarmRadius();

            for (int i = 0; i < completeBoidList.Count; i++)
            {
                if (completeBoidList[i] == null) { continue; }

                completeBoidList[i].Move(currentPosition, swarmRadius);
            }
        }

        if (!IsVisible)
        {
            // Invisible swarms write their transform only in one step of a cycle as long as the
            // number of groups. Example: with 3 groups, the counter runs 0, 2, 1, 0, and so on, so
            // each group index matches once every 3 fixed steps.
            if (updatePositionIn == SwarmsController.Instance.GetAllSwarmGroups().IndexOf(ParentGroup))
            {
                myTransform.localPosition = currentPosition;
            }

            if (updatePositionIn <= 0)
            {
                updatePositionIn = SwarmsController.Instance.GetAllSwarmGroups().Count;
            }

            updatePositionIn--;
        }
    }

    #endregion//Unity

    #region Photon
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Sends three items: position and direction as x/z vectors, and the state as a byte.
            // The reader below expects exactly this order.
            stream.SendNext(Helpers.Vector3ToVector2(currentPosition));
            stream.SendNext(Helpers.Vector3ToVector2(SwarmDirection));
            stream.SendNext((byte)CurrentSwarmState);
        }
        else
        {
            // At least three items must remain in the stream. If they do not, the swarm is stopped
            // and deactivated.
            if (stream.Count >= stream.currentItem + 3)
            {                     
                correctPlayerPos = Helpers.Vector2ToVector3((Vector2)stream.ReceiveNext());
                SwarmDirection = Helpers.Vector2ToVector3((Vector2)stream.ReceiveNext());
                CurrentSwarmState = (SwarmState)((byte)stream.ReceiveNext());

                // With sync off, the received position is only kept in correctPlayerPos and does
                // not move the swarm.
                if (sync)
                {
                    currentPosition = correctPlayerPos;
                    SetRotation();
                }
            }
            else
            {
                DebugController.LogWarning("Swarmcontroller has used stream " + GetSwarmId());
                StopAndDeactivateSwarm(false);
            }
        }
    }

    void EnableSync(bool isActive)
    {
        // Seeds the received position with the current one, so enabling sync does not jump to an
        // old value.
        correctPlayerPos = currentPosition;
        sync = isActive;
    }

    #endregion//Photon

    
    #region Private

    #region Grow/Shrink


    /// <summary>
    /// Checks the new boid count and add this amount to the current count.
    /// </summary>
    /// <returns>New count to add.</returns>
    /// <param name="boidCountToAdd">amount to check and add.</param>
    int GetTempBoidCountToAdd(int boidCountToAdd)
    {
        // The result never exceeds the room left below MaxBoidAmount. Example: max 500 and count
        // 490 turn a request for 30 into 10.
        int maxCountToAdd = Balancing.Instance.MaxBoidAmount - BoidCount;

        int tempBoidsToAdd = boidCountToAdd;

        if (boidCountToAdd >= maxCountToAdd)
        {
            tempBoidsToAdd = maxCountToAdd;
        }

        return tempBoidsToAdd;
    }

    Vector3 GetRandomBoidLocalPosition(int currentBoidCount)
    {
        //Calculate random target position
        float alpha = UnityEngine.Random.value * Mathf.PI * 2;
        // The square root of a uniform value spreads points evenly over the disc area. The radius
        // is then floored at 4, keeping boids out of the middle, and y is fixed at 3. Example:
        // with a strength radius of 10, r ranges from 4 to 10.
        float r = Mathf.Sqrt(UnityEngine.Random.value) * Balancing.Instance.SwarmRadius[GetSwarmStrength(currentBoidCount)];
        r = Mathf.Max(4, r);

        Vector3 localPosition = Vector3.zero;

        localPosition.x = r * Mathf.Cos(alpha);

        localPosition.y = 3;

        localPosition.z = r * Mathf.Sin(alpha);

        return localPosition;
    }

    /// <summary>
    /// Updates the group and score, check for the boidCountMission.
    /// </summary>
    /// <param name="boidCountToAdd">Boid count to add.</param>
    void UpdateGroupAndCheckMission(int boidCountToAdd, bool updateGroup = true, LeaderboardController.PointIncreaseSource source = LeaderboardController.PointIncreaseSource.Mercenary)
    {            
        // The score always changes; the group update is optional; the mission only counts for the
        // local player's own swarm.
        ParentGroup.UpdateSwarmScore(boidCountToAdd, source);

        if (updateGroup)
        {
            ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
        }

        swarmDamageText.SetDamageText(boidCountToAdd);

        if (photonView.isMine && isControlSwarm)
        {
            MissionController.Instance.CheckMission(MissionType.MapProp, MissionTarget.Soldier, boidCountToAdd);
        }       
    }
    #endregion//Grow

    #region Hide/Show
    void ShowSwarmAfterHiddenInTrees()
    {
        // Does nothing unless the swarm is hidden, so repeated scheduled calls are harmless.
        if (IsHiddenInTrees)
        {
            IsHiddenInTrees = false;
            if (OnSwarmExitHiddenByTrees != null) { OnSwarmExitHiddenByTrees.Invoke(photonView.ownerId, GetSwarmPosition()); }
            ShowSwarm();
        }
    }

    void ShowSwarm()
    {
        // The fade only runs while the UI is active. The event and the group check run in both
        // cases.
        if (swarmUI.activeInHierarchy)
        {
            DOTween.To(FadeAlphaIn, currentAlpha, 1f, 0.75f).SetId("fadeIn").SetEase(Ease.OutQuint);   
        }

        if (OnShowHideSwarm != null) { OnShowHideSwarm.Invoke(this, false); }

        if (ParentGroup != null) { ParentGroup.CheckShowHideSwarmGroupHidden(); }
    }

    void HideSwarm()
    {
        if (swarmUI.activeInHierarchy)
        {
            DOTween.To(FadeAlphaOut, currentAlpha, 0f, 0.75f).SetId("fadeOut").SetEase(Ease.OutQuint);   
        }

        if (OnShowHideSwarm != null) { OnShowHideSwarm.Invoke(this, true); }

        if (ParentGroup != null) { ParentGroup.CheckShowHideSwarmGroupHidden(); }
    }
        
    //Fade swarm visibility
    void FadeAlphaIn(float alpha)
    {
        // Stores the alpha before the null check, so the next tween starts from it.
        if (!swarmUI.activeInHierarchy) { return; }

        currentAlpha = alpha;

        if (gameObject == null) { return; }

        // Boids never fade below 0.75 and the bottom never below 0.2. The local player's own swarm
        // UI stays at least 0.8 opaque, while other swarms fade fully.
        SetAlphaValueOfSpriteRenderers(boids, 0.75f, alpha);
        SetAlphaValueOfSpriteRenderers(specialBoids, 0.75f, alpha);

        if (ParentGroup != null && ParentGroup.GetHeroSpriteRenderer() != null)
        {
            SetAlphaValueOfSpriteRenderer(ParentGroup.GetHeroSpriteRenderer(), 0.75f, alpha);
        }

        this.SwarmBottom.SetSwarmAlpha(Mathf.Lerp(0.2f, 1, alpha));

        if (photonView.isMine && IsPlayerSwarm())
        {
            uiCanvasGroup.alpha = Mathf.Lerp(0.80f, 1, alpha);
        }
        else
        {
            uiCanvasGroup.alpha = alpha;   
        }

        // The layer is switched with the fade so that the swarm renders on the layer matching its
        // opacity.
        gameObject.layer = LayerMask.NameToLayer("Swarm");
    }

    void FadeAlphaOut(float alpha)
    {
        if (!swarmUI.activeInHierarchy) { return; }

        currentAlpha = alpha;

        if (gameObject == null) { return; }

        this.SwarmBottom.SetSwarmAlpha(Mathf.Lerp(0.2f, 1, alpha));

        // When hiding, boids keep at least 0.8 alpha, and the player's own UI keeps at least 0.75.
        SetAlphaValueOfSpriteRenderers(boids, 0.8f, alpha);
        SetAlphaValueOfSpriteRenderers(specialBoids, 0.8f, alpha);

        if (ParentGroup.GetHeroSpriteRenderer() != null)
        {
            SetAlphaValueOfSpriteRenderer(ParentGroup.GetHeroSpriteRenderer(), 0.8f, alpha);
        }

        if (photonView.isMine && IsPlayerSwarm())
        {
            uiCanvasGroup.alpha = Mathf.Lerp(0.75f, 1, alpha);
        }
        else
        {
            uiCanvasGroup.alpha = alpha;      
        }     

        gameObject.layer = LayerMask.NameToLayer("TransparentSwarm");
    }

    void SetAlphaValueOfSpriteRenderers(List<Boid> theBoids, float minAlpha, float alpha)
    {
        for (int i = 0; i < theBoids.Count; i++)
        {
            if (theBoids[i] != null)
            {
                SetAlphaValueOfSpriteRenderer(theBoids[i].BoidSpriteRenderer, minAlpha, alpha);
            }
        }
    }

    void SetAlphaValueOfSpriteRenderer(SpriteRenderer spriteRenderer, float minAlpha, float alpha)
    {
        if (spriteRenderer == null) { return; }

        tempColor = spriteRenderer.color;                
        // Example: a minimum of 0.75 at a fade value of 0 gives alpha 0.75; at 1 it gives full
        // opacity.
        tempColor.a = Mathf.Lerp(minAlpha, 1, alpha);
        spriteRenderer.color = tempColor;
    }

    void BecameVisible()
    {
        ScaleTo(1f);

        IsVisible = true;

        swarmUI.SetActive(true);

        // The UI returns under this swarm at its local origin. The hide paths parent it to the
        // group.
        ui.transform.parent = transform;
        ui.SetActive(true);
        ui.transform.localPosition = Vector3.zero;

        this.SwarmBottom.SetSwarmBottomSprite(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);

        if (ParentGroup != null) { ParentGroup.UpdateGroupSwarms(); }

        this.SwarmBottom.SetSwarmBottomRotation(SwarmCenter.transform.rotation.eulerAngles);

        // A swarm that is hidden in trees becomes visible already faded out; otherwise it is fully
        // opaque at once.
        if (IsHiddenInTrees)
        {
            FadeAlphaOut(0f);
        }
        else
        {
            FadeAlphaIn(1f);
        }

        // Boids are placed before the stray-boid check, so the check runs on their new positions.
        SetParentingToBoids(true);

        CheckVisibleBoidPositions();
    }

    void BecameInvisible()
    {
        // Skipped while the swarm's own object is inactive.
        if (gameObject.activeSelf)
        {
            IsVisible = false;

            if (swarmUI != null)
            {
                swarmUI.SetActive(false);

                ui.transform.parent = ParentGroup.transform;
                ui.SetActive(false);
            }

            SetParentingToBoids(false);
        }
    }

    void SetParentingToBoids(bool setToActive)
    {
        for (int i = 0; i < completeBoidList.Count; i++)
        {
            Boid boid = completeBoidList[i];

            if (boid == null) { continue; }

            boid.gameObject.SetActive(setToActive);

            if (!setToActive)
            {
                boid.DisableAnimator();
            }

            if (setToActive)
            {
                // Soldiers get a new random spot. Special units keep their stored corner offsets.
                Vector3 localPosition = GetRandomBoidLocalPosition(BoidCount);

                if (boid.CurrentBoidType != Boid.BoidType.Soldier)
                {
                    localPosition = boid.CurrentLocalPosition;
                }

                boid.SetPositionInstantly(currentPosition + localPosition, localPosition, transform, true);
            }
            else
            {
                // Each boid is briefly activated, marked as not parented, moved under the group,
                // then deactivated, and its animator is disabled first.
                boid.gameObject.SetActive(true);
                boid.IsParented = false;
                boid.transform.parent = ParentGroup.transform;
                boid.gameObject.SetActive(false);
            }

            // Runs after either branch, so the hero always ends at local (0, 3, 0) under its
            // current parent with IsParented set.
            if (boid.CurrentBoidType == Boid.BoidType.Hero)
            {
                boid.IsParented = true;
                boid.transform.localPosition = new Vector3(0f, 3f, 0f);
            }
        }
    }

    void SetBoidToInvisibleState(Boid boid, Vector3 targetPosition, Vector3 localPosition)
    {
        // The boid is activated for the position call and deactivated again, leaving it parked
        // under the group.
        boid.gameObject.SetActive(true);
        boid.SetPositionInstantly(targetPosition, localPosition, ParentGroup.transform, false);
        boid.gameObject.SetActive(false);
    }
    #endregion//Hide/Show

    #region Swarm
    void AddSceneObstaclesToStayAwayList()
    {
        if (StayAwayFromThisObstacles != null)
        {
            StayAwayFromThisObstacles.Clear();
        }

        // Every scene object with an Obstacle component is added, so each swarm checks all
        // obstacles each step.
        GameObject[] sceneObstacles = EnvironmentController.Instance.GetSceneObstacles();

        for (int i = 0; i < sceneObstacles.Length; i++)
        {
            if (sceneObstacles[i] != null && sceneObstacles[i].GetComponent<Obstacle>() != null)
            {
                StayAwayFromThisObstacles.Add(sceneObstacles[i].GetComponent<Obstacle>());
            }
        }
    }

    void ShowSwarmUI(bool showSwarmUI)
    {
        swarmUI.SetActive(showSwarmUI);

        // Potion effects are re-checked whenever the UI is shown or hidden.
        CheckActivePotionForFx();

        if (showSwarmUI)
        {
            ui.transform.localScale = Vector3.one;

            // Double trouble takes precedence over heroic work attitude; at most one of the two
            // effects is set.
            if (currentUnitValues.HasDoubleTrouble == 1)
            {
                swarmFx.SetDoubleTroubleFx();
            }
            else if (currentUnitValues.HasHeroicWorkAttitude == 1)
            {
                swarmFx.SetHeroicWorkAttitudeFx();
            }
        }
    }


    void SetRotation()
    {
        switch (currentSwarmFormation)
        {
            case SwarmFormation.Circle:
                
                // A near-zero direction leaves the current rotation unchanged.
                if (SwarmDirection.magnitude > 0.001f)
                {
                    targetQuaternion = Quaternion.LookRotation(SwarmDirection);

                    // Bigger swarms use later speed tiers. Example: 150 boids fall below 200 and
                    // use RotationSpeedTill200.
                    if (boidCount < 20)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill20;
                    }
                    else if (boidCount < 40)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill40;
                    }
                    else if (boidCount < 80)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill80;
                    }
                    else if (boidCount < 120)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill120;
                    }
                    else if (boidCount < 200)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill200;
                    }
                    else if (boidCount < 300)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill300;
                    }
                    else if (boidCount < 400)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill400;
                    }
                    else if (boidCount < 500)
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill500;
                    }
                    else
                    {
                        targetQuaternionSpeed = Balancing.Instance.RotationSpeedOver500;
                    }

                    isRotationActive = true;
                }
                break;
        }
           
    }

    Vector3 SetPosition(int frames, Vector3 curPosition)
    {
        Vector3 newPosition = curPosition;

        int swarmSpeed = Balancing.Instance.SwarmSpeedDependingOnSwarmStrength[GetSwarmStrength(BoidCount)];

        newSwarmSpeed = 0f;

        for (int frame = 0; frame < frames; frame++)
        {
            // Re-applies targetBoidCount when it differs from the count and sends a group update.
            if (targetBoidCount != BoidCount)
            {
                BoidCount = targetBoidCount;

                if (ParentGroup != null)
                {
                    ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, true);
                }
            }

            // Arrival is only detected when moving to the group center, within 0.5 units, and
            // never during a dash.
            if (moveSwarmToCenter && !SwarmAtTarget && Vector3.Distance(newPosition, moveSwarmToCenterPosition) < 0.5f && !speedUp)
            {
                SwarmAtTarget = true;

                if (ParentGroup != null && ParentGroup.GetSwarmCount() == 1)
                {
                    if (OnWholeSwarmGroupStopped != null) { OnWholeSwarmGroupStopped.Invoke(photonView.ownerId); }
                }

                moveSwarmToCenter = false;
                StopSpeedUp();
                // At rest at the group center: the state in which SwarmsController merges swarms.
                if (CurrentSwarmState != SwarmState.TerrorGoat) { CurrentSwarmState = SwarmState.Idle; }
                SetAnimationToBoids(SwarmAnimation.Idle, SwarmDirection);
            }

            if (CanMoveSwarm && !SwarmAtTarget)
            {
                if (!speedUp)
                {
                    // During a dash, the base speed is a fixed 50 instead of the strength's table
                    // value.
                    newSwarmSpeed = swarmSpeed;
                }
                else
                {
                    newSwarmSpeed = 50f;
                }

                // Slows divide the speed. Example: factor 2 halves it.
                if (Time.time < slowDownStartTime + slowDownTime)
                {
                    newSwarmSpeed /= slowDownFactor;
                }
                else if (isSlowedDown)
                {
                    isSlowedDown = false;
                    if (OnSlowDown != null) { OnSlowDown.Invoke(this, false); }
                }

                if (CurrentSwarmState == SwarmState.RangeAttack)
                {
                    newSwarmSpeed /= (Balancing.Instance.RangeAttackSlowDown * ParentGroup.GetSwarmUpgrades().RangeAttackSpeed);
                }

                float forestSpeedFactor = 1f;

                // Above the strength's tree threshold, the forest multiplier from
                // ForestSpeedDecrease applies.
                if (hideInThisTrees.Count > Balancing.Instance.TreeCountForSpeedDecreaseSwarmStrength[GetSwarmStrength(BoidCount)])
                {
                    forestSpeedFactor = Balancing.Instance.ForestSpeedDecrease[GetSwarmStrength(boidCount)];
                }

                // Converts the table speed to one fixed step. Example: speed 40 with upgrade Speed
                // 100 gives 40 × 1 × 0.25 × 0.02 = 0.2 units per step, which is 10 units per
                // second.
                newSwarmSpeed = newSwarmSpeed * SwarmUpgrades.Speed / 100f;
                newSwarmSpeed = newSwarmSpeed * 0.25f * Time.fixedDeltaTime;
                newSwarmSpeed *= forestSpeedFactor;

                Vector3 direction = SwarmDirection;
                direction.Normalize();

                if (speedUp)
                {
                    // The dash multiplier combines the group upgrade, the strength's SplitSpeedUp
                    // and the curve. The curve is evaluated at the elapsed dash time, passed
                    // through Helpers.FXLinear over 0 to speedUpTimeMax with outputs 0 to 1.
                    newSwarmSpeed *= ParentGroup.GetSwarmUpgrades().SplitSpeedUp 
                        * Balancing.Instance.SplitSpeedUp[GetSwarmStrength(BoidCount)] 
                        * Balancing.Instance.SplitSpeedUpBehaviour.Evaluate(Helpers.FXLinear(speedUpTimeMax - speedUpTime, 0f, speedUpTimeMax, 0f, 1f, false));

                    speedUpTime -= Time.fixedDeltaTime;

                    if (speedUpTime < 0f)
                    {
                        StopSpeedUp();
                    }
                }

                if (currentSubSwarmState == SubSwarmState.PowerStar)
                {
                    // The power star speeds up every kind of movement, including the dash.
                    newSwarmSpeed *= Balancing.Instance.PowerUpStarSpeedUpFactor;
                }

                newSwarmTargetPosition = curPosition + direction * newSwarmSpeed;

                if (EnvironmentController.Instance != null)
                {
                    // A border hit is reported to the group, and the position is still clamped to
                    // the movement limits below.
                    Vector3 borderNormal = EnvironmentController.Instance.GetEnvironemtBorderCollisionNormal(newSwarmTargetPosition);

                    if (borderNormal != Vector3.zero)
                    {
                        ParentGroup.HandleBorderCollision(borderNormal);
                    }
                }

                newSwarmTargetPosition = new Vector3(
                    Mathf.Clamp(newSwarmTargetPosition.x, movementLimitX.x, movementLimitX.y),
                    newSwarmTargetPosition.y,
                    Mathf.Clamp(newSwarmTargetPosition.z, movementLimitZ.x, movementLimitZ.y));

                // The local player's swarm is also kept inside a square around the group center,
                // sized by group strength. Example: center x 10 with a maximum distance of 15
                // allows x from −5 to 25.
                if (IsMine() && IsPlayerSwarm())
                {
                    Vector3 groupCenter = ParentGroup.GetGroupCenter();
                    float maxDistanceFromCenter = Balancing.Instance.MaxDistanceFromCenter[this.SwarmStrength.GetSwarmStrength(ParentGroup.GetGroupBoidCount())];

                    newSwarmTargetPosition = new Vector3(
                        Mathf.Clamp(newSwarmTargetPosition.x, groupCenter.x - maxDistanceFromCenter, groupCenter.x + maxDistanceFromCenter),
                        newSwarmTargetPosition.y,
                        Mathf.Clamp(newSwarmTargetPosition.z, groupCenter.z - maxDistanceFromCenter, groupCenter.z + maxDistanceFromCenter));
                }

                newPosition = newSwarmTargetPosition;
            }
        }

        // With frames set to 1, as FixedUpdate calls it, this is one step. A position at rest is
        // returned unchanged.
        return newPosition;
    }

    void StopSpeedUp()
    {
        speedUp = false;

        // The TerrorGoat state survives the end of a dash. The group's split flag is cleared in
        // every case.
        if (CurrentSwarmState != SwarmState.TerrorGoat)
        {
            CurrentSwarmState = SwarmState.Normal;
        }

        ParentGroup.IsSplitActive = false;
    }

    void ActivateSwarm(Vector3 direction)
    {
        SwarmDirection = direction;
        SetRotation();

        CanMoveSwarm = true;

        if (OnSwarmIsSpawned != null && isControlSwarm && photonView.ownerId == PhotonNetwork.player.ID)
        {
            OnSwarmIsSpawned.Invoke();
        }

        CurrentSwarmState = SwarmState.Normal;

        // Formation bonuses and the collider size are applied before the swarm starts invisible.
        ChangeFormation(currentSwarmFormation);
        MoveBoidsIntoFormation();

        ChangeVisible(false);

        CheckActivePotionForFx();

        if (currentUnitValues.HasDoubleTrouble == 1)
        {
            swarmFx.SetDoubleTroubleFx();
        }
        else if (currentUnitValues.HasHeroicWorkAttitude == 1)
        {
            swarmFx.SetHeroicWorkAttitudeFx();
        }
    }

    void InitHeroAndBoids(int newBoidCount)
    {
        // The group's hero, if there is one, joins this swarm at local (0, 3, 0). firstInit passes
        // the positions straight to the boids.
        Boid hero = ParentGroup.GetHero();

        if (hero != null)
        {
            HasHero = true;
            hero.gameObject.SetActive(true);
            hero.Init(this, Boid.BoidType.Hero, Vector3.zero, Vector3.zero);
            hero.transform.parent = transform;
            hero.transform.localPosition = new Vector3(0f, 3f, 0f);
        }

        int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(newBoidCount);

        for (int i = 0; i < visibleBoids; i++)
        {
            newBoidLocalPosition = GetRandomBoidLocalPosition(newBoidCount);
            newBoidPosition = currentPosition + newBoidLocalPosition;
            AddVisibleBoid(newBoidPosition, newBoidLocalPosition, true, true);
        }
    }

    void MoveToCenter(Vector3 tapPosition)
    {
        if (!CanMoveSwarm || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (MoveToCenterTaskEnumerator != null)
        {
            StopCoroutine(MoveToCenterTaskEnumerator);
        }

        MoveToCenterTaskEnumerator = MoveToCenterTask(tapPosition);
        StartCoroutine(MoveToCenterTaskEnumerator);
    }

    IEnumerator MoveToCenterTask(Vector3 tapPosition)
    {
        // Waits out any dash, as MoveToPointTask does, and then sets a ground-level target that
        // SetPosition checks for arrival.
        while (speedUp)
        {
            yield return new WaitForFixedUpdate();
        }
        StopSpeedUp();

        moveSwarmToCenter = true;

        moveSwarmToCenterPosition = tapPosition;
        moveSwarmToCenterPosition.y = 0f;

        swarmTarget.transform.position = moveSwarmToCenterPosition;

        SwarmDirection = moveSwarmToCenterPosition - currentPosition;
        SwarmDirection.Normalize();

        SwarmAtTarget = false;

        SetRotation();

        SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
    }

    void MoveBoidsIntoFormation()
    {
        // Does nothing before SwarmCenter is assigned.
        if (SwarmCenter == null) { return; }

        switch (currentSwarmFormation)
        {
            case SwarmFormation.Circle:
                SwarmCenter center = SwarmCenter.GetComponent<SwarmCenter>();
                center.UpdateColliderSize(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);
                break;
        }

        if (swarmUI.activeInHierarchy)
        {
            this.SwarmBottom.SetSwarmBottomSprite(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);
        }

        SetRotation();
    }

    void CheckVisibleBoidPositions()
    {
        // Any boid farther than the center radius plus 3 is moved instantly to a random spot
        // inside; the hero is skipped.
        float maxDistance = swarmCenterScript.GetSwarmRadius() + 3f;

        for (int i = 0; i < completeBoidList.Count; i++)
        {
            if (completeBoidList[i] == null) { continue; }

            if (completeBoidList[i].CurrentBoidType == Boid.BoidType.Hero) { continue; }

            Boid boid = completeBoidList[i];

            if (Vector3.Distance(boid.transform.position, currentPosition) <= maxDistance) { continue; }

            newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
            newBoidPosition = currentPosition + newBoidLocalPosition;
            boid.SetPositionInstantly(newBoidPosition, newBoidLocalPosition);
        }
    }

    void CheckSpecialBoids(int currentSwarmStrength)
    {
        // Special units are only created when the swarm has none, so repeated calls do not add
        // duplicates.
        if (specialBoids.Count <= 0)
        {
            if (ParentGroup.HasGoat)
            {
                AddSpecialBoid(BoidPool.PoolType.Goat, currentSwarmStrength);
            }

            if (ParentGroup.HasDragon)
            {
                AddSpecialBoid(BoidPool.PoolType.Dragon, currentSwarmStrength);
            }

            if (ParentGroup.HasBallista)
            {
                AddSpecialBoid(BoidPool.PoolType.Ballista, currentSwarmStrength);
            }

            if (ParentGroup.HasCatapult)
            {
                AddSpecialBoid(BoidPool.PoolType.Catapult, currentSwarmStrength);
            }
        }

        UpdateCompleteBoidList();
    }

    void SplitSwarm(int shockWaveScale)
    {
        // Swarms below MinSizeForSplit, or groups whose energy refuses the split, do not split.
        if (boidCount < Balancing.Instance.MinSizeForSplit) { return; }

        if (!ParentGroup.CurrentSwarmEnergy.UseSplit()) { return; }

        if (ParentGroup.CurrentPowerUpManager.CurrentActivePowerUp == PowerUp.PowerUpType.PowerStar)
        {
            MissionController.Instance.CheckMission(MissionType.Split, MissionTarget.SplitUsageWhilePowerStar, 1);
        }

        CurrentSwarmState = SwarmState.Split;
        moveSwarmToCenter = false;

        // The new half takes the larger share. Example: 25 boids give a half of 12 plus a
        // remainder of 1, so the new swarm gets 13 and this one keeps 12.
        int halfBoidCount = Mathf.FloorToInt(BoidCount / 2f);
        int remainingBoid = Mathf.CeilToInt(BoidCount % 2);

        int newSwarmBoidCount = halfBoidCount;

        if (remainingBoid > 0)
        {
            newSwarmBoidCount += remainingBoid;
        }

        AddVisibleBoidsForNewSwarmToGroupPool(newSwarmBoidCount, swarmID);

        // A swarm that is almost standing still splits toward the map origin.
        if (SwarmDirection.magnitude < 0.1f)
        {
            SwarmDirection = (Vector3.zero - currentPosition).normalized;
        }

        CurrentSwarmState = SwarmState.Split;
        StartSpeedUp();

        // The new half is described by UnitValues with SwarmState 1, so its InitSwarm collects the
        // pooled boids under this swarm's id.
        UnitValues unitValues = new UnitValues();
        unitValues.OwnerID = GetGroupId();
        unitValues.SwarmID = swarmID;
        unitValues.BoidCount = (ushort)newSwarmBoidCount;
        unitValues.PlayerType = isControlSwarm ? (byte)1 : (byte)2;
        unitValues.SpawnPosition = Helpers.Vector3ToVector2(currentPosition);
        unitValues.SwarmDirection = Helpers.Vector3ToVector2(SwarmDirection);
        unitValues.Formation = (byte)currentSwarmFormation;
        unitValues.SwarmState = 1;
        unitValues.HasDoubleTrouble = currentUnitValues.HasDoubleTrouble;
        unitValues.HasHeroicWorkAttitude = currentUnitValues.HasHeroicWorkAttitude;

        ParentGroup.AddSwarm(unitValues, false, false);

        if (OnSwarmSplit != null && shockWaveScale > 0) { OnSwarmSplit.Invoke(this, shockWaveScale); }

        if (swarmFx != null)
        {
            // The split effect appears ahead of the swarm, at a distance that grows with strength,
            // facing back along the direction.
            swarmFx.SetSplitFx(currentPosition + SwarmDirection * (GetSwarmStrength() + 1) * 2f, Quaternion.LookRotation(-SwarmDirection));
        }
    }

    void AddVisibleBoidsForNewSwarmToGroupPool(int boidCountForNewSwarm, int id)
    {
        // Half of the objects, rounded down, are parked in the pool from the front of the list,
        // and the same number is then removed from index 0.
        int boidsToMove = boids.Count / 2;

        for (int i = 0; i < boidsToMove; i++)
        {
            ParentGroup.AddGroupPoolBoids(id, boids[i]);
        }

        for (int i = 0; i < boidsToMove; i++)
        {
            boids.RemoveAt(0);
        }

        // The count drops by the new swarm's share, and any surplus objects are trimmed.
        BoidCount = Mathf.Max(0, BoidCount - boidCountForNewSwarm);

        CheckVisibleBoidCount(false);
    }

    void CheckVisibleBoidCount(bool addBoids = false)
    {
        int visibleBoids = GetVisibleBoidCountOfGivenBoidCount(BoidCount);
        int boidDifference = boids.Count - visibleBoids;

        // Surplus objects are always removed; missing ones are only added when addBoids is true,
        // which is the fight sync case.
        if (boidDifference > 0)
        {
            RemoveVisibleBoids(Mathf.Abs(boidDifference));
        }

        if (addBoids && boidDifference < 0)
        {
            boidDifference = Mathf.Abs(boidDifference);

            for (int i = 0; i < boidDifference; i++)
            {
                newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
                newBoidPosition = currentPosition + newBoidLocalPosition;
                AddVisibleBoid(newBoidPosition, newBoidLocalPosition, false, false);
            }
        }

        UpdateCompleteBoidList();
    }

    void AddVisibleBoid(Vector3 newInitBoidPosition, Vector3 newInitBoidLocalPosition, bool withInitDelay = true, bool firstInit = false)
    {
        // The pool type is taken from the group's SoldierUpgrade value, so soldier sprites match
        // the group upgrade.
        GameObject boidObject = BoidPool.Instance.GetPooledObject((BoidPool.PoolType)ParentGroup.SoldierUpgrade);
        InitVisibleBoid(boidObject.GetComponent<Boid>(), newInitBoidPosition, newInitBoidLocalPosition, withInitDelay, firstInit);
    }

    void InitVisibleBoid(Boid newBoid, Vector3 newInitBoidPosition, Vector3 newInitBoidLocalPosition, bool withInitDelay = true, bool firstInit = false)
    {
        newBoid.BoidSpriteRenderer.color = new Color(1f, 1f, 1f, 1f);
        newBoid.transform.SetParent(ParentGroup.transform);

        // First-time boids use the full init. Visible swarms pass the requested positions.
        // Invisible swarms ignore them and pick a new random spot with the boid left inactive.
        if (firstInit)
        {
            newBoid.gameObject.SetActive(true);
            newBoid.Init(this, Boid.BoidType.Soldier, newInitBoidPosition, newInitBoidLocalPosition);
        }
        else if (IsVisible)
        {
            newBoid.gameObject.SetActive(true);
            newBoid.Init(this, newInitBoidPosition, newInitBoidLocalPosition, withInitDelay, true);
        }
        else
        {
            newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
            newBoidPosition = currentPosition + newBoidLocalPosition;
            newBoid.Init(this, newBoidPosition, newBoidLocalPosition, false, false);
        }

        boids.Add(newBoid);
    }

    void RemoveVisibleBoids(int countOfVisibleBoidsToRemove)
    {
        // Nothing is removed unless the list holds more objects than requested.
        if (boids.Count > countOfVisibleBoidsToRemove)
        {
            for (int i = 0; i < countOfVisibleBoidsToRemove; i++)
            {
                if (boids[i] != null)
                {
                    boids[i].DeactivateIn();
                }
            }

            for (int i = 0; i < countOfVisibleBoidsToRemove; i++)
            {
                boids.RemoveAt(0);
            }
        }

        UpdateCompleteBoidList();
    }

    int GetVisibleBoidCountOfGivenBoidCount(int currentBoidCount)
    {
        int swarmStrength = GetSwarmStrength(currentBoidCount);

        // The boid range of the strength band runs from the previous MaxCollectableBoids entry, or
        // 0 at strength 0, to the current one.
        int minBoids = (swarmStrength == 0) ? 0 : Balancing.Instance.MaxCollectableBoids[swarmStrength - 1];
        int maxBoids = Balancing.Instance.MaxCollectableBoids[swarmStrength];

        float qualityFactor = 1f;

        // Low quality scales the visible range by 0.25 and medium by 0.5, except at strength 0.
        if (OptionController.Instance.CurrentQuality == Enums.Quality.Low && swarmStrength > 0)
        {
            qualityFactor = 0.25f;
        }

        if (OptionController.Instance.CurrentQuality == Enums.Quality.Medium && swarmStrength > 0)
        {
            qualityFactor = 0.5f;
        }

        float minVisibleBoids = Balancing.Instance.VisibleStartBoids[swarmStrength] * qualityFactor;

        if (OptionController.Instance.CurrentQuality == Enums.Quality.Low && swarmStrength > 0)
        {
            // On low quality, the start count is never below MaxAdditionalVisibleBoids[0].
            minVisibleBoids = Mathf.Max(minVisibleBoids, (float)Balancing.Instance.MaxAdditionalVisibleBoids[0]);
        }

        float maxVisibleBoids = minVisibleBoids + Balancing.Instance.MaxAdditionalVisibleBoids[swarmStrength] * qualityFactor;

        // The count is mapped by Helpers.FXLinear from the band's boid range onto the visible
        // range, clamped to 0 through maxVisibleBoids, and truncated to an int.
        return (int)Mathf.Clamp(Helpers.FXLinear(currentBoidCount, minBoids, maxBoids, minVisibleBoids, maxVisibleBoids, false), 0f, maxVisibleBoids);
    }

    void UpdateCompleteBoidList()
    {
        completeBoidList.Clear();
        completeBoidList.AddRange(boids);
        completeBoidList.AddRange(specialBoids);

        // The hero is only included while this swarm has it.
        if (HasHero && ParentGroup.GetHero() != null)
        {
            completeBoidList.Add(ParentGroup.GetHero());
        }
    }
        
    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = photonView.instantiationData;

        // The first instantiation data item must be the UnitValues byte array.
        byte[] origin = (byte[])instantiationData[0];

        UnitValues unitValues = UnitValues.ReadBytes(origin);

        // The swarm id is the Photon view id, and it overwrites the id inside the decoded values.
        swarmID = photonView.viewID;

        groupID = unitValues.OwnerID;

        name = "Swarm " + groupID + "_" + swarmID;

        // The swarm starts at rest, so SetPosition does not move it before a move order arrives.
        SwarmAtTarget = true;
        unitValues.SwarmID = swarmID;

        if (unitValues.IsActive == 1)
        {
            ShowSwarmUI(true);
        }

        if(OnSwarmCreated != null) { OnSwarmCreated(this, unitValues); }

        ingameGameFeedback.RegisterSwarm(this);
    }

    public SwarmPackage GetSwarmDataPackage()
    {
        SwarmPackage swarmPackage;

        swarmPackage = new SwarmPackage();
        swarmPackage.SwarmID = swarmID;

        swarmPackage.SwarmAtTarget = SwarmAtTarget;
        // The count is sent as ushort and the sub-state as a byte.
        swarmPackage.BoidCount = (ushort)boidCount;
        swarmPackage.SubSwarmState = (byte)CurrentSubSwarmState;

        return swarmPackage;
    }

    public void InitPackage(SwarmPackage swarmPackage, Vector2 targetPoint, NetworkSwarmGroup.RequestType requestType)
    {
        SwarmAtTarget = swarmPackage.SwarmAtTarget;
        SetRotation();

        // A package at rest ends any dash. Otherwise the swarm moves to the given point.
        if (SwarmAtTarget)
        {
            StopSpeedUp();
        }
        else
        {
            MoveToPoint(Helpers.Vector2ToVector3(targetPoint));
        }

        // The local count is brought to the package count through AddBoids or RemoveBoids, so
        // score and damage texts follow.
        if (boidCount < swarmPackage.BoidCount)
        {
            AddBoids(swarmPackage.BoidCount - boidCount);
        }
        else if (boidCount > swarmPackage.BoidCount)
        {
            RemoveBoids(boidCount - swarmPackage.BoidCount);
        }

        ChangeFormation(SwarmFormation.Circle);
    }

    public void SetSwarmDataPackage(SwarmPackage swarmPackage, double timestamp, NetworkSwarmGroup.RequestType requestType)
    {
        // The state is applied before the count, so the setter's invincibility and power-star
        // events fire first.
        CurrentSubSwarmState = (SwarmController.SubSwarmState)swarmPackage.SubSwarmState;
        BoidCount = swarmPackage.BoidCount;

        ChangeFormation(SwarmFormation.Circle);

        // Each request type syncs the object count. Fight also adds missing objects. Update in
        // Normal state and Merge re-show a visible UI. MoveToPoint also refreshes the rotation.
        switch (requestType)
        {
            case NetworkSwarmGroup.RequestType.Update:

                if (CurrentSubSwarmState == SubSwarmState.Normal)
                {
                    if (IsVisible)
                    {
                        ShowSwarmUI(true);
                        ui.GetComponent<SetAlphaUI>().FadeInUI();
                    }
                }

                CheckVisibleBoidCount(false);
                break;

            case NetworkSwarmGroup.RequestType.StoppMovement:
                CheckVisibleBoidCount(false);
                break;

            case NetworkSwarmGroup.RequestType.Split:
                CheckVisibleBoidCount(false);
                break;

            case NetworkSwarmGroup.RequestType.RangeAttack:
                CheckVisibleBoidCount(false);
                break;

            case NetworkSwarmGroup.RequestType.Fight:

                CheckVisibleBoidCount(true);
                break;

            case NetworkSwarmGroup.RequestType.Merge:

                CheckVisibleBoidCount(false);

                if (IsVisible)
                {
                    ShowSwarmUI(true);
                    ui.GetComponent<SetAlphaUI>().FadeInUI();
                }
                break;

            case NetworkSwarmGroup.RequestType.MoveToPoint:

                CheckVisibleBoidCount(false);
                SetRotation();
                break;
        }
    }
        
    //Prediction
    public Vector3 GetPredictedSwarmPosition(float inHowMaySeconds)
    {
        // A swarm at rest predicts its current position. Example: 5 units per second along +x over
        // 2 seconds predicts 10 units ahead.
        if (SwarmSpeedPerSecond <= 0.0f) { return GetSwarmPosition(); }
        return GetSwarmPosition() + GetSwarmDirection() * SwarmSpeedPerSecond * inHowMaySeconds;
    }

    public bool IsAlive()
    {
        // A swarm counts as alive only while its group still lists swarms and its object is
        // active.
        if (ParentGroup == null || ParentGroup.GetSwarmCount() == 0) { return false; }

        return gameObject.activeInHierarchy;
    }

    void CheckActivePotionForFx()
    {
        if (ParentGroup != null && ParentGroup.ActiveBuffId > 0 && BuffController.Instance != null)
        {
            Buff buff = BuffController.Instance.GetBuffByID(ParentGroup.ActiveBuffId);

            if (buff != null)
            {
                // Power-up buff types show no potion effect; every other buff tints the swarm with
                // its color.
                switch (buff.Effect.EffectType)
                {
                    case BuffEffect.BuffEffectType.PowerUpBomb:
                    case BuffEffect.BuffEffectType.PowerUpBoidMagnet:
                    case BuffEffect.BuffEffectType.PowerUpPowerStar:
                        break;

                    default:
                        SetPotionFx(buff.Color);
                        break;
                }
            }
        }
    }

    public void SetPotionFx(Color color)
    {
        // Without an effect component, nothing happens.
        if (swarmFx != null)
        {
            swarmFx.SetPotionFx(color);
        }
    }
    #endregion//Swarm

    #endregion//Private

}
