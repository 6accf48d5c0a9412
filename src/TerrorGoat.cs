/*
 * Drives a networked unit that roams the field and later explodes as a bomb. Init links the
 * collider and bomb to this goat and stores half the environment size as border limits. Activate
 * places the goat, shows its effect and schedules timers that allow exploding, change heading and
 * start the explosion. Only the owning client picks new headings and explosion times, and it sends
 * them through the group's SwarmGroupController; Move and StartExplosion then apply them.
 * FixedUpdate moves the goat and bounces it off borders, and OnPhotonSerializeView syncs position
 * and direction. When the bomb reports a finished explosion for this group, the goat deactivates
 * itself.
 */
using JalraRia.SwarmLogic;
using System;
using UnityEngine;

public class TerrorGoat : Photon.MonoBehaviour
{
    /// <summary>
    /// Each cause picks the new heading differently in GetNextDirection: Time picks a random
    /// heading, HitEnvironmentBorder mirrors one axis, and HitSwarm and HitObstacle turn both axes
    /// away.
    /// </summary>
    public enum ChangeDirectionCause {
        Time,
        HitEnvironmentBorder,
        HitSwarm,
        HitObstacle
    };

    /// <summary>
    /// Set by IsOutOfEnvironment to the axis that crossed the border, and read by GetNextDirection
    /// to choose which component to negate.
    /// </summary>
    private enum EnvironmentCollisionSide {
        X,
        Z,
        None
    };
    public delegate void OnTerrorGoatCreatedHandler(TerrorGoat terrorGoat, UnitValues unitValues);
    /// <summary>
    /// Raised from OnPhotonInstantiate with the decoded unit values, whose SwarmID has been
    /// replaced by this goat's view ID.
    /// </summary>
    public static event OnTerrorGoatCreatedHandler OnTerrorGoatCreated;

    public delegate void OnTerrorGoatStateChangedHandler(TerrorGoat terrorGoat, bool isActive);
    /// <summary>
    /// Raised with true in Activate and false in Deactivate, and only on the owning client.
    /// </summary>
    public static event OnTerrorGoatStateChangedHandler OnTerrorGoatStateChanged;

    /// <summary>
    /// Added once per FixedUpdate as direction times speed, without any time scaling, so speed
    /// depends on the physics step rate; at 50 steps per second a direction of (1,0,0) moves 100
    /// units per second.
    /// </summary>
    private const float speed = 2.0f;

    [SerializeField] private TerrorGoatCollider terrorGoatCollider = null;
    [SerializeField] private TerrorGoatBomb terrorGoatBomb = null;
    [SerializeField] private TerrorGoatFx terrorGoatFx = null;
    [SerializeField] private Boid terrorGoatBoid = null;
    [SerializeField] private GameObject terrorGoatComponents = null;

    public int GroupId;

    private int id;
    private Vector3 currentPosition;
    private Vector3 lastPosition;
    private Vector3 currentDirection;
    /// <summary>
    /// Holds half the environment size: x limits the x axis and y limits the z axis.
    /// </summary>
    private Vector2 environmentDimension;
    private bool isActive;
    /// <summary>
    /// Stays false until AllowExplosion runs one second after Activate, and StartExplosion sets it
    /// false again, so early or repeated explosion calls are ignored.
    /// </summary>
    private bool canExplode;

    private EnvironmentCollisionSide currentEnvironmentCollisionSide = EnvironmentCollisionSide.None;

    private float lifeTimeMultiplier = 1.0f;

    public void Init()
    {
        terrorGoatCollider.CurrentTerrorGoat = this;
        terrorGoatBomb.Init(this);

        // Halving gives limits that are symmetric around the origin; a 100 by 60 environment gives
        // x between -50 and 50 and z between -30 and 30.
        environmentDimension = EnvironmentController.Instance.GetEnvironmentDimension() / 2.0f;
    }

    public void Activate(Vector3 position, Vector3 direction, float lifeTimeFactor)
    {
        DebugController.Log("--- terror goat life time: " + lifeTimeFactor);

        transform.localPosition = position;
        currentPosition = position;
        lastPosition = position;

        currentDirection = direction;
        // Clamped so the activity time is never shortened: 0.5 becomes 1, while 1.5 makes the goat
        // last one and a half times the balancing value.
        lifeTimeMultiplier = Mathf.Max(1.0f, lifeTimeFactor);

        ActivateChildObjects(true);

        // The event is static and shared by every bomb, so the handler filters by group id;
        // Deactivate removes this subscription again.
        TerrorGoatBomb.OnTerrorGoatBombExplosionFinished += HandleOnTerrorGoatBombExplosionFinished;

        terrorGoatBoid.SetAnimation(SwarmController.SwarmAnimation.Move, currentDirection);

        if (photonView.isMine && OnTerrorGoatStateChanged != null) {
            OnTerrorGoatStateChanged(this, true);
        }

        terrorGoatFx.ShowTerrorGoatFx();

        // First a one-second delay before exploding is allowed, then the first heading change
        // after two seconds, and finally the explosion after the scaled activity time.
        Invoke("AllowExplosion", 1.0f);
        Invoke("SetNextDirection", 2.0f);
        Invoke("InitExplosion", Balancing.Instance.HeroTerrorGoatActivityTime * lifeTimeMultiplier);
    }

