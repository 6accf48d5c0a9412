/*
 * Drives the hex-map camera: it pans the map while a drag is in progress, springs it back to where
 * the drag began, and tweens field of view, rotation and position with DOTween for tile focus,
 * battle entry, result screens and the enemy-reveal sequence. OnEnable subscribes to UI, grid and
 * world-map events, and OnDisable removes the same handlers. OnDrag records the drag state,
 * LateUpdate applies the movement each frame, and ResetDragging with ResetCameraPosition returns
 * the camera afterwards. The flags isLocked, isReturning and IsShowEnemyAnimationInProgress gate
 * which of these paths may move the camera at any moment.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class HexMapCamera : MonoBehaviour
{
    // Events
    public delegate void OnZoomBackToMapAfterNextPlayerFoundHandler();
    /// <summary>
    /// Raised by ZoomBackToMapAfterNextPlayerFound after its start delay, 1.5 seconds before the
    /// camera begins zooming back in.
    /// </summary>
    public static event OnZoomBackToMapAfterNextPlayerFoundHandler OnZoomBackToMapAfterNextPlayerFound;

    public delegate void OnHexmapDragStartedHandler();
    /// <summary>
    /// Raised when a drag gesture begins and passes every input guard in OnDrag.
    /// </summary>
    public static event OnHexmapDragStartedHandler OnHexmapDragStarted;

    public delegate void OnHexmapDragFinishedHandler();
    /// <summary>
    /// Raised only once the return tween after a drag has finished, not when the finger lifts.
    /// </summary>
    public static event OnHexmapDragFinishedHandler OnHexmapDragFinished;

    // Constants
    private const float positionCorrectionOffset = 0.2f;

    // Static Fields
    public static HexMapCamera Instance;

    // Fields
    public bool IsShowEnemyAnimationInProgress = true;

    [SerializeField]
    private float cameraFocusFactor = 1f;

    [SerializeField]
    private Vector2 zoomCap;

    // Drag and drop
    private bool isZoom;
    /// <summary>
    /// True from an accepted drag start until the gesture ends; LateUpdate pans only while it is
    /// set.
    /// </summary>
    private bool isDrag;
    /// <summary>
    /// Set on drag start and cleared in ResetDragging, so WasDragActive reports a drag that has not
    /// yet been released.
    /// </summary>
    private bool wasDragging;

    // Deltas
    private float zoomDelta;
    /// <summary>
    /// Reset to 2 at every drag start and multiplied by 0.95 each LateUpdate, so after 10 frames it
    /// is about 2 × 0.95^10 ≈ 1.2 and pans damp out over a long drag.
    /// </summary>
    private float momentum;
    private float zoomMomentum;

    /// <summary>
    /// Gesture delta divided by 75; a 150-pixel move gives 2 units, which times momentum 2 shifts
    /// the camera 4 units that frame.
    /// </summary>
    private Vector2 moveDelta;

    private bool isSelected;

    [SerializeField]
    private Vector3 camMinBounce;
    [SerializeField]
    private Vector3 camMaxBounce;

    /// <summary>
    /// Set by SetLockInput and recomputed on every screen change; while true, drags are ignored and
    /// LateUpdate does nothing.
    /// </summary>
    [SerializeField]
    private bool isLocked;

    private Camera myCamera;

    // Shake
    private bool isShakeActive;
    // Focus

    private Tweener focusTweenerX;
    /// <summary>
    /// Kept, together with the X tweener, so KillTweens can stop a focus pan when a drag or a new
    /// focus starts.
    /// </summary>
    private Tweener focusTweenerZ;

    private IEnumerator focusOnPositionTask;

    // Touchdata
    private PlayerData currentPlayerData;

    /// <summary>
    /// Taken from the same GameObject in Awake; OnEnable and OnDisable attach and detach OnDrag on
    /// it.
    /// </summary>
    private DragRecognizer dragRecognizer;

    /// <summary>
    /// True from ResetDragging until the 0.3-second return tween ends; blocks new drags and
    /// LateUpdate panning meanwhile.
    /// </summary>
    private bool isReturning;
    /// <summary>
    /// World position captured at drag start; ResetCameraPosition tweens back to it.
    /// </summary>
    private Vector3 dragStartPosition;

    // Resultpanel
    private Vector3 zoomBackPosition;

    // Static Properties
    public static Camera Camera { get; private set; }

    [ContextMenu("Shake")]
    public void Shake()
    {
        // A second call during a running punch is ignored; ResetShake clears the flag when the
        // punch completes.
        if (isShakeActive)
        {
            return;
        }
        isShakeActive = true;
        AudioLocator.GetAudio().PlaySound(SoundId.Drums);
        // Punches the position 1.5 units on X and Z over 1 second, leaving height unchanged.
        transform.DOPunchPosition(new Vector3(1.5f, 0f, 1.5f), 1f).OnComplete(ResetShake);
    }

    public bool WasDragActive()
    {
        return wasDragging;
    }

    public void FocusCameraOnTile(HexMapTile hexMapTile)
    {
        if (hexMapTile != null)
        {
            // At tutorial step 6, focusing a tile runs the zoom-back sequence at once instead of
            // the normal zoom and pan.
            if (TutorialController.Instance.CurrentTutorialStep == 6)
            {
                StartCoroutine(ZoomBackToMapAfterNextPlayerFound(0f));
            }
            else
            {
                ZoomIn(1.5f);
                // Runs in parallel with the zoom; FocusOnPosition does nothing while
                // IsShowEnemyAnimationInProgress is set, so only the zoom may happen.
                FocusOnPosition(hexMapTile.transform.position, 0.5f);
            }
        }
    }

    public void ZoomIn(float timeToZoom)
    {
        // The zoom-in sound plays only while the world-map animation is flagged active.
        if (WorldMapController.Instance.IsWorldMapAnimationActive)
        {
            AudioLocator.GetAudio().PlaySound(SoundId.HexZoomIn);
        }

        // Field of view 45, pitch 50 and local height 20 share duration and ease, so the three
        // tweens land together.
        myCamera.DOFieldOfView(45, timeToZoom).SetEase(Ease.InOutQuint);
        myCamera.transform.DORotate(new Vector3(50, 0, 0), timeToZoom).SetEase(Ease.InOutQuint);
        myCamera.transform.DOLocalMoveY(20, timeToZoom).SetEase(Ease.InOutQuint);
    }

    public void SimulateZoomIntoBattleAtResultLoop()
    {
        // The result-loop flag skips the sounds, and passing false means no battle is started
        // afterwards.
        StartCoroutine(ZoomToHexTile(false, true));
    }

    public bool IsDragActive()
    {
        // The return phase counts as dragging, so callers see the camera busy until it has sprung
        // back.
        return isDrag || isReturning;
    }

    public void SetLockInput(bool locked)
    {
        isLocked = locked;
    }

    private void Awake()
    {
        myCamera = GetComponent<Camera>();
        dragRecognizer = GetComponent<DragRecognizer>();
        // Whichever instance ran Awake last becomes the static Instance.
        Instance = this;
    }

    private void OnEnable()
    {
        // Clears drag flags on every enable so a return interrupted before this enable cannot
        // leave isReturning stuck and block all later drags.
        wasDragging = false;
        isDrag = false;
        isReturning = false;

        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        HexGridBehaviour.OnHexMapTileSelected += FocusOnSelectedHex;
        GuiMainscreen.OnIntoBattleAnimationStart += HandleOnIntoBattleAnimationStart;
        HexGridBehaviour.OnHexMapConquerAndSelectionFinished += HandleOnHexMapConquerAndSelectionFinished;
        GuiMapResult.OnGameHasCorrectFinished += HandleOnGameHasCorrectFinished;
        WorldMapController.OnWorldMapAnimationStateChanged += HandleOnWorldMapAnimationStateChanged;
        WorldMapController.OnSetConquerResult += HandleOnSetConquerResult;

        dragRecognizer.OnGesture += OnDrag;
        // Applies the current screen immediately so lock state and field of view are correct
        // without waiting for a change event.
        HandleOnGameScreenChanged(MainUIController.Instance.CurrentGameScreen);

        if (TutorialController.Instance.IsInTutorial)
        {
            IsShowEnemyAnimationInProgress = false;
        }
    }

    private void OnDisable()
    {
        // Removes exactly the handlers OnEnable added; the static events would otherwise keep
        // calling a disabled camera.
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        HexGridBehaviour.OnHexMapTileSelected -= FocusOnSelectedHex;
        GuiMainscreen.OnIntoBattleAnimationStart -= HandleOnIntoBattleAnimationStart;
        HexGridBehaviour.OnHexMapConquerAndSelectionFinished -= HandleOnHexMapConquerAndSelectionFinished;
        GuiMapResult.OnGameHasCorrectFinished -= HandleOnGameHasCorrectFinished;
        WorldMapController.OnWorldMapAnimationStateChanged -= HandleOnWorldMapAnimationStateChanged;
        WorldMapController.OnSetConquerResult -= HandleOnSetConquerResult;

        dragRecognizer.OnGesture -= OnDrag;
    }

    // Event Handlers
    private void HandleOnGameHasCorrectFinished(bool isSuccessful)
    {
        if (isSuccessful)
        {
            // Stored for TransformBackAfterConquerAnimation; from local (0, 20, -10) the tween
            // below heads for (3, 9, -4) with a tilted rotation.
            zoomBackPosition = transform.localPosition;

            myCamera.DOFieldOfView(45, 1.5f).SetEase(Ease.InOutQuint);
            myCamera.transform.DORotate(new Vector3(41, 343, 356), 1.5f).SetEase(Ease.InOutQuint);
            myCamera.transform.DOLocalMove(new Vector3(transform.localPosition.x + 3, transform.localPosition.y - 11, transform.localPosition.z + 6), 1.5f).SetEase(Ease.InOutQuint);
        }
        else
        {
            ZoomIn(1.5f);
        }
    }

    private void HandleOnWorldMapAnimationStateChanged(bool isActive)
    {
        // Only the switch to inactive clears IsShowEnemyAnimationInProgress; becoming active
        // leaves it as is.
        if (isActive)
        {
            return;
        }
        IsShowEnemyAnimationInProgress = false;
    }

    private void HandleOnHexMapConquerAndSelectionFinished()
    {
        // Tutorial steps 6 and 7 skip this sequence entirely.
        if (TutorialController.Instance.CurrentTutorialStep == 6 || TutorialController.Instance.CurrentTutorialStep == 7)
        {
            return;
        }

        if (!IsShowEnemyAnimationInProgress)
        {
            return;
        }

        // Field of view at or below 45, the ZoomIn value, triggers the 3.5-second pull out to
        // field of view 100, pitch 80 and local (0, 60, -26).
        bool isAlreadyZoomedOut = myCamera.fieldOfView <= 45;
        if (isAlreadyZoomedOut)
        {
            AudioLocator.GetAudio().PlayDelayedSound(SoundId.HeXZoomOut, 0f);
            // Stops tweens targeting the Camera component, such as a running field-of-view tween,
            // so the new one does not fight it.
            myCamera.DOKill(false);
            myCamera.DOFieldOfView(100, 3.5f).SetEase(Ease.InOutQuint);
            myCamera.transform.DORotate(new Vector3(80, 0, 0), 3.5f).SetEase(Ease.InOutQuint);
            myCamera.transform.DOLocalMove(new Vector3(0, 60, -26), 3.5f).SetEase(Ease.InOutQuint);
        }

        // Rank 1 or better zooms back at once; otherwise the delay is 7 or 9 seconds when the
        // pull-out ran, 7.5 or 9.5 when it did not, the shorter pair applying after app start.
        if (WorldMapController.Instance.GetCurrentHighscoreRank() <= 1)
        {
            StartCoroutine(ZoomBackToMapAfterNextPlayerFound(0f));
        }
        else
        {
            if (MainUIController.Instance.IsAfterAppStart())
            {
                StartCoroutine(ZoomBackToMapAfterNextPlayerFound(isAlreadyZoomedOut ? 7f : 7.5f));
            }
            else
            {
                StartCoroutine(ZoomBackToMapAfterNextPlayerFound(isAlreadyZoomedOut ? 9f : 9.5f));
            }
        }
    }

    private void HandleOnSetConquerResult(List<HexMapTile> conqueredHexMapTiles, bool playerIsWinner)
    {
        // Winners wait 3 seconds before the camera returns, others 1 second.
        TransformBackAfterConquerAnimation(playerIsWinner ? 3f : 1f);
    }

    /// <summary>
    /// Returns to pitch 50 and zoomBackPosition, which is written only on a successful game finish.
    /// </summary>
    private void TransformBackAfterConquerAnimation(float delay)
    {
        myCamera.transform.DORotate(new Vector3(50, 0, 0), 1f).SetEase(Ease.InOutQuint).SetDelay(delay);
        myCamera.transform.DOLocalMove(zoomBackPosition, 1f).SetEase(Ease.InOutQuint).SetDelay(delay);
    }

    private void FocusOnPosition(Vector3 pos, float moveToTimeInSeconds)
    {
        // While the enemy-reveal animation runs, focus requests are dropped rather than queued.
        if (IsShowEnemyAnimationInProgress)
        {
            return;
        }

        // Stops any earlier focus pan so two X or Z tweens never run at once.
        KillTweens();

        float focusPosX = pos.x;
        float focusPosZ = pos.z;

        focusTweenerX = transform.DOMoveX(focusPosX, moveToTimeInSeconds).SetEase(Ease.InOutQuint);
        // The camera ends 17 units short of the target on Z; a tile at (4, 0, 10) puts the camera
        // at X 4, Z -7, with height untouched.
        focusTweenerZ = transform.DOMoveZ(focusPosZ - 17, moveToTimeInSeconds).SetEase(Ease.InOutQuint);
    }

    private IEnumerator ZoomBackToMapAfterNextPlayerFound(float delay)
    {
        // Waits the caller's delay, raises the event, then waits 1.5 seconds more before moving.
        yield return new WaitForSeconds(delay);
        if (OnZoomBackToMapAfterNextPlayerFound != null)
        {
            OnZoomBackToMapAfterNextPlayerFound();
        }

        yield return new WaitForSeconds(1.5f);

        // Clears pending field-of-view tweens such as the 3.5-second pull-out before zooming back
        // in.
        myCamera.DOKill(false);
        ZoomIn(3.5f);
        HexMapTile selectedHexMapTile = WorldMapController.Instance.GetHexGridBehaviour().GetSelectedHexMapTile(false);

        // In tutorial step 6 the tutorial's enemy tile replaces the grid selection.
        if (TutorialController.Instance.CurrentTutorialStep == 6)
        {
            selectedHexMapTile = TutorialController.Instance.TutorialEnemyTile;
        }

        // Must be cleared before focusing, because FocusOnPosition returns early while it is set.
        IsShowEnemyAnimationInProgress = false;
        FocusOnSelectedHex(selectedHexMapTile, true, 3.5f);
        // Four seconds covers the 3.5-second zoom and pan before the world-map animation is marked
        // finished.
        Invoke("FinishZoomBackToMapAfterNextPlayerFound", 4f);
    }

    private void FinishZoomBackToMapAfterNextPlayerFound()
    {
        // Clearing this flag lets OnDrag accept drags again.
        WorldMapController.Instance.IsWorldMapAnimationActive = false;
    }

    /// <summary>
    /// Handler for the grid's tile-selected event; pans over the fixed 0.5 seconds.
    /// </summary>
    private void FocusOnSelectedHex(HexMapTile hexMapTile, bool attackable)
    {
        if (hexMapTile == null || hexMapTile.transform == null)
        {
            DebugController.Log("hexMapTile was null");
            return;
        }

        FocusOnPosition(hexMapTile.transform.position, 0.5f);
    }

    /// <summary>
    /// Same as the two-argument form but with a caller-chosen pan duration, used by the zoom-back
    /// sequence.
    /// </summary>
    private void FocusOnSelectedHex(HexMapTile hexMapTile, bool attackable, float animationTimeInSeconds)
    {
        if (hexMapTile == null || hexMapTile.transform == null)
        {
            DebugController.Log("hexMapTile was null");
            return;
        }

        FocusOnPosition(hexMapTile.transform.position, animationTimeInSeconds);
    }

    //Should get called every time the Int focus changes
    private void HandleOnGameScreenChanged(GameScreen gameScreen)
    {
        // Before tutorial step 6 the field of view is forced to 45 instantly, without a tween.
        if (TutorialController.Instance.CurrentTutorialStep < 6)
        {
            myCamera.fieldOfView = 45;
        }

        if (!TutorialController.Instance.IsInTutorial)
        {
            GameScreen previousGameScreen = MainUIController.Instance.PreviousGameScreen;
            switch (gameScreen)
            {
                case GameScreen.Main:
                {
                    // Returning to Main from the hero, forge, offerwall or shop screens zooms in
                    // over 1 second.
                    if (previousGameScreen == GameScreen.Hero
                    || previousGameScreen == GameScreen.Forge
                    || previousGameScreen == GameScreen.Offerwall
                    || previousGameScreen == GameScreen.Shop)
                    {
                        ZoomIn(1f);
                    }
                    break;
                }
            }
        }

        // Every screen except Main and MapResult locks map input.
        isLocked = (gameScreen != GameScreen.Main) && (gameScreen != GameScreen.MapResult);
    }

    private void HandleOnIntoBattleAnimationStart(bool isStartGameAfterAnimation)
    {
        StartCoroutine(ZoomToHexTile(isStartGameAfterAnimation, false));
    }

    private IEnumerator ZoomToHexTile(bool isStartGameAfterAnimation, bool isResultLoop)
    {
        if (!isResultLoop)
        {
            // The jump sound starts now and the reward sound 1.5 seconds later, skipped in the
            // result loop.
            AudioLocator.GetAudio().PlayDelayedSound(SoundId.XPReward, 1.5f);
            AudioLocator.GetAudio().PlayDelayedSound(SoundId.HexJump, 0f);
        }

        yield return new WaitForSeconds(1f);
        // GoIntoBattle is called 2 seconds in, halfway through this 2-second narrowing to field of
        // view 10.
        myCamera.DOFieldOfView(10, 2);
        yield return new WaitForSeconds(1f);
        if (isStartGameAfterAnimation)
        {
            GuiMainscreen.Instance.GoIntoBattle();
        }
    }

    // Drag and drop map
    private void OnDrag(DragGesture gesture)
    {
        // Drags are ignored throughout the tutorial, over UI, while locked, during a return and
        // during world-map animations.
        if (TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        if (InputController.Instance.CheckIsOverUI() || isLocked || isReturning)
        {
            return;
        }

        if (WorldMapController.Instance.IsWorldMapAnimationActive)
        {
            return;
        }

        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            // A start is rejected while already dragging or while any iTween component exists in
            // the scene.
            if (isDrag || null != FindObjectOfType<iTween>())
            {
                return;
            }

            // Stops a focus pan so it cannot pull the camera away from the finger.
            KillTweens();

            isDrag = true;
            momentum = 2f;
            CancelInvoke("ResetDragging");
            wasDragging = true;
            dragStartPosition = myCamera.transform.position;

            if (OnHexmapDragStarted != null)
            {
                OnHexmapDragStarted();
            }
        }
        else if (gesture.Phase == ContinuousGesturePhase.Updated)
        {
            // Only the latest delta is kept; LateUpdate applies it every frame until another
            // update replaces it.
            moveDelta = gesture.DeltaMove / 75;
        }
        else if (gesture.Phase == ContinuousGesturePhase.Ended)
        {
            isDrag = false;
            // Ending a drag always starts the spring-back to the drag start position.
            ResetDragging();
        }
    }

    private void ResetDragging()
    {
        // Prevents a second return coroutine while one is running.
        if (isReturning)
        {
            return;
        }

        wasDragging = false;
        isReturning = true;
        StartCoroutine(ResetCameraPosition());
    }

    private void OnPinch(PinchGesture gesture)
    {
        if (InputController.Instance.CheckIsOverUI() || isLocked)
        {
            return;
        }

        KillTweens();

        switch (gesture.Phase)
        {
            case ContinuousGesturePhase.Started:
                zoomMomentum = 1f;
                isZoom = true;
                break;
            case ContinuousGesturePhase.Updated:
                zoomDelta = gesture.Delta;
                break;
            case ContinuousGesturePhase.Ended:
                isZoom = false;
                break;
        }
    }

    private void LateUpdate()
    {
        // Locked input and an active return both freeze manual panning.
        if (isLocked || isReturning)
        {
            return;
        }

        if (isDrag)
        {
            momentum *= 0.95f;
            SetCameraPosition();
        }
    }

    private void SetCameraZoom()
    {
        Vector3 camPos = myCamera.transform.localPosition + myCamera.transform.forward * zoomDelta / 10 * zoomMomentum;

        if (camPos.y < zoomCap.x)
            camPos.y = zoomCap.x;

        if (camPos.y > zoomCap.y)
            camPos.y = zoomCap.y;

        myCamera.transform.localPosition = camPos;
    }

    private void SetCameraPosition()
    {
        Vector3 pos = myCamera.transform.position;

        // The camera moves opposite to the gesture delta on X and Z, scaled by the decaying
        // momentum.
        pos.x -= moveDelta.x * momentum;
        pos.z -= moveDelta.y * momentum;

        myCamera.transform.position = pos;
    }

    private IEnumerator ResetCameraPosition()
    {
        if (isReturning)
        {
            // The wait matches the 0.3-second tween, so isReturning clears and the finished event
            // fires only after the camera has arrived.
            transform.DOMove(dragStartPosition, 0.3f).SetEase(Ease.OutSine);
            yield return new WaitForSeconds(0.3f);
            isReturning = false;

            if (OnHexmapDragFinished != null)
            {
                OnHexmapDragFinished();
            }
        }
    }

    private void KillTweens()
    {
        // The tweeners stay null until the first FocusOnPosition call creates them.
        if (focusTweenerX != null)
        {
            focusTweenerX.Kill();
        }

        if (focusTweenerZ != null)
        {
            focusTweenerZ.Kill();
        }
    }

    private void ResetShake()
    {
        // Called by the punch tween on completion, allowing the next Shake.
        isShakeActive = false;
    }
}
