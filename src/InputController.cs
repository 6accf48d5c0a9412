using JalraRia.SwarmLogic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using JalraRia.UI;

public class InputController : MonoBehaviour
{
    public static InputController Instance;

    /// <summary>
    /// The hand symbol shows up your at your tapput.
    /// </summary>
    [SerializeField]
    private GameObject TapEffectFX;

    /// <summary>
    /// The hand symbol shows up, when you tap on your tank.
    /// </summary>
    [SerializeField]
    private GameObject TapCenterEffectFX;

    private Ray touchInputRay;
    private LayerMask touchInputLayerMask;
    private RaycastHit firstTouchInputHit;
    private RaycastHit secondTouchInputHit;
    private Vector3 touchInputHitPoint;

    //Variable for SwipeGesture
    private TapRecognizer[] tapRecognizer;
    private PinchRecognizer pinchRecognizer;
    private LongPressRecognizer longPressRecognizer;

    private bool isDelayActive = false;

    private bool rangeAttackUpgraded = false;

    /// <summary>
    /// True if ActionFreeze spell is effecting.
    /// </summary>
    private bool actionFreezeCoolDownIsActive = false;

    /// <summary>
    /// Time at which the ActionFreeze cooldown started.
    /// </summary>
    private float actionFreezeCoolDownTime = 0;

    /// <summary>
    /// Returns whether the action-freeze cooldown is currently active.
    /// </summary>
    public bool ActionFreezeCoolDownIsActive
    {
        get { return actionFreezeCoolDownIsActive; }
        // Subscribers are told on every assignment, even when the value does not change; the start
        // time is recorded only when set to true.
        set 
        { 
            actionFreezeCoolDownIsActive = value;
            if (OnActionFreeze != null)
            {
                OnActionFreeze(actionFreezeCoolDownIsActive);
            }
            if (value)
                actionFreezeCoolDownTime = Time.time;
        }
    }

    /// <summary>
    /// Whether the user should send inputs or not.
    /// </summary> 
    private bool isTapAllowed = false;

    /// <summary>
    /// Tap state that the match's events last set (AllowInput); a pinch or long press returns to it.
    /// </summary>
    private bool isInputAllowed = false;

    /// <summary>
    /// Whether the user is in a match or tutorial where he should be able to send inputs.
    /// </summary>
    private bool isInMatch = false;

    /// <summary>
    /// Whether the user is in a match or tutorial where his idle-time should be calculated.
    /// </summary>
    public bool IsInMatch
    {
        get { return isInMatch; }
        set { isInMatch = value; }
    }

    /// <summary>
    /// Time-span which ran since the user hasn't done something.
    /// </summary>
    private float idleTime = 0;
    /// <summary>
    /// Cleared after a timeout cancel so CancelGame is called once; any ResetIdleTime arms it
    /// again.
    /// </summary>
    private bool checkIdleTime = false;

    public void ResetIdleTime()
    {
        idleTime = 0;
        checkIdleTime = true;
    }

    void Awake()
    {
        Instance = this;
        pinchRecognizer = GetComponent<PinchRecognizer>();
        longPressRecognizer = GetComponent<LongPressRecognizer>();
    }

    void OnEnable()
    {
        NetworkController.OnConnectToRoom += HandleOnConnectToRoom;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnRestart += HandleOnRestart;
        GameController.OnCancelGame += HandleOnCancelGame;
        GUIController.OnGamePanelOpenClose += HandleOnGamePanelOpenClose;
        LogoAnimationCanvas.OnMatchCountdownStarted += HandleOnMatchCountdownStarted;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
        // The gesture recognizers are taken in Awake, so they must sit on this same GameObject or
        // these lines throw.
        pinchRecognizer.OnGesture += OnPinch;
        longPressRecognizer.OnGesture += OnLongPress;        
    }

    void OnDisable()
    {
        NetworkController.OnConnectToRoom -= HandleOnConnectToRoom;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnRestart -= HandleOnRestart;
        GameController.OnCancelGame -= HandleOnCancelGame;
        GUIController.OnGamePanelOpenClose -= HandleOnGamePanelOpenClose;
        LogoAnimationCanvas.OnMatchCountdownStarted -= HandleOnMatchCountdownStarted;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
        pinchRecognizer.OnGesture -= OnPinch;
        longPressRecognizer.OnGesture -= OnLongPress;
    }

    void Start()
    {
        // Tap recognizers are wired in Start and unwired in OnDestroy, not with the other events
        // in OnEnable/OnDisable.
        tapRecognizer = GetComponents<TapRecognizer>();
        foreach (TapRecognizer recognizer in tapRecognizer)
        {
            recognizer.OnGesture += OnScreenTap;
        }
        // Going through the property raises OnActionFreeze(false) once at start so listeners begin
        // in the unfrozen state.
        ActionFreezeCoolDownIsActive = false;
    }