    /// <summary>
    /// Applies a heading decided elsewhere and queues the next timed change 0.7 to 1.3 seconds
    /// later; on clients that do not own the goat, that timed call returns early in SetDirection.
    /// </summary>
    public void Move(Vector3 direction)
    {
        currentDirection = direction;
        terrorGoatBoid.SetAnimation(SwarmController.SwarmAnimation.Move, currentDirection);

        var nextInvokeSeconds = GetNextDirectionInSeconds();
        Invoke("SetNextDirection", nextInvokeSeconds);
    }

    /// <summary>
    /// Owner only; the pending timer is cancelled so that a direct call and the timer do not both
    /// send an explosion, and the current position is sent through the group controller.
    /// </summary>
    public void InitExplosion()
    {
        if (!photonView.isMine) {
            return;
        }

        CancelInvoke("InitExplosion");
        
        SwarmGroupController swarmController = SwarmsController.Instance.GetSwarmGroupByID(GroupId);
        swarmController.SendExplodeTerrorGoat(transform.position);
    }

    /// <summary>
    /// Clearing canExplode first makes any second call a no-op; hiding the child objects also
    /// clears isActive, which stops FixedUpdate movement, and the goat snaps to the given position
    /// before the bomb goes off.
    /// </summary>
    public void StartExplosion(Vector3 position)
    {
        if (!canExplode) {
            return;
        }

        AllowExplosion(false);

        ActivateChildObjects(false);

        this.transform.position = position;
        terrorGoatBomb.StartExplosion();
        terrorGoatFx.ShowTerrorGoatExplosionFx();
    }

    /// <summary>
    /// Despite its name, this does not simply negate the heading; it runs the same owner-only path
    /// as the timer, using the given cause.
    /// </summary>
    public void InvertDirection(TerrorGoat.ChangeDirectionCause changeDirectionCause)
    {
        SetDirection(changeDirectionCause);
    }

