/*
 * Places edge-of-screen indicators that point at other armies, rune stones and treasure which are
 * off screen but near enough to matter. Callers report a target's world position through
 * NewSwarmPositionReported. That method filters the report, maps the position to
 * reference-resolution canvas units, finds the border side it lies beyond and clamps it onto the
 * border band. It then shows, moves and scales an indicator kept per group id and reused. Distance
 * tests read the world position of the screen centre, which Update refreshes every frame.
 * Disabling the component destroys every indicator.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class SwarmIndicatorController : Photon.MonoBehaviour
{
	/// <summary>
	/// Chooses the prefab in CreateNewSwarmIndicator.
	/// </summary>
	public enum IndicatorType
	{
		Army,
		RuneStone,
		Treasure,
	}

	/// <summary>
	/// Side or corner of the screen that an off-screen target lies beyond, as picked by
	/// GetOffscreenTargetDirection and passed to the indicator; None means no side test fired.
	/// </summary>
	public enum TargetDirection 
	{
		Top = 0,
		TopRight = 45,
		Right = 90,
		BottomRight = 135,
		Bottom = 180,
		BottomLeft = 225,
		Left = 275,
		TopLeft = 320,
		None = -1
	}

	/// <summary>
	/// Set in Awake and OnEnable, and again by GetTransform whenever it has become null.
	/// </summary>
	public static SwarmIndicatorController Instance;

	[SerializeField] bool debugEnabled = false;

	public float UpdateInterval = 0.01f;
	public float LerpSpeed = 10.0f;
	public bool LerpIndicatorPosition = false;

	/// <summary>
	/// Holds the last scale computed in UpdateSwarmIndicator. GetBorderOffset also reads it, so the
	/// border band used for the next report follows whichever indicator was updated last.
	/// </summary>
	public float IndicatorScaleFactor
	{
		get { return indicatorScaleFactor; }
		set { indicatorScaleFactor = value; }
	}

	/// <summary>
	/// One indicator per group id, or per negative id for non-player targets. Entries stay while
	/// hidden and are reused; only RemoveSwarmInidicator removes them.
	/// </summary>
	private Dictionary<int, SwarmIndicator> swarmIndicators = new Dictionary<int, SwarmIndicator>();

	/// <summary>
	/// Width of the border band in reference-resolution units; e.g. with a 1920x1080 reference and
	/// scale 1, a target counts as on screen only inside x 50..1870 and y 50..1030.
	/// </summary>
	private const int BorderOffset = 50;
	private float indicatorScaleFactor = 1.0f;

	[SerializeField] bool adjustPositionToScale = true;

	[SerializeField] Transform topBorderHelper;

	GameObject treasureIndicator;
	GameObject swarmIndicatorPrefab;
	GameObject energyCrystalIndicatorPrefab;
	CanvasGroup canvasGroup;
	GameObject gameUiCanvasGo;

	/// <summary>
	/// Read from the canvas's CanvasScaler; every screen position in this class is in these units
	/// rather than pixels.
	/// </summary>
	Vector2 referenceResolution;
	/// <summary>
	/// Reused out slot of GetSwarmIndicator, valid only right after that call.
	/// </summary>
	SwarmIndicator currentIndicator;
	Vector2 otherSwarmViewportPoint;
	/// <summary>
	/// Set and clamped by NewSwarmPositionReported, then read by UpdateSwarmIndicator as the
	/// indicator's target position.
	/// </summary>
	Vector2 swarmScreenPointUi;
	/// <summary>
	/// Half the canvas pixel rect, in pixels; Update turns it into a world point.
	/// </summary>
	Vector2 screenCenter;
	Vector3 screenCenterWorldPos;
	float distToScreenCenter;
	int prevScreenHeight;
	int prevScreenWidth;
	TargetDirection offScreenTargerDirection;
	bool errorShown = false;
	Camera mainCamera;

	/// <summary>
	/// Returned as the display distance while every army is shown, so the distance test never hides
	/// an indicator.
	/// </summary>
	const float INF_INDICATOR_DIST = 3.4028236e+36f;

	private bool treasureIsActive;

	/// <summary>
	/// Every army is shown, as with a swarm scan (the last armies of a last man standing round).
	/// </summary>
	private bool showAllIndicators;

	/// <summary>
	/// Decremented before use, so the first id handed out is -2, then -3, and so on. Being static,
	/// it keeps counting across controller instances.
	/// </summary>
	private static int lastAssignedUniqueNonPlayerId = -1;
	/// <summary>
	/// Ids handed out so far, so DestroyNonPlayerIndicators can remove their indicators on disable.
	/// </summary>
	private static List<int> nonPlayerIndicatorIds = new List<int>();

	/// <summary>
	/// Debug-only record of why an army's indicator is shown or hidden, kept per group id while
	/// debugEnabled is set.
	/// </summary>
	private class ArmyDebugState {
		public enum ArmyDebugVisibilityStates {
			Undefined,
			OutOfRange,
			InRange,
			OnScreen,
			HiddenInTrees,
			HiddenForSize
		}

		public ArmyDebugVisibilityStates VisibilityState;

		public float Distance;
		public Vector3 WorldPos;
		public Vector2 ScreenPos;

		public ArmyDebugState() {
		}

		/// <summary>
		/// Used when storing a record, so stored entries don't share the one reused armyDebugState.
		/// </summary>
		public ArmyDebugState(ArmyDebugState state) {
			VisibilityState = state.VisibilityState;
			Distance = state.Distance;
			WorldPos = state.WorldPos;
			ScreenPos = state.ScreenPos;
		}

		public void Clear() {
			VisibilityState = ArmyDebugVisibilityStates.Undefined;
			Distance = 0;
			WorldPos = Vector3.zero;
			ScreenPos = Vector2.zero;
		}
	}


	/// <summary>
	/// Reused for every report and cleared at its start; it is created only when debugEnabled is
	/// set.
	/// </summary>
	ArmyDebugState armyDebugState;
	Dictionary<int, ArmyDebugState> armyVisibilityStates = new Dictionary<int, ArmyDebugState>();
	[SerializeField] Text armyDebug;

	void Awake()
	{
		Instance = this;
		// Reads the canvas values here, before any report needs referenceResolution.
		SetScreenDimensions();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	void OnEnable()
	{
		Instance = this;
		swarmIndicatorPrefab = Resources.Load("Prefabs/SwarmIndicator") as GameObject;
		energyCrystalIndicatorPrefab = Resources.Load("Prefabs/EnergyCrystalIndicator") as GameObject;
		// Register events 
		treasureIndicator = Resources.Load<GameObject>("Prefabs/TreasureIndicator");

		// OnDisable removes the same handlers, so a disabled controller gets no callbacks.
		SwarmGroupController.OnFocusOnDeathPosition += HandleOnFocusOnDeathPosition;
		SwarmGroupController.OnPlayerSwarmGroupSizeChanged += OnPlayerSwarmGroupSizeChanged;

		GUIController.OnShowInGameUI += HandleOnShowInGameUI;
		mainCamera = Camera.main;
	}

	void OnDisable()
	{
		SwarmGroupController.OnFocusOnDeathPosition -= HandleOnFocusOnDeathPosition;
		SwarmGroupController.OnPlayerSwarmGroupSizeChanged -= OnPlayerSwarmGroupSizeChanged;

		GUIController.OnShowInGameUI -= HandleOnShowInGameUI;

		// Non-player indicators go first so their id list gets cleared; the second call then
		// destroys whatever is left, player indicators included.
		DestroyNonPlayerIndicators();
		DestroyAllSwarmIndicators();
	}

	private void HandleOnFocusOnDeathPosition(bool focusOn)
	{
		// Hides every indicator at once through the canvas group, whatever focusOn is;
		// HandleOnShowInGameUI brings them back.
		canvasGroup.alpha = 0;
	}

	private void HandleOnShowInGameUI(bool afterRespawn)
	{
		canvasGroup.alpha = 1;
	}

	void OnDestory()
	{
		Instance = null;
	}

	/// <summary>
	/// Caches the reference resolution, the canvas centre and the current screen size. Any missing
	/// object or component logs an error and returns early, leaving the earlier values in place.
	/// </summary>
	void SetScreenDimensions()
	{
		if(gameUiCanvasGo == null)
		{
			gameUiCanvasGo = GameObject.Find("GameUICanvas");
		}

		if(gameUiCanvasGo == null)
		{
			Debug.LogError("Error getting canvas dimensions: 'GameUICanvas'-GameObject not found!");
			return;
		}


		Canvas gameUiCanvas = gameUiCanvasGo.GetComponent<Canvas>();
		if(gameUiCanvas == null)
		{
			Debug.LogError("Error getting canvas dimensions: Canvas-Component on 'GameUICanvas' not found!");
			return;
		}


		CanvasScaler canvasScaler = gameUiCanvasGo.GetComponent<CanvasScaler>();
		if(canvasScaler == null)
		{
			Debug.LogError("Error getting canvas ReferenceResolution: CanvasScaler-Component on 'GameUICanvas' not found!");
			return;
		}


		referenceResolution = canvasScaler.referenceResolution;

		screenCenter = new Vector2(gameUiCanvas.pixelRect.width / 2, gameUiCanvas.pixelRect.height / 2);

		prevScreenHeight = Screen.height;
		prevScreenWidth = Screen.width; 
	}


	void Update()
	{
		// Screen centre in pixels, with the camera's orthographic size as the depth passed to
		// ScreenToWorldPoint. Without a camera the raw pixel values are kept.
		screenCenterWorldPos = screenCenter;
		if (mainCamera != null) {
			screenCenterWorldPos.z = mainCamera.orthographicSize;
			screenCenterWorldPos = mainCamera.ScreenToWorldPoint(screenCenterWorldPos);
		}
	}


	/// <summary>
	/// Re-reads the canvas values when the screen size differs from the one SetScreenDimensions
	/// stored.
	/// </summary>
	void CheckScreenDimensionChanged()
	{
		if(Screen.height != prevScreenHeight || Screen.width != prevScreenWidth)
		{
			SetScreenDimensions();
		}

	}

	bool IsOwnGroup(int groupId) {
		// With no SwarmGroupController every group counts as own, so all reports and size events
		// are ignored.
		if (SwarmGroupController.Instance == null) return true;

		return groupId == SwarmGroupController.Instance.GetGroupId();
	}

	void OnPlayerSwarmGroupSizeChanged(int groupId, int newAmount, Color color)
	{
		if (IsOwnGroup(groupId)) return;
		RegisterOrUpdatePlayer(groupId, newAmount, color, IndicatorType.Army);
	}

	/// <summary>
	/// Does nothing while the controller is inactive or the game is not running.
	/// </summary>
	void RegisterOrUpdatePlayer(int groupId, int newAmount, Color color, IndicatorType indicatorType)
	{
		if (!gameObject.activeInHierarchy) return;
		if ((TimeController.Instance != null && !TimeController.Instance.IsGameRunning)) return;

		UpdateSwarmIndicatorVisual(groupId, newAmount, color, indicatorType);
	}

	void UpdateSwarmIndicatorVisual(int groupId, int newBoidCount, Color color, IndicatorType indicatorType)
	{
		// Creates the indicator if the group has none yet. The second argument says whether the
		// reported count is above the player's own boid count.
		GetSwarmIndicator(groupId, indicatorType, out currentIndicator);
		if (currentIndicator != null)
			currentIndicator.UpdateIndicatorStrength(newBoidCount, newBoidCount > SwarmGroupController.Instance.GetGroupBoidCount());
	}

	/// <summary>
	/// True when balancing hides smaller players and the player's group is stronger than the
	/// reported one; a swarm scan or ShowAllIndicators turns this off.
	/// </summary>
	bool GetHideSmallerSwarms(float groupStrength) {
		if (IsEveryArmyShown())
			return false;

		return Balancing.Instance.HideIndicatorOfSmallerPlayers && 
			SwarmGroupController.Instance.GetGroupStrength() > groupStrength;
	}

	/// <summary>
	/// Base distance from balancing times the size factor; e.g. 100 with a factor of 1.5 gives 150.
	/// </summary>
	float GetMaxIndicatorDisplayDistance(float armyDetectionScaleBySize) {
		if (IsEveryArmyShown())
			return INF_INDICATOR_DIST;

		return Balancing.Instance.MaxIndiciatorDisplayDistance * armyDetectionScaleBySize;
	}

	/// <summary>
	/// Each filter that fails deactivates the group's indicator and returns, so only a target that
	/// passes all of them is shown. With debugEnabled, the filter that stopped a target is
	/// recorded.
	/// </summary>
	public void NewSwarmPositionReported(int groupId, IndicatorType indicatorType, Vector3 swarmWorldPos, int boidCount, bool isHiddenInTrees, int groupStrength)
	{
		if (IsOwnGroup(groupId)) return;
		if (!gameObject.activeInHierarchy) return;
		if ((TimeController.Instance != null && !TimeController.Instance.IsGameRunning)) return;
	

		// Setting y to the screen centre's height measures distance on the ground plane only, so
		// camera height doesn't add to it.
		swarmWorldPos.y = screenCenterWorldPos.y;
		distToScreenCenter = Vector3.Distance(screenCenterWorldPos, swarmWorldPos);

		if (debugEnabled) {
			if (armyDebugState == null) armyDebugState = new ArmyDebugState();
			else armyDebugState.Clear();
			armyDebugState.Distance = distToScreenCenter;
			armyDebugState.WorldPos = swarmWorldPos;
		}
		
		// Determine army detection scale factor by boid count ratio
		float armyDetectionScaleBySize = Helpers.FXLinear(
				boidCount, 1.0f, Balancing.Instance.MaxBoidAmount, 
				1.0f, Balancing.Instance.IndicatorArmySizeRelativDetectionScale, true
		);
	
		
		// Special case: Runestone is not shown if player does not need more energy
		if (indicatorType == IndicatorType.RuneStone && SwarmGroupController.Instance.CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyNeededToLeaveNoEnergyState)
		{
			// Checked before distance, so a rune stone stays hidden whenever the player has more
			// energy than needed, near or far.
			DisableSwarmInidicator(groupId);
			return;
		}

		// The limit grows with the size factor above and is infinite while every army is shown.
		if(distToScreenCenter >= GetMaxIndicatorDisplayDistance(armyDetectionScaleBySize))
		{
			DisableSwarmInidicator(groupId);
			if (debugEnabled) {
				armyDebugState.VisibilityState = ArmyDebugState.ArmyDebugVisibilityStates.OutOfRange;
				SetArmyDebugState(groupId, armyDebugState);
			}
			return;
		}


		// Hide if smaller player hiding (via skill mechanics)
		if (GetHideSmallerSwarms(groupStrength)) {
			if (debugEnabled) {
				armyDebugState.VisibilityState = ArmyDebugState.ArmyDebugVisibilityStates.HiddenForSize;
				SetArmyDebugState(groupId, armyDebugState);
			}
			DisableSwarmInidicator(groupId);
			return;
		}


		// Convert WorldPos to ScreenPos
		otherSwarmViewportPoint = mainCamera.WorldToViewportPoint(swarmWorldPos);
		// Viewport coordinates run 0..1 across the camera view, so scaling by the reference
		// resolution gives canvas units; e.g. viewport (1.2, 0.5) at 1920x1080 is (2304, 540),
		// right of the screen.
		swarmScreenPointUi = GetScreenFromViewportPoint(otherSwarmViewportPoint);
		if (debugEnabled)
			armyDebugState.ScreenPos = swarmScreenPointUi;

		// Hide if army is on screen
		if (WithinCameraArea(swarmScreenPointUi))
		{
			// A target inside the inset rectangle is visible itself and needs no indicator.
			DisableSwarmInidicator(groupId);
			if (debugEnabled) {
				armyDebugState.VisibilityState = ArmyDebugState.ArmyDebugVisibilityStates.OnScreen;
				SetArmyDebugState(groupId, armyDebugState);
			}
			return;
		}

		// Hide if army is in favourite tree
		if (IsTrulyHiddenInTrees(isHiddenInTrees))
		{
			// Trees hide a target only once it is off screen.
			DisableSwarmInidicator(groupId);
			if (debugEnabled) {
				armyDebugState.VisibilityState = ArmyDebugState.ArmyDebugVisibilityStates.HiddenInTrees;
				SetArmyDebugState(groupId, armyDebugState);
			}
			return;
		}

		// Determine on which side of the screen the indicator should be
		offScreenTargerDirection = GetOffscreenTargetDirection(swarmScreenPointUi);
		// E.g. (2304, 540) gives Right and then becomes (1870, 540) at scale 1.
		ClampScreenPosition(ref swarmScreenPointUi);

		if (debugEnabled) {
			armyDebugState.VisibilityState = ArmyDebugState.ArmyDebugVisibilityStates.InRange;
			SetArmyDebugState(groupId, armyDebugState);
		}

		// Update swarm indicator visual 
		UpdateSwarmIndicator(groupId, indicatorType, armyDetectionScaleBySize, distToScreenCenter, offScreenTargerDirection);
	}


	/// <summary>
	/// Hidden only when the report says so and no scan or ShowAllIndicators is active.
	/// </summary>
	bool IsTrulyHiddenInTrees(bool isHiddenInTrees) {
		// !Important: Paper effect forces other swarms to hide in trees
		if (!isHiddenInTrees) return false;

		// Scan can over-write this behaviour
		if (IsEveryArmyShown())
			return false;

		return true;
	}

	/// <summary>
	/// Shows the indicators of all armies, whatever their distance, size or trees, until called
	/// with false.
	/// </summary>
	public void ShowAllIndicators(bool show)
	{
		showAllIndicators = show;
	}

	bool IsEveryArmyShown() {
		return showAllIndicators || (BuffController.Instance != null && BuffController.Instance.HasSwarmScanActive);
	}

	/// <summary>
	/// The first record for a group is stored as a copy; later records overwrite that copy's
	/// fields.
	/// </summary>
	void SetArmyDebugState(int groupId, ArmyDebugState newState) {
		if (!debugEnabled) return;

		if (!armyVisibilityStates.ContainsKey(groupId)) {
			armyVisibilityStates.Add(groupId, new ArmyDebugState(newState));
		}
		else {
			var state = armyVisibilityStates[groupId];
			state.VisibilityState = newState.VisibilityState;
			state.Distance = newState.Distance;
			state.WorldPos = newState.WorldPos;
			state.ScreenPos = newState.ScreenPos;
			armyVisibilityStates[groupId] = state;
		}
	}

	void RemoveArmyDebugState(int groupId) {
		if (armyVisibilityStates.ContainsKey(groupId)) 
			armyVisibilityStates.Remove(groupId);
	}


	/// <summary>
	/// Corners are tested before single sides, because a corner point also passes both of its side
	/// tests; e.g. (2000, 1100) at 1920x1080 with the fallback top bound is TopRight, not Top.
	/// </summary>
	TargetDirection GetOffscreenTargetDirection(Vector2 offscreenTargetPos)
	{	
		if(IsTopRight(offscreenTargetPos))
		{
			return TargetDirection.TopRight;
		}
		
		if(IsBottomRight(offscreenTargetPos))
		{
			return TargetDirection.BottomRight;
		}
		
		if(IsBottomLeft(offscreenTargetPos))
		{
			return TargetDirection.BottomLeft;
		}
		
		if(IsTopLeft(offscreenTargetPos))
		{
			return TargetDirection.TopLeft;
		}
		
		if(IsTop(offscreenTargetPos))
		{
			return TargetDirection.Top;
		}
		
		if(IsRight(offscreenTargetPos))
		{
			return TargetDirection.Right;
		}
		
		if(IsBottom(offscreenTargetPos))
		{
			return TargetDirection.Bottom;
		}
		
		if(IsLeft(offscreenTargetPos))	
		{
			return TargetDirection.Left;
		}
		
		return TargetDirection.None;
	}



	bool IsTop(Vector2 offscreenTargetPos)
	{
		// The top edge uses GetUperScreenBound rather than the reference height, so a
		// TopBorderHelper child can move it.
		return offscreenTargetPos.y > GetUperScreenBound();
	}
	
	bool IsTopRight(Vector2 offscreenTargetPos)
	{
		return IsTop(offscreenTargetPos) && IsRight(offscreenTargetPos);
	}
	
	bool IsRight(Vector2 offscreenTargetPos)
	{
		return offscreenTargetPos.x > referenceResolution.x - GetBorderOffset();
	}
	
	bool IsBottomRight(Vector2 offscreenTargetPos)
	{
		return IsBottom(offscreenTargetPos) && IsRight(offscreenTargetPos);	
	}
	
	bool IsBottom(Vector2 offscreenTargetPos)
	{
		return offscreenTargetPos.y < GetBorderOffset();	
	}
	
	bool IsBottomLeft(Vector2 offscreenTargetPos)
	{
		return IsBottom(offscreenTargetPos) && IsLeft(offscreenTargetPos);		
	}
	
	bool IsLeft(Vector2 offscreenTargetPos)
	{
		return offscreenTargetPos.x < GetBorderOffset();
	}
	
	bool IsTopLeft(Vector2 offscreenTargetPos)
	{
		return IsTop(offscreenTargetPos) && IsLeft(offscreenTargetPos);		
	}

	/// <summary>
	/// BorderOffset times the last IndicatorScaleFactor when adjustPositionToScale is set, e.g. 50
	/// × 1.4 = 70; plain 50 otherwise.
	/// </summary>
	float GetBorderOffset() {
		return !adjustPositionToScale ? BorderOffset : BorderOffset * IndicatorScaleFactor;
	}

	public bool IsWithingCameraBounds(Vector3 worldPosition) {
		Vector2 screenPos = GetScreenFromViewportPoint(mainCamera.WorldToViewportPoint(worldPosition));
		return IsWithingCameraBounds(screenPos);
	}

	/// <summary>
	/// Unlike WithinCameraArea, this tests the full rectangle from 0 to the reference resolution,
	/// edges included, with no border band.
	/// </summary>
	public bool IsWithingCameraBounds(Vector2 screenPosition) {
		return screenPosition.x >= 0f &&
			screenPosition.x <= referenceResolution.x &&
			screenPosition.y >= 0f &&
			screenPosition.y <= referenceResolution.y;
	}

	/// <summary>
	/// Strict inequalities: a point exactly on the band edge counts as outside.
	/// </summary>
	bool WithinCameraArea(Vector3 screenPos)
	{
		return screenPos.x > GetBorderOffset() &&
			   screenPos.x < referenceResolution.x - GetBorderOffset() && 
		       screenPos.y > GetBorderOffset() &&
		       screenPos.y < referenceResolution.y - GetBorderOffset();
	}
	
	Vector2 GetScreenFromViewportPoint(Vector2 viewPortpoint)
	{
		return new Vector2
		{ 
				x = viewPortpoint.x * referenceResolution.x , 
				y = viewPortpoint.y * referenceResolution.y
		};
	}
	
	/// <summary>
	/// Pins each axis that lies beyond a bound onto that bound, so a corner point is clamped on
	/// both axes.
	/// </summary>
	void ClampScreenPosition(ref Vector2 screenPos)
	{		
		if(IsTop(screenPos))
		{
			screenPos.y = GetUperScreenBound();
		}
		
		if(IsBottom(screenPos))
		{
			screenPos.y = GetBorderOffset();			
		}
		
		if(IsLeft(screenPos))
		{
			screenPos.x = GetBorderOffset();
		}
		
		if(IsRight(screenPos))
		{
			screenPos.x = referenceResolution.x - GetBorderOffset();
		}
	}
	
	/// <summary>
	/// Returns the TopBorderHelper child's local y minus the border offset, finding the child by
	/// name on first use. Without it, returns the reference height minus the offset and warns once.
	/// </summary>
	float GetUperScreenBound()
	{
		if(topBorderHelper == null)
		{
			topBorderHelper = this.transform.FindChild("TopBorderHelper");
		}
		
		if(topBorderHelper)
		{			
			return(topBorderHelper.localPosition.y - GetBorderOffset());
		}
		else
		{
			if(!errorShown)
			{
				DebugController.LogWarning("Error: unable to find TopBorderHelper, Indicators on Screen resolutions != FullHD will be wrong!");	
				errorShown = true;
			}
			return referenceResolution.y - GetBorderOffset();
		}
	}


	/// <summary>
	/// indicator is null only when creation failed.
	/// </summary>
	void GetSwarmIndicator(int groupId, IndicatorType indicatorType, out SwarmIndicator indicator)
	{
		if(swarmIndicators.ContainsKey(groupId))
			indicator = swarmIndicators[groupId];
		else
			CreateNewSwarmIndicator(groupId, indicatorType, out indicator);
	}


	/// <summary>
	/// New indicators are parented under Instance's transform; Instance becomes this controller if
	/// it is null.
	/// </summary>
	Transform GetTransform() {
		if (Instance == null) {
			Instance = this;
		}
		return Instance.transform;
	}

	/// <summary>
	/// Instantiates the prefab for the type and registers it under groupId. Every failure logs a
	/// warning and leaves the out value null, without registering anything.
	/// </summary>
	void CreateNewSwarmIndicator(int groupId, IndicatorType indicatorType, out SwarmIndicator newSwarmIndicator)
	{
		GameObject indicatorPrefab;

		if (indicatorType == IndicatorType.Army) {
			indicatorPrefab = swarmIndicatorPrefab;
		}
		else if (indicatorType == IndicatorType.RuneStone) {
			indicatorPrefab = energyCrystalIndicatorPrefab;
		}
		else if (indicatorType == IndicatorType.Treasure) {
			indicatorPrefab = treasureIndicator;
		}
		else {
			DebugController.LogWarning("Unknown IndiciatorType." + indicatorType + ", unable to find prefab!");
			newSwarmIndicator = null;
			return;
		}

		if (indicatorPrefab != null) 
		{
			GameObject temp = GameObject.Instantiate(indicatorPrefab) as GameObject;

			if(!temp) 
			{
				DebugController.LogWarning("Instantiated prefab for Indicator of type " + indicatorType + " is null!");
				newSwarmIndicator = null;
				return;
			}

			newSwarmIndicator = temp.GetComponent<SwarmIndicator>();

			if(newSwarmIndicator == null)
			{
				DebugController.LogWarning("SwarmIndicator-Prefab of type " + indicatorType + " has no 'SwarmIndicator'-Component!");
				return;
			}

			newSwarmIndicator.transform.SetParent(GetTransform());
			// Local scale and rotation are reset after parenting so the parent's transform doesn't
			// carry into them.
			newSwarmIndicator.transform.localScale = Vector3.one;
			// set position far off screen to prevent being shown when instantiated
			newSwarmIndicator.transform.localPosition = Vector2.one * 5000;
			newSwarmIndicator.transform.localEulerAngles = Vector3.zero;

			// Only reached after GetSwarmIndicator found no entry, so the key is new and Add does
			// not throw.
			swarmIndicators.Add(groupId, newSwarmIndicator);
		}
		else
		{
			DebugController.LogWarning("Unable to create SwarmIndicator, prefab is null!");
			newSwarmIndicator = null;
		}		
	}
	
	/// <summary>
	/// Expects swarmScreenPointUi to hold the clamped point from NewSwarmPositionReported.
	/// </summary>
	void UpdateSwarmIndicator(int groupId, IndicatorType indicatorType, float armyDetectionScaleBySize, float distance, TargetDirection direction)
	{
		GetSwarmIndicator(groupId, indicatorType, out currentIndicator);
		if(currentIndicator == null)
			return;


		// Passes distance with the range 25 to the size-scaled maximum display distance, and
		// IndicatorMaxScale then IndicatorMinScale as the output range.
		IndicatorScaleFactor = Helpers.FXLinear(
				distance, 
				25.0f, 
				Balancing.Instance.MaxIndiciatorDisplayDistance * armyDetectionScaleBySize,
				Balancing.Instance.IndicatorMaxScale,
				Balancing.Instance.IndicatorMinScale,
				true
		);

		// disallow lerp on first show
		if (!currentIndicator.gameObject.activeSelf) {
			currentIndicator.gameObject.SetActive(true);
			currentIndicator.SetScreenPosition(swarmScreenPointUi, true);
		}
		else {
			currentIndicator.SetScreenPosition(swarmScreenPointUi, false);
		}

		currentIndicator.transform.localScale = Vector3.one * IndicatorScaleFactor;

		currentIndicator.UpdateIndicatorDirection(direction);
	}

	/// <summary>
	/// Destroys the object and drops both the indicator entry and any debug record; unknown ids are
	/// ignored.
	/// </summary>
	public void RemoveSwarmInidicator(int groupId)
	{
		if (swarmIndicators != null && swarmIndicators.ContainsKey(groupId)) {
			SwarmIndicator indicator = swarmIndicators[groupId];
			if (indicator != null)
				Destroy(indicator.gameObject);
			swarmIndicators.Remove(groupId);
		}

		RemoveArmyDebugState(groupId);
	}

	/// <summary>
	/// Only deactivates the indicator. The entry stays for reuse, and being inactive makes the next
	/// UpdateSwarmIndicator place it without lerp.
	/// </summary>
	public void DisableSwarmInidicator(int groupId)
	{
		if (swarmIndicators.ContainsKey (groupId) && swarmIndicators[groupId].gameObject.activeInHierarchy) {
			swarmIndicators [groupId].gameObject.SetActive (false);
		}
	}

	#region Non Player Indicators

	public static int GetUniqueNonPlayerIdForIndicator() {
		lastAssignedUniqueNonPlayerId--;
		nonPlayerIndicatorIds.Add(lastAssignedUniqueNonPlayerId);
		return lastAssignedUniqueNonPlayerId;
	}

	/// <summary>
	/// Removes the indicator of every id handed out, then forgets the ids; ids with no indicator
	/// are skipped by RemoveSwarmInidicator.
	/// </summary>
	void DestroyNonPlayerIndicators() {
		foreach (int id in nonPlayerIndicatorIds) {
			RemoveSwarmInidicator(id);
		}
		nonPlayerIndicatorIds.Clear();
	}

	void DestroyAllSwarmIndicators() {
		// Keys are copied first because RemoveSwarmInidicator removes entries, and changing a
		// Dictionary while enumerating it throws.
		var keys = swarmIndicators.Keys.ToList();
		foreach (int id in keys) {
			RemoveSwarmInidicator(id);
		}
		swarmIndicators.Clear();
	}

	#endregion Non Player Indicators
}