    /// <summary>
    /// Update-Method that is used to calculate the ActionFreeze-Delay and the movement-delay.
    /// </summary>
    void Update()
    {
        // Check if it is allowed to tap in the moment, stop all tap based inputs if user is not allowed
        if (!isTapAllowed)
        {
            // While input is blocked the idle timer keeps resetting, so only time with taps
            // allowed can drop a player.
            ResetIdleTime();
            return;
        }

        // Check for current ActionFreeze-Cooldown and skip input if cooldown is active.
        if (ActionFreezeCoolDownIsActive)
        {
            // Freeze ends once more than GlobalActionFreezeCoolDown seconds pass since it was set;
            // until then all input and idle counting is skipped.
            if (Time.time - actionFreezeCoolDownTime > Balancing.Instance.GlobalActionFreezeCoolDown)
                ActionFreezeCoolDownIsActive = false;
            return;
        }

        bool isIdleAllowed = false;
        if (TutorialController.Instance != null)
        {
            isIdleAllowed = TutorialController.Instance.IsInTutorial;
        }

        // Calculate idle time if user is expected to be inside a battle
        if (!isDelayActive && !isIdleAllowed && IsInMatch)
        {
            idleTime += Time.deltaTime;
        }

       
        // Debug builds never drop an idle player, and the drop only happens on the battle screen.
        if (checkIdleTime && idleTime > Balancing.Instance.AllowedIdleTime && !Debug.isDebugBuild && MainUIController.Instance.CurrentGameScreen == GameScreen.Battle)
        {
            checkIdleTime = false;
            GameController.Instance.CancelGame(false);
        }

        //Wenn die Maus geklickt und der User nicht über dem UI hovert dann bestimme die InputPosition als X/Z Ebene (Normalvector = YAxis!)
        if (Input.GetMouseButtonUp(0) && !isDelayActive)
        {
            ResetIdleTime();

            // Avoid input if it is over the UI or while there is an open FjordDialog, in this two cases it can be the info if days are bonus-days for example
            if (CheckIsOverUI() || (FjordUIDialog.Instance != null && FjordUIDialog.Instance.IsDialogOpen()))
                return;

            touchInputRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Bit mask of the four layers a tap may hit; anything else is ignored by the first
            // raycast.
            touchInputLayerMask = 1 << LayerMask.NameToLayer("WholeSwarm") | 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Items") | 1 << LayerMask.NameToLayer("Obstacle");

            //Raycast, der die Koordinaten im Spielfeld zurückgibt.
            if (Physics.Raycast(touchInputRay, out firstTouchInputHit, 1000f, touchInputLayerMask))
            {
                // Delay torwards the swipeController
                isDelayActive = true;
                // Hides the previous markers before a new one may be shown.
                DeleteEffects();

                touchInputHitPoint = firstTouchInputHit.point;
                //If Clicked point is not the ground, Raycast again and get cursor hit on the ground (y-axis = 0)
                if (firstTouchInputHit.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
                {
                    if (firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("Obstacle") ||
                        firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
                    {
						// While a teleport is being aimed, taps on obstacles or swarms are refused
						// and the tap delay is released at once so the next tap is accepted.
						if (SwarmGroupController.Instance && SwarmGroupController.Instance.GetCurrentSwarmState() == SwarmController.SwarmState.Teleport)
						{
							DebugController.Log ("Tap is not allowed");
							isDelayActive = false;
							return;
						}
                    }

					// The second ray starts at the first hit point and keeps the same direction,
					// projecting the tap onto the ground below; if it misses, the first hit point
					// is kept.
					touchInputRay = new Ray(touchInputHitPoint, touchInputRay.direction);
                    touchInputLayerMask = 1 << LayerMask.NameToLayer("Ground");

                    if (Physics.Raycast(touchInputRay, out secondTouchInputHit, 1000f, touchInputLayerMask))
                    {
                        touchInputHitPoint = secondTouchInputHit.point;
                    }
                }


                if (SwarmGroupController.Instance)
                {
                    switch (SwarmGroupController.Instance.GetCurrentSwarmState())
                    {
                        case SwarmController.SwarmState.HeroRangeAttack:
                            SwarmGroupController.Instance.StartFireHeroRangeAttack(touchInputHitPoint);
                            break;
                        case SwarmController.SwarmState.RangeAttack:
                            SwarmGroupController.Instance.StartFireRangeAttack(touchInputHitPoint);
                            break;
                        case SwarmController.SwarmState.Teleport:
                            SwarmGroupController.Instance.StartTeleport(touchInputHitPoint);
                            break;
                        default:
                            //Movement
                            if (firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
                            {
                                WholeSwarmCollider swarmCollider = firstTouchInputHit.collider.gameObject.GetComponent<WholeSwarmCollider>();
                                // Tapping your own player swarm gathers it at its centre; tapping
                                // any other swarm moves to that point.
                                if (swarmCollider != null && swarmCollider.CurrentSwarmController.IsMine() && swarmCollider.CurrentSwarmController.IsPlayerSwarm())
                                {
                                    SwarmGroupController.Instance.MoveToSwarmCenter(touchInputHitPoint);

                                    TapCenterEffectFX.transform.position = touchInputHitPoint + new Vector3(0, 1, 0);
                                    TapCenterEffectFX.SetActive(true);
                                }
                                else if (swarmCollider != null)
                                {
                                    SwarmGroupController.Instance.MoveToPoint(touchInputHitPoint);

                                    TapEffectFX.transform.position = touchInputHitPoint + new Vector3(0, 1, 0);
                                    TapEffectFX.SetActive(true);
                                }
                            }
                            else if (firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("Items"))
                            {
                                SwarmGroupController.Instance.MoveToSwarmCenter(touchInputHitPoint);

                                TapCenterEffectFX.transform.position = touchInputHitPoint + new Vector3(0, 1, 0);
                                TapCenterEffectFX.SetActive(true);
                            }
                            else
                            {
                                SwarmGroupController.Instance.MoveToPoint(touchInputHitPoint);

                                TapEffectFX.transform.position = touchInputHitPoint + new Vector3(0, 1, 0);
                                TapEffectFX.SetActive(true);
                            }

                            break;
                    }
                }

                // Each tap that hits something blocks further taps for 0.2 s until DelayNextTap
                // clears isDelayActive.
                Invoke("DelayNextTap", 0.2f);
            }
        }
    }

    private void DeleteEffects()
    {
        TapEffectFX.SetActive(false);
        TapCenterEffectFX.SetActive(false);
    }

    private void OnScreenTap(TapGesture gesture)
    {
    }

    private void OnPinch(PinchGesture pinchGesture)
    {
        // Pinch does nothing unless the range attack upgrade was enabled when joining the room.
        if (!rangeAttackUpgraded)
            return;

        if (pinchGesture.State == GestureRecognitionState.Started)
        {
            // Taps are blocked for the whole pinch so its fingers are not read as move taps.
            isTapAllowed = false;
            isDelayActive = true;
        }

        if (pinchGesture.State == GestureRecognitionState.Ended)
        {
            if (SwarmGroupController.Instance != null)
            {
                SwarmGroupController.Instance.StartPrepareRangeAttack();
            }

            Invoke("DelayNextTap", 0.2f);
            isTapAllowed = isInputAllowed;
        }
        ResetIdleTime();
    }

    private void OnLongPress(LongPressGesture gesture)
    {
        if (SwarmGroupController.Instance)
        {
            isDelayActive = true;
            isTapAllowed = false;

            SwarmGroupController.Instance.UseHeroSkill();

            Invoke("DelayNextTap", 0.2f);
        }
        ResetIdleTime();
        // Input returns to the state that the match's events last set, also one that the hero skill
        // set during the press (the terror goat).
        isTapAllowed = isInputAllowed;
    }

    void OnDestroy()
    {
        foreach (TapRecognizer recognizer in tapRecognizer)
        {
            recognizer.OnGesture -= OnScreenTap;
        }
    }

    #region EventHandler
    private void HandleOnConnectToRoom()
    {
        // The upgrade state is read only on room connect, so changes made later in a match take
        // effect next room.
        rangeAttackUpgraded = UpgradeController.Instance.IsRangAttackEnabled();
        ResetIdleTime();
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        IsInMatch = false;
        AllowInput(false);
    }

    private void HandleOnRestart()
    {
        ResetIdleTime();
        IsInMatch = true;
    }

    private void HandleOnCancelGame(bool forceCancel)
    {
        IsInMatch = false;
    }

    private void HandleOnGamePanelOpenClose(bool isAnyGamePanelOpen)
    {
        IsInMatch = !isAnyGamePanelOpen;
        AllowInput(!isAnyGamePanelOpen);
    }

    private void HandleOnMatchCountdownEnded(bool afterRespawn)
    {
        ResetIdleTime();
        IsInMatch = true;
        AllowInput(true);
    }

    private void HandleOnMatchCountdownStarted()
    {
        IsInMatch = false;
        AllowInput(false);
    }

    private void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
    {
        SwarmGroupController group = SwarmsController.Instance.GetSwarmGroupByID(terrorGoat.GroupId);
        // Only the local player's group blocks input while its terror goat is active.
        if (!group.IsMine())
        {
            return;
        }

        AllowInput(!isActive);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Allow tap input on UI-Element.
    /// </summary>
    /// <param name="allowInput"></param>
    private void AllowInput(bool allowInput)
    {
        isTapAllowed = allowInput;
        isInputAllowed = allowInput;
    }
    #endregion

    public bool CheckIsOverUI()
    {
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;

        if (selectedObject == null)
        {
            return false;
        }

        // Only the selected object is checked, not what the pointer hovers, so a UI element counts
        // only after it has been selected.
        return selectedObject.layer == LayerMask.NameToLayer("UI");
    }

    private void DelayNextTap()
    {
        isDelayActive = false;
    }

    public delegate void OnActionFreezeHandler(bool freezeIsActive);
    /// <summary>
    /// This event is called from within the ActionFreeze property
    /// parameter is be lean whether the cooldown is true or not
    /// </summary>
    public static event OnActionFreezeHandler OnActionFreeze;

}