    /// <summary>
    /// The goat is out on the field (between Activate and its deactivation after the explosion).
    /// </summary>
    public bool IsTerrorGoatActive()
    {
        return isActive;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public Vector3 GetDirection()
    {
        return currentDirection;
    }

    public string GetUserId()
    {
        return photonView.owner.userId;
    }

    /// <summary>
    /// Expects element 0 of the instantiation data to be a byte array holding UnitValues; the view
    /// ID becomes both this goat's id and the SwarmID that is passed on.
    /// </summary>
    private void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = this.photonView.instantiationData;

        byte[] _data = (byte[])data[0];

        UnitValues values = UnitValues.ReadBytes(_data);

        id = photonView.viewID;
        GroupId = values.OwnerID;

        name = "TerrorGoat " + GroupId + "_" + id;

        values.SwarmID = id;

        if (OnTerrorGoatCreated != null) {
            OnTerrorGoatCreated(this, values);
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The order matters: position is sent first, then direction. Before reading, the reader
        // checks that two items remain, so a short stream keeps the previous values.
        if (stream.isWriting) {
            stream.SendNext(Helpers.Vector3ToVector2(currentPosition));
            stream.SendNext(Helpers.Vector3ToVector2(currentDirection));
        } else {
            // Received data.
            if (stream.Count >= stream.currentItem + 2) {
                currentPosition = Helpers.Vector2ToVector3((Vector2)stream.ReceiveNext());
                currentDirection = Helpers.Vector2ToVector3((Vector2)stream.ReceiveNext());
            }
        }
    }

    private void FixedUpdate()
    {
        if (!isActive) {
            return;
        }

        lastPosition = currentPosition;
        currentPosition += currentDirection * speed;

        transform.position = Vector3.Lerp(lastPosition, currentPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);

        // Only the simulated position is tested, and the bounce turns the goat back on the owner,
        // which then sends the new heading to the other clients.
        if (IsOutOfEnvironment()) {
            SetDirection(ChangeDirectionCause.HitEnvironmentBorder);
        }
    }

    /// <summary>
    /// Every bomb raises this static event, so explosions that belong to other groups are ignored.
    /// </summary>
    private void HandleOnTerrorGoatBombExplosionFinished(int groupId)
    {
        if (groupId != GroupId) {
            return;
        }

        Deactivate();
    }

    private void SetNextDirection()
    {
        SetDirection(TerrorGoat.ChangeDirectionCause.Time);
    }

    /// <summary>
    /// The owner alone decides headings; cancelling the queued SetNextDirection keeps at most one
    /// timed change pending, and the next one is scheduled only in Move.
    /// </summary>
    private void SetDirection(ChangeDirectionCause changeDirectionCause)
    {
        if (!photonView.isMine) {
            return;
        }

        CancelInvoke("SetNextDirection");

        currentDirection = GetNextDirection(changeDirectionCause);

        SwarmsController swarmController = SwarmsController.Instance;
        SwarmGroupController swarmGroupController = swarmController.GetSwarmGroupByID(GroupId);

        swarmGroupController.SendMoveTerrorGoat(currentDirection);
    }

    private void ActivateChildObjects(bool activate)
    {
        terrorGoatComponents.SetActive(activate);
        isActive = activate;
    }

    private void AllowExplosion()
    {
        AllowExplosion(true);
    }

    private void AllowExplosion(bool allow)
    {
        canExplode = allow;
    }

    private void ResetColliders()
    {
        terrorGoatCollider.Reset();
    }

    private void Deactivate()
    {
        TerrorGoatBomb.OnTerrorGoatBombExplosionFinished -= HandleOnTerrorGoatBombExplosionFinished;
        terrorGoatFx.DestroyTerrorGoatExplosionFx();

        if (photonView.isMine && OnTerrorGoatStateChanged != null) {
            OnTerrorGoatStateChanged(this, false);
        }

        CancelInvoke();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The y component is never changed. At a border, only the crossed axis is negated, so
    /// (0.8,0,-0.9) hitting an x border becomes (-0.8,0,-0.9); if the side is None, the heading
    /// stays as it is. On a hit, each component takes the opposite sign with a magnitude between
    /// 0.4 and 1, so x=0.8 gives a value between -1 and -0.4, and x=0 counts as not positive and
    /// becomes positive. Colliders are reset only for time and border changes, so the object that
    /// was just hit stays ignored.
    /// </summary>
    private Vector3 GetNextDirection(ChangeDirectionCause changeDirectionCause)
    {
        var next = currentDirection;

        var x = next.x;
        var z = next.z;

        switch (changeDirectionCause) {
            case ChangeDirectionCause.Time:
                // The integer Random.Range excludes its upper bound and returns 0 or 1, so each
                // sign is negative half the time.
                next.x = GetRandomFloatValue((UnityEngine.Random.Range(0, 2) < 1), 0.7f, 1f);
                next.z = GetRandomFloatValue((UnityEngine.Random.Range(0, 2) < 1), 0.7f, 1f);
                ResetColliders();
                break;
            case ChangeDirectionCause.HitEnvironmentBorder:
                switch (currentEnvironmentCollisionSide) {
                    case EnvironmentCollisionSide.X:
                        next.x = -x;
                        break;
                    case EnvironmentCollisionSide.Z:
                        next.z = -z;
                        break;
                }
                ResetColliders();
                break;
            case ChangeDirectionCause.HitSwarm:
            case ChangeDirectionCause.HitObstacle:
                next.x = GetRandomFloatValue((x > 0), 0.4f, 1f);
                next.z = GetRandomFloatValue((z > 0), 0.4f, 1f);
                break;
        }

        return next;
    }

    private float GetRandomFloatValue(bool condition, float min, float max)
    {
        // A true condition gives a value between -max and -min, and false gives one between min
        // and max; for example (true, 0.7, 1) yields a value between -1 and -0.7.
        return (condition) ? UnityEngine.Random.Range(-max, -min) : UnityEngine.Random.Range(min, max);
    }

    private float GetNextDirectionInSeconds()
    {
        return UnityEngine.Random.Range(0.7f, 1.3f);
    }

    /// <summary>
    /// The limits are inclusive, and x is checked before z, so a corner reports X; the recorded
    /// side is not cleared when this returns false.
    /// </summary>
    private bool IsOutOfEnvironment()
    {
        if (currentPosition.x <= -environmentDimension.x) {
            currentEnvironmentCollisionSide = EnvironmentCollisionSide.X;
            return true;
        } else if (currentPosition.x >= environmentDimension.x) {
            currentEnvironmentCollisionSide = EnvironmentCollisionSide.X;
            return true;
        } else if (currentPosition.z <= -environmentDimension.y) {
            currentEnvironmentCollisionSide = EnvironmentCollisionSide.Z;
            return true;
        } else if (currentPosition.z >= environmentDimension.y) {
            currentEnvironmentCollisionSide = EnvironmentCollisionSide.Z;
            return true;
        }

        return false;
    }
}
