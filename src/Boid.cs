/*
 * Runs one pooled swarm member: it keeps the member's place inside its swarm and plays its sprite
 * or Animator animation. Position flows from the swarm controller through Move, which filters out
 * inactive, delayed, Hero and non-flocking members, into SetPosition. SetPosition eases the member
 * from where it stands to the swarm centre plus CurrentLocalPosition, then parents it to the swarm
 * so it rides along. SetAnimation stores each request in LastAnimationCommand; Idle, Move,
 * RangeAttack and Fight pick a sprite array by eight-way direction and restart the Animate
 * coroutine, while other animations go to the Animator, which is switched off 1.5 s later. Init
 * and the positioning methods use myTransform, so they need Awake to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Boid : MonoBehaviour
{
    public enum BoidType
    {
        Soldier,
        Hero,
        Catapult,
        Ballista,
        Goat,
        Dragon
    }

    /// <summary>
    /// Last requested animation, kept even when SetAnimation cannot start it, so OnEnable can
    /// replay it; IsSet tells a real command apart from the default struct.
    /// </summary>
    public struct AnimationCommand
    {
        public SwarmController.SwarmAnimation SwarmAnimation;
        public Vector3 MoveToDirection;
        public bool ForceMoving;
        public bool IsSet;

        public void SetAnimationCommand(SwarmController.SwarmAnimation swarmAnimation, Vector3 moveToDirection,
            bool forceMoving = false)
        {
            SwarmAnimation = swarmAnimation;
            MoveToDirection = moveToDirection;
            ForceMoving = forceMoving;
            IsSet = true;
        }
    }

    /// <summary>
    /// Seconds between sprite frames in Animate, about 13 frames per second.
    /// </summary>
    private const float SpriteFrameRate = 0.0762f;

    public SpriteRenderer BoidSpriteRenderer;

    /// <summary>
    /// Range in seconds (x to y) of the random pause between idle loops when
    /// PlayIdleLoopOnlyEachXSeconds is on.
    /// </summary>
    public Vector2 IdleLoopWait = new Vector2(2f, 4f);

    public int Id;
    public Vector3 CurrentLocalPosition;
    public bool IsCurrentlyInBoidPool;
    public bool IsCollisionModeActive;
    public bool IsActive;
    public bool IsParented;
    public string ParentSwarmAsString;
    public bool PlayIdleLoopOnlyEachXSeconds;
    private float nextIdleLoopPlaytime;

    private bool isAnimationCircleFinished;

    /// <summary>
    /// Values for the Animator's "IndexDeath" float; Random.Range(0, 4) with int bounds excludes 4,
    /// so each of the four entries can be chosen.
    /// </summary>
    private List<float> deathAnimationVariance = new List<float>(4) {0f, 0.22f, 0.44f, 0.66f};

    private Enums.Direction movementDirection;

    private SwarmController parentSwarm;
    private SwarmController.SwarmAnimation lastAnimation;
    private Vector3 lastDirection;
    private Vector3 spawnRotation;
    private Vector3 lastPosition;
    private Vector2 vectorZeroSpeed = Vector2.zero;
    private Vector3 tempLocalPosition;
    private Vector3 targetPosition;
    private Vector3 moveToPosition;

    public BoidType CurrentBoidType;

    private bool isFlocking;
    public AnimationCommand LastAnimationCommand;
    private bool initTime;
    private float currentSwarmRadius;
    private int currentSwarmRadiusIndex;
    private Vector3 currentSwarmPosition;
    public GameObject OdinsBlessingFx;

    /// <summary>
    /// Shared by all boids; SetID hands out the next value in Awake, so Ids follow the order in
    /// which boids were created.
    /// </summary>
    private static int boidIDCounter;
    private bool outOfSwarmBounce;

    private Transform myTransform;

    /// <summary>
    /// Eased-move state for SetPosition: moveProgress runs from 0 toward 1 while isMoveInProgress
    /// is set, and moveFromPosition is where that move began.
    /// </summary>
    private float moveProgress;
    private Vector3 moveFromPosition;
    private bool isMoveInProgress;

    #region Sprites

    [SerializeField] private Sprite[] idleSprites;
    [SerializeField] private Sprite[] attackSprites;
    [SerializeField] private Sprite[] attackUpSprites;
    [SerializeField] private Sprite[] attackDownSprites;
    [SerializeField] private Sprite[] collectSprites;
    [SerializeField] private Sprite[] deathSprites;
    [SerializeField] private Sprite[] rangeAttackSprites;
    [SerializeField] private Sprite[] runningSprites;
    [SerializeField] private Sprite[] runningDownSprites;
    [SerializeField] private Sprite[] runningUpSprites;
    [SerializeField] private Sprite[] runningVerticalDownSprites;
    [SerializeField] private Sprite[] runningVerticalUpSprites;

    #endregion

    [SerializeField] private Animator animator;
    [SerializeField] private Transform boneTransform;
    [SerializeField] private Transform shadow;
    [SerializeField] private GameObject specialFx;
    [SerializeField] private Transform[] fxHelpers;

    /// <summary>
    /// Animate shows a new sprite only when currentFrame differs from prevFrame, the last frame
    /// drawn.
    /// </summary>
    private int currentFrame;
    private int prevFrame;
    private Sprite[] frames;
    private IEnumerator animateTask;

    /// <summary>
    /// Death is played at once; "DeactivateIn" is invoked by name after the delay, and it cancels
    /// any other pending Invoke before returning the boid to the pool.
    /// </summary>
    public void Kill(Vector3 swarmDirection, float deactivateBoidInSeconds)
    {
        SetAnimation(SwarmController.SwarmAnimation.BoidDeath, swarmDirection);
        Invoke("DeactivateIn", deactivateBoidInSeconds);
    }

    public void DisableAnimator()
    {
        if (animator == null)
        {
            return;
        }

        animator.enabled = false;
        if (boneTransform != null)
        {
            boneTransform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Set-up for a boid of any type; parentSwarm has to be assigned before the SetAnimation call
    /// below, which reads the swarm's current animation and direction.
    /// </summary>
    public void Init(SwarmController parent, BoidType type, Vector3 newPosition, Vector3 newLocalPosition)
    {
        SetParentSwarm(parent);
        // Spawn height is fixed at 3 whatever y is passed in.
        newPosition.y = 3f;
        CurrentBoidType = type;
        CurrentLocalPosition = newLocalPosition;

        ResetBone();

        SetAnimation(parentSwarm.GetCurrentSwarmAnimation(), parentSwarm.GetSwarmDirection());


        transform.localScale = Vector3.one;

        // Only Soldiers start out flocking here; Hero keeps its flag and gets a zero offset, so
        // its target is the swarm centre itself.
        switch (CurrentBoidType)
        {
            case BoidType.Soldier:
                isFlocking = true;
                break;

            case BoidType.Hero:
                CurrentLocalPosition = Vector3.zero;
                break;

            case BoidType.Catapult:
            case BoidType.Ballista:
            case BoidType.Goat:
            case BoidType.Dragon:
                isFlocking = false;
                break;
        }

        // Every type except Hero snaps to newPosition, and any eased move left over from an
        // earlier life is cleared.
        if (type != BoidType.Hero)
        {
            moveToPosition = newPosition;
            myTransform.position = newPosition;
            isMoveInProgress = false;
            moveProgress = 0f;
        }
        // Tinted with the colour of the swarm's parent group.
        BoidSpriteRenderer.color = parent.ParentGroup.GroupColor;
    }

    /// <summary>
    /// Moves the boid to a new slot at once: snaps to newPosition, resets the eased move, and,
    /// unlike Init, makes every type except Hero flock.
    /// </summary>
    public void MoveTo(Vector3 newPosition, Vector3 newLocalPosition)
    {
        CurrentLocalPosition = newLocalPosition;
        transform.localScale = Vector3.one;

        switch (CurrentBoidType)
        {
            case BoidType.Soldier:
                isFlocking = true;
                break;

            case BoidType.Hero:
                CurrentLocalPosition = Vector3.zero;
                break;

            case BoidType.Catapult:
            case BoidType.Ballista:
            case BoidType.Goat:
            case BoidType.Dragon:
                isFlocking = true;
                break;
        }
        moveToPosition = newPosition;
        myTransform.position = newPosition;
        isMoveInProgress = false;
        moveProgress = 0f;
    }

    /// <summary>
    /// Soldier set-up used when a boid joins a swarm.
    /// </summary>
    public void Init(SwarmController parent, Vector3 newPosition, Vector3 newLocalPosition,
        bool withInitDelay = true, bool isVisible = true)
    {
        CurrentBoidType = BoidType.Soldier;
        transform.localScale = Vector3.one;

        newPosition.y = 3f;

        // Read before SetParentSwarm runs, so it is true only when the boid had no swarm yet; that
        // first join plays Collect, later joins play Idle.
        bool isFirstSwarmCollect = parentSwarm == null;

        if (isVisible)
        {
            myTransform.position = newPosition;
            moveToPosition = newPosition;
            CurrentLocalPosition = newLocalPosition;

            SetParentSwarm(parent);

            ResetBone();
            SetAnimation(isFirstSwarmCollect ? SwarmController.SwarmAnimation.Collect : SwarmController.SwarmAnimation.Idle,
                parent.SwarmDirection);
        }
        else
        {
            // Hidden boids are parented to the swarm transform at once with their local offset;
            // this path plays no animation and leaves initTime unchanged.
            ResetBone();
            SetPositionInstantly(newPosition, newLocalPosition, parent.transform, false);
        }

        if (isVisible)
        {
            // initTime makes Move skip this boid until StartFlockingAfterCollect clears it 1.2 s
            // later, which leaves time for the Collect animation.
            if (withInitDelay)
            {
                initTime = true;
                Invoke("StartFlockingAfterCollect", 1.2f);
            }
            else
            {
                StartFlockingAfterCollect();
            }
        }

        isMoveInProgress = false;
        moveProgress = 0f;
        BoidSpriteRenderer.color = parent.ParentGroup.GroupColor;
    }

    /// <summary>
    /// Places the boid without changing its parent or its eased-move state.
    /// </summary>
    public void SetPositionInstantly(Vector3 newPosition, Vector3 newLocalPositon)
    {
        myTransform.position = newPosition;
        moveToPosition = newPosition;
        CurrentLocalPosition = newLocalPositon;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Reparents the boid to newParent and places it. With parentToSwarm true it is marked
    /// IsParented, so SetPosition no longer moves it and it simply follows the parent.
    /// </summary>
    public void SetPositionInstantly(Vector3 newPosition, Vector3 localPosition, Transform newParent,
        bool parentToSwarm)
    {
        transform.SetParent(newParent);
        IsParented = parentToSwarm;

        transform.localScale = Vector3.one;

        // Hero is placed at the centre at height 3: at the parent's x and z in world space when
        // parented, otherwise at local (0, 3, 0).
        if (CurrentBoidType == BoidType.Hero)
        {
            moveToPosition = Vector3.zero;
            moveToPosition.y = 3f;

            if (parentToSwarm)
            {
                myTransform.position = new Vector3(newParent.position.x, moveToPosition.y, newParent.position.z);
            }
            else
            {
                myTransform.localPosition = moveToPosition;
            }

            return;
        }

        // parentSwarm ends up null if newParent carries no SwarmController.
        if (newParent != null)
        {
            parentSwarm = newParent.GetComponent<SwarmController>();
        }

        if (parentSwarm != null)
        {
            currentSwarmPosition = parentSwarm.transform.position;
        }

        CurrentLocalPosition = localPosition;
        moveToPosition = newPosition;
        // Catapults stand at height 1.4, all other types at 3; SetPosition and
        // StartFlockingAfterCollect use the same rule.
        moveToPosition.y = CurrentBoidType != BoidType.Catapult ? 3f : 1.4f;

        if (parentToSwarm)
        {
            myTransform.position = moveToPosition;
        }
        else
        {
            // The unparented branch uses the local offset unchanged, without the height rule
            // above.
            myTransform.localPosition = CurrentLocalPosition;
        }
    }

    /// <summary>
    /// Called with the swarm's centre and radius.
    /// </summary>
    public void Move(Vector3 centerPosition, float parenSwarmRadius)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (initTime)
        {
            return;
        }

        if (CurrentBoidType == BoidType.Hero)
        {
            return;
        }

        // IsOutOfBounce runs before the centre and radius below are stored, so it measures against
        // the values from the previous call.
        outOfSwarmBounce = IsOutOfBounce();

        // Boids that are not flocking are moved only while they are outside the swarm's radius
        // plus margin.
        if (!isFlocking && !outOfSwarmBounce)
        {
            return;
        }

        currentSwarmPosition = centerPosition;
        currentSwarmRadius = parenSwarmRadius;

        SetPosition();
    }

    public void SetSpawnRotation()
    {
        spawnRotation = myTransform.localEulerAngles;
    }

    /// <summary>
    /// Has no effect for a Hero.
    /// </summary>
    public void SetParentSwarm(SwarmController parent)
    {
        if (CurrentBoidType == BoidType.Hero)
        {
            return;
        }

        // Clearing IsParented lets the next SetPosition start a new eased move toward the new
        // swarm.
        IsParented = false;
        parentSwarm = parent;
        if (parent != null)
        {
            ParentSwarmAsString = parent.gameObject.name;
        }
    }

    public SwarmController GetParentSwarm()
    {
        return parentSwarm;
    }

    /// <summary>
    /// CancelInvoke with no argument drops every pending Invoke on this component, such as
    /// StartFlockingAfterCollect or LaunchFireball, before the boid goes back to BoidPool.
    /// </summary>
    public void DeactivateIn()
    {
        CancelInvoke();
        BoidPool.Instance.FreePooledObject(this);
    }

    /// <summary>
    /// Chooses and starts the animation for a request. Sprite animations depend on direction; every
    /// other animation goes to the Animator.
    /// </summary>
    public void SetAnimation(SwarmController.SwarmAnimation swarmAnimation, Vector3 moveToDirection,
        bool forceMoving = false)
    {
        // Stored first, so an inactive boid still replays this command from OnEnable.
        LastAnimationCommand.SetAnimationCommand(swarmAnimation, moveToDirection, forceMoving);

        isAnimationCircleFinished = false;
        if (!IsActive && CurrentBoidType == BoidType.Soldier)
        {
            return;
        }

        // Unity cannot start a coroutine on an inactive GameObject, so nothing more is done here.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Idle ||
            LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Move ||
            LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.RangeAttack ||
            LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Fight)
        {
            currentFrame = 0;

            if (BoidSpriteRenderer == null)
            {
                return;
            }

            // Turns the move direction's x and z into an angle measured clockwise from +z.
            // Vector2.Angle gives 0 to 180 with no sign; the z of the cross product equals -x, so
            // it is positive for leftward moves. Example: (1, 0, 0) gives 90, (-1, 0, 0) gives 90
            // and then 360 - 90 = 270.
            Vector2 vectorToRotateFrom = new Vector2(0, 1);
            Vector2 vectorToCalculate = new Vector2(LastAnimationCommand.MoveToDirection.x,
                LastAnimationCommand.MoveToDirection.z);
            float degreeAngleFromPositiveYAxis = Vector2.Angle(vectorToRotateFrom, vectorToCalculate);

            Vector3 crossProduct = Vector3.Cross(vectorToRotateFrom, vectorToCalculate);
            if (crossProduct.z > 0)
                degreeAngleFromPositiveYAxis = 360 - degreeAngleFromPositiveYAxis;

            movementDirection = Helpers.GetEightDirectionFromAngle(degreeAngleFromPositiveYAxis);

            //reasign frames according to new swarm animation and direction of move
            switch (LastAnimationCommand.SwarmAnimation)
            {
                case SwarmController.SwarmAnimation.Idle:

                    frames = idleSprites;

                    break;

                case SwarmController.SwarmAnimation.Fight:

                    // Without separate up and down attack sprites, the side attack is used and
                    // mirrored when the move points toward negative x.
                    if (attackUpSprites.Length == 0 || attackDownSprites.Length == 0)
                    {
                        frames = attackSprites;
                        BoidSpriteRenderer.flipX = moveToDirection.x < 0;
                    }
                    else
                    {
                        // Diagonals are folded into four sprite sets: UpRight uses the up set,
                        // DownRight the side set, DownLeft the down set, and UpLeft the side set
                        // mirrored.
                        switch (movementDirection)
                        {
                            case Enums.Direction.Up:
                            case Enums.Direction.UpRight:
                                frames = attackUpSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.DownRight:
                            case Enums.Direction.Right:
                                frames = attackSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.DownLeft:
                            case Enums.Direction.Down:
                                frames = attackDownSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.Left:
                            case Enums.Direction.UpLeft:
                                frames = attackSprites;
                                BoidSpriteRenderer.flipX = true;
                                break;
                        }
                    }

                    break;

                case SwarmController.SwarmAnimation.Move:
                {
                    // Left-facing directions reuse the right-facing arrays with flipX turned on.
                    switch (movementDirection)
                    {
                        case Enums.Direction.UpLeft:
                            frames = runningVerticalUpSprites;
                            BoidSpriteRenderer.flipX = true;
                            break;

                        case Enums.Direction.Up:
                            frames = runningUpSprites;
                            BoidSpriteRenderer.flipX = false;
                            break;

                        case Enums.Direction.UpRight:
                            frames = runningVerticalUpSprites;
                            BoidSpriteRenderer.flipX = false;
                            break;

                        case Enums.Direction.Right:
                            frames = runningSprites;
                            BoidSpriteRenderer.flipX = false;
                            break;

                        case Enums.Direction.DownRight:
                            frames = runningVerticalDownSprites;
                            BoidSpriteRenderer.flipX = false;
                            break;

                        case Enums.Direction.Down:
                            frames = runningDownSprites;
                            BoidSpriteRenderer.flipX = false;
                            break;

                        case Enums.Direction.DownLeft:
                            frames = runningVerticalDownSprites;
                            BoidSpriteRenderer.flipX = true;
                            break;

                        case Enums.Direction.Left:
                            frames = runningSprites;
                            BoidSpriteRenderer.flipX = true;
                            break;
                    }

                    // The integer Random.Range excludes its upper bound, so the run starts on
                    // frame 0 to Length - 2; this staggers the cycles of different boids.
                    currentFrame = Random.Range(0, frames.Length - 1);

                    break;
                }

                case SwarmController.SwarmAnimation.RangeAttack:

                    frames = rangeAttackSprites;

                    if (CurrentBoidType == BoidType.Catapult)
                    {
                        // The delay equals three SpriteFrameRate ticks (3 × 0.0762 = 0.2286 s), so
                        // the fireball leaves on about the third frame.
                        Invoke("LaunchFireball", 0.2286f);
                    }

                    // Dragons turn their ranged attack toward up or down by using the attack up
                    // and down arrays.
                    if (CurrentBoidType == BoidType.Dragon)
                    {
                        switch (movementDirection)
                        {
                            case Enums.Direction.Up:
                            case Enums.Direction.UpRight:
                                frames = attackUpSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.DownRight:
                            case Enums.Direction.Right:
                                frames = rangeAttackSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.DownLeft:
                            case Enums.Direction.Down:
                                frames = attackDownSprites;
                                BoidSpriteRenderer.flipX = false;
                                break;

                            case Enums.Direction.Left:
                            case Enums.Direction.UpLeft:
                                frames = rangeAttackSprites;
                                BoidSpriteRenderer.flipX = true;
                                break;
                        }
                    }

                    break;
            }

            if (CurrentBoidType == BoidType.Dragon)
            {
                if (specialFx != null)
                {
                    // The effect is moved to one of four helper points, so fxHelpers needs at
                    // least four entries; the right-hand and down groups are turned 180 degrees
                    // about y.
                    switch (movementDirection)
                    {
                        case Enums.Direction.Up:
                        case Enums.Direction.UpRight:
                            specialFx.transform.parent = fxHelpers[0];
                            specialFx.transform.localEulerAngles = new Vector3(0, 0, 0);
                            break;

                        case Enums.Direction.DownRight:
                        case Enums.Direction.Right:
                            specialFx.transform.parent = fxHelpers[1];
                            specialFx.transform.localEulerAngles = new Vector3(0, 180, 0);
                            break;

                        case Enums.Direction.DownLeft:
                        case Enums.Direction.Down:
                            specialFx.transform.parent = fxHelpers[2];
                            specialFx.transform.localEulerAngles = new Vector3(0, 180, 0);
                            break;

                        case Enums.Direction.Left:
                        case Enums.Direction.UpLeft:
                            specialFx.transform.parent = fxHelpers[3];
                            specialFx.transform.localEulerAngles = new Vector3(0, 0, 0);
                            break;
                    }

                    specialFx.transform.localPosition = Vector3.zero;

                    // Shown only for Fight and RangeAttack.
                    if (LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Fight ||
                        LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.RangeAttack)
                    {
                        specialFx.SetActive(true);
                    }
                }
            }

            // Stops the previous Animate loop, so only one loop ever changes frames.
            if (animateTask != null)
            {
                StopCoroutine(animateTask);
            }

            isAnimationCircleFinished = false;

            animateTask = Animate();
            StartCoroutine(animateTask);
        }
        else
        {
            if (animator == null)
            {
                return;
            }

            // Soldiers of a hidden swarm get no Animator animation at all.
            if (parentSwarm != null && !parentSwarm.IsVisible && CurrentBoidType == BoidType.Soldier)
            {
                animator.enabled = false;
                return;
            }

            animator.enabled = true;


            // Drops a pending PlayNextAnimation, a queued run trigger and every coroutine on this
            // component, including Animate and any earlier DisableAnimatorTask.
            CancelInvoke("PlayNextAnimation");
            animator.ResetTrigger("StartRunning");
            StopAllCoroutines();

            switch (swarmAnimation)
            {
                case SwarmController.SwarmAnimation.BoidDeath:
                    animator.SetTrigger("StartDeath");
                    animator.SetFloat("IndexDeath", deathAnimationVariance[Random.Range(0, 4)]);

                    if (CurrentBoidType != BoidType.Hero)
                    {
                        isFlocking = false;
                    }

                    break;

                case SwarmController.SwarmAnimation.Collect:
                    isFlocking = false;
                    animator.SetTrigger("StartCollect");
                    break;
            }

            // Kept so PlayNextAnimation can replay this Animator animation later.
            if (swarmAnimation != SwarmController.SwarmAnimation.RangeAttack &&
                swarmAnimation != SwarmController.SwarmAnimation.Fight)
            {
                lastAnimation = swarmAnimation;
                lastDirection = moveToDirection;
            }

            // Started by name; 1.5 s later it turns the Animator off and recentres the bone.
            StartCoroutine("DisableAnimatorTask");
        }
    }

    private void LaunchFireball()
    {
        // Nothing happens if the pool returns null.
        GameObject fireball = FXPool.Instance.GetPooledObject(FXPool.PoolType.FireballUp);

        if (fireball != null)
        {
            Vector3 launchPosition = Vector3.zero;
            fireball.transform.localScale = Vector3.one;
            fireball.transform.localEulerAngles = Vector3.zero;

            // The launch point is given in the boid's local space and mirrored on x: rightward
            // directions spawn at x = -3.39 with a 90° yaw, leftward ones at +3.39 with 270°.
            switch (movementDirection)
            {
                case Enums.Direction.Up:
                case Enums.Direction.UpRight:
                case Enums.Direction.Right:
                case Enums.Direction.DownRight:
                    launchPosition = transform.TransformPoint(new Vector3(-3.39f, 8.58f, 8.07f));
                    fireball.transform.Rotate(Vector3.up, 90f);
                    break;

                case Enums.Direction.Down:
                case Enums.Direction.DownLeft:
                case Enums.Direction.Left:
                case Enums.Direction.UpLeft:
                    launchPosition = transform.TransformPoint(new Vector3(3.39f, 8.58f, 8.07f));
                    fireball.transform.Rotate(Vector3.up, 270f);
                    break;
            }

            fireball.transform.position = launchPosition;
            fireball.SetActive(true);
        }
    }

    #region Private Methods

    private void Awake()
    {
        SetID();

        myTransform = transform;

        // Random.Range(0, 2) with int bounds gives 0 or 1.
        currentSwarmRadiusIndex = Random.Range(0, 2);
        // Animate always has an array to index, even before the first SetAnimation call.
        frames = idleSprites;
    }

    /// <summary>
    /// Deactivating a GameObject stops its coroutines, so the last command is replayed here to
    /// start animation again.
    /// </summary>
    private void OnEnable()
    {
        transform.localScale = Vector3.one;
        if (LastAnimationCommand.IsSet)
        {
            SetAnimation(LastAnimationCommand.SwarmAnimation, LastAnimationCommand.MoveToDirection,
                LastAnimationCommand.ForceMoving);
        }

        currentFrame = 0;
        prevFrame = currentFrame;
    }


    /// <summary>
    /// Advances one frame per SpriteFrameRate tick and loops forever, until SetAnimation or
    /// StopAllCoroutines stops it.
    /// </summary>
    private IEnumerator Animate()
    {
        transform.localScale = Vector3.one;

        while (true)
        {
            yield return new WaitForSeconds(SpriteFrameRate);

            // Passing the last index wraps back to 0 and marks one full cycle as played.
            if (currentFrame > (frames.Length - 1))
            {
                currentFrame = 0;
                isAnimationCircleFinished = true;
            }

            if (currentFrame != prevFrame)
            {
                //explicitly prevent playing multiple different idle loops.
                if (!PlayIdleLoopOnlyEachXSeconds || LastAnimationCommand.SwarmAnimation !=
                    SwarmController.SwarmAnimation.Idle ||
                    Time.time >= nextIdleLoopPlaytime)
                {
                    if (frames != null && frames.Length > 0)
                    {
                        // The modulo guards against a currentFrame that is larger than a shorter
                        // array assigned since.
                        BoidSpriteRenderer.sprite = frames[currentFrame % frames.Length];
                        prevFrame = currentFrame;
                        // Drawing idle frame 0 sets when the next loop may start: a random 2 to 4
                        // s ahead with the default IdleLoopWait. The sprite therefore holds frame
                        // 0 through the pause.
                        if (PlayIdleLoopOnlyEachXSeconds &&
                            LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Idle &&
                            currentFrame == 0)
                        {
                            nextIdleLoopPlaytime = Time.time +
                                                   UnityEngine.Random.Range(IdleLoopWait.x, IdleLoopWait.y);
                        }
                    }
                }
            }


            currentFrame++;

            // After one full cycle, a Fight goes back to Move, and a RangeAttack goes to Idle if
            // the swarm is at its target, otherwise to Move. SetAnimation stops this loop and
            // starts a new one.
            if (isAnimationCircleFinished)
            {
                if (LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Fight)
                {
                    SetAnimation(SwarmController.SwarmAnimation.Move, LastAnimationCommand.MoveToDirection);
                }
                else if (LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.RangeAttack)
                {
                    if (parentSwarm != null && parentSwarm.SwarmAtTarget)
                    {
                        SetAnimation(SwarmController.SwarmAnimation.Idle, LastAnimationCommand.MoveToDirection);
                    }
                    else
                    {
                        SetAnimation(SwarmController.SwarmAnimation.Move, LastAnimationCommand.MoveToDirection);
                    }
                }
            }
        }
    }

    private IEnumerator DisableAnimatorTask()
    {
        yield return new WaitForSeconds(1.5f);

        if (animator != null)
        {
            animator.enabled = false;
        }

        if (boneTransform != null)
        {
            boneTransform.localPosition = Vector3.zero;
        }
    }

    private void SetID()
    {
        Id = boidIDCounter;
        boidIDCounter++;
    }

    /// <summary>
    /// Undoes the Animator's offsets and shows the first idle sprite, so idleSprites must not be
    /// empty and shadow must be assigned.
    /// </summary>
    private void ResetBone()
    {
        if (animator != null)
        {
            animator.transform.localPosition = Vector3.zero;
            animator.transform.localEulerAngles = Vector3.zero;
            animator.transform.localScale = Vector3.one;
        }

        if (boneTransform != null)
        {
            boneTransform.localPosition = Vector3.zero;
        }

        shadow.localPosition = Vector3.zero;

        BoidSpriteRenderer.sprite = idleSprites[0];
    }

    private void PlayNextAnimation()
    {
        SetAnimation(lastAnimation, lastDirection);
    }

    /// <summary>
    /// While the swarm is doing anything other than Idle, the boid is forced to run in the swarm's
    /// direction and to flock.
    /// </summary>
    private void CheckSwarmAnimation()
    {
        if (parentSwarm == null)
        {
            return;
        }

        if (parentSwarm.GetCurrentSwarmAnimation() != SwarmController.SwarmAnimation.Idle)
        {
            SetAnimation(SwarmController.SwarmAnimation.Move, parentSwarm.SwarmDirection, true);
            isFlocking = true;
        }
    }

    /// <summary>
    /// Invoked 1.2 s after a delayed Init, or called straight away; it does nothing if the boid has
    /// no swarm.
    /// </summary>
    private void StartFlockingAfterCollect()
    {
        if (parentSwarm == null)
        {
            return;
        }

        currentSwarmPosition = parentSwarm.transform.position;

        Vector3 localPosition = myTransform.position - currentSwarmPosition;
        localPosition.y = CurrentBoidType != BoidType.Catapult ? 3f : 1.4f;

        // Clearing initTime lets Move handle the boid again.
        initTime = false;

        if (parentSwarm.GetCurrentSwarmAnimation() != SwarmController.SwarmAnimation.Idle)
        {
            SetAnimation(SwarmController.SwarmAnimation.Move, parentSwarm.SwarmDirection);
        }

        isFlocking = true;
    }

    /// <summary>
    /// Moves the boid toward its slot, centre plus CurrentLocalPosition. The start point is
    /// captured once, and each call adds half a fixed step to moveProgress, so with a 0.02 s step
    /// the move takes 100 calls, or 2 s. The boid follows a sine ease-out, with t = 0.5 giving
    /// sin(π/4) ≈ 0.71 of the way. On the first call after progress reaches 1, the boid is parented
    /// to the swarm and stops being moved here.
    /// </summary>
    private void SetPosition()
    {
        moveToPosition = currentSwarmPosition + CurrentLocalPosition;
        moveToPosition.y = CurrentBoidType != BoidType.Catapult ? 3f : 1.4f;

        if (isFlocking || outOfSwarmBounce)
        {
            // An already parented boid starts no new move.
            if (!isMoveInProgress && !IsParented)
            {
                isMoveInProgress = true;
                moveFromPosition = myTransform.position;
            }
        }

        if (isMoveInProgress && moveProgress < 1f)
        {
            moveProgress += Time.fixedDeltaTime / 2f;
        }
        else if (isMoveInProgress)
        {
            IsParented = true;
            transform.parent = parentSwarm.transform;
            isMoveInProgress = false;
        }

        if (!IsParented)
        {
            if (isFlocking || outOfSwarmBounce)
            {
                if (isMoveInProgress)
                {
                    myTransform.position =
                        Vector3.Lerp(moveFromPosition, moveToPosition, Mathf.Sin(moveProgress * Mathf.PI / 2f));
                }
                else
                {
                    myTransform.position = Vector3.Lerp(myTransform.position, moveToPosition,
                        Mathf.Sin(moveProgress * Mathf.PI / 2f));
                }
            }
        }
    }

    /// <summary>
    /// True when the boid is more than 3 units beyond the swarm radius; with a radius of 5, that is
    /// a distance over 8.
    /// </summary>
    private bool IsOutOfBounce()
    {
        return Vector3.Distance(myTransform.position, currentSwarmPosition) >
               currentSwarmRadius + 3f;
    }

    #endregion
}
