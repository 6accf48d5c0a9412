using JalraRia.ConquerObject;
using JalraRia.SwarmLogic;
using UnityEngine;

/// <summary>
/// The power-ups of one army group (a component beside its SwarmGroupController): two slots of
/// collected power-ups, used first slot first, and the one in effect with its remaining time.
/// Instance is the manager of the local player's group.
/// </summary>
public class PowerUpManager : MonoBehaviour
{
    public delegate void OnPowerUpAvailableHandler(PowerUp.PowerUpType powerUp, PowerUp.PowerUpType powerUp2, int groupId);
    public delegate void OnPowerUpUsedHandler(SwarmGroupController swarmGroup, PowerUp.PowerUpType powerUp, Vector3 origin);

    /// <summary>
    /// The slots of a group changed: what they hold now and the group's id.
    /// </summary>
    public static event OnPowerUpAvailableHandler OnPowerUpAvailable;
    public static event OnPowerUpUsedHandler OnPowerUpUsed;

    private static readonly PowerUp.PowerUpType[] RandomPowerUps =
    {
        PowerUp.PowerUpType.Bomb,
        PowerUp.PowerUpType.BoidMagnet,
        PowerUp.PowerUpType.PowerStar,
    };

    public static PowerUpManager Instance
    {
        get { return SwarmGroupController.Instance != null ? SwarmGroupController.Instance.CurrentPowerUpManager : null; }
    }

    public PowerUp.PowerUpType PowerUpType1 { get; private set; }
    public PowerUp.PowerUpType PowerUpType2 { get; private set; }

    /// <summary>
    /// The power-up that using one would use: the first slot.
    /// </summary>
    public PowerUp.PowerUpType CurrentPowerUpType
    {
        get { return PowerUpType1; }
    }

    /// <summary>
    /// The power-up in effect, None when none is.
    /// </summary>
    public PowerUp.PowerUpType CurrentActivePowerUp { get; private set; }

    private float activeUntil;
    private int collectedCount;
    private SwarmGroupController swarmGroup;

    void Awake()
    {
        swarmGroup = GetComponent<SwarmGroupController>();
    }

    void OnEnable()
    {
        PowerUp.OnPowerUpCollected += HandleOnOwnPowerUpCollected;
    }

    void OnDisable()
    {
        PowerUp.OnPowerUpCollected -= HandleOnOwnPowerUpCollected;
    }

    void Update()
    {
        if (CurrentActivePowerUp != PowerUp.PowerUpType.None && Time.time >= activeUntil)
        {
            CurrentActivePowerUp = PowerUp.PowerUpType.None;
        }
    }

    public bool HasPowerUp()
    {
        return PowerUpType1 != PowerUp.PowerUpType.None || PowerUpType2 != PowerUp.PowerUpType.None;
    }

    /// <summary>
    /// Gives a collected power-up to the group of consumerId (whichever manager is asked); with
    /// randomize one of bomb, magnet and power star is picked, the same on every client.
    /// </summary>
    public void HandleOnPowerUpCollected(int consumerId, PowerUp.PowerUpType powerUpType, Vector3 origin, bool randomize)
    {
        PowerUpManager target = this;
        if (GetGroupId() != consumerId)
        {
            SwarmGroupController group = SwarmsController.Instance != null ? SwarmsController.Instance.GetSwarmGroupByID(consumerId) : null;
            target = group != null ? group.CurrentPowerUpManager : null;
        }

        if (target != null)
        {
            target.Collect(powerUpType, randomize);
        }
    }

    /// <summary>
    /// Takes the power-up out of its slot and puts it in effect for its time. Raises OnPowerUpUsed
    /// and OnPowerUpAvailable.
    /// </summary>
    public void UsePowerUp(PowerUp.PowerUpType powerUpType)
    {
        if (powerUpType == PowerUp.PowerUpType.None)
        {
            return;
        }

        if (PowerUpType1 == powerUpType)
        {
            PowerUpType1 = PowerUpType2;
            PowerUpType2 = PowerUp.PowerUpType.None;
        }
        else if (PowerUpType2 == powerUpType)
        {
            PowerUpType2 = PowerUp.PowerUpType.None;
        }

        float duration = GetDuration(powerUpType);
        if (duration > 0f)
        {
            CurrentActivePowerUp = powerUpType;
            activeUntil = Time.time + duration;
        }

        if (OnPowerUpUsed != null)
        {
            OnPowerUpUsed(swarmGroup, powerUpType, swarmGroup != null ? swarmGroup.GetGroupCenter() : transform.position);
        }
        RaiseAvailable();
    }

    /// <summary>
    /// Seconds the power-up stays in effect; 0 when it is not the one in effect.
    /// </summary>
    public float GetPowerUpTimeLeft(PowerUp.PowerUpType powerUpType)
    {
        if (powerUpType == PowerUp.PowerUpType.None || CurrentActivePowerUp != powerUpType)
        {
            return 0f;
        }

        return Mathf.Max(0f, activeUntil - Time.time);
    }

    private void HandleOnOwnPowerUpCollected(int consumerId, PowerUp.PowerUpType powerUpType, Vector3 origin, bool randomize)
    {
        if (consumerId == GetGroupId())
        {
            Collect(powerUpType, randomize);
        }
    }

    private void Collect(PowerUp.PowerUpType powerUpType, bool randomize)
    {
        collectedCount++;
        if (randomize)
        {
            int seed = GetGroupId() * 397 + collectedCount;
            powerUpType = RandomPowerUps[new System.Random(seed).Next(RandomPowerUps.Length)];
        }

        if (powerUpType == PowerUp.PowerUpType.None)
        {
            return;
        }

        // With both slots taken the new power-up is lost.
        if (PowerUpType1 == PowerUp.PowerUpType.None)
        {
            PowerUpType1 = powerUpType;
        }
        else if (PowerUpType2 == PowerUp.PowerUpType.None)
        {
            PowerUpType2 = powerUpType;
        }
        else
        {
            return;
        }

        RaiseAvailable();
    }

    private void RaiseAvailable()
    {
        if (OnPowerUpAvailable != null)
        {
            OnPowerUpAvailable(PowerUpType1, PowerUpType2, GetGroupId());
        }
    }

    private int GetGroupId()
    {
        return swarmGroup != null ? swarmGroup.GetGroupId() : -1;
    }

    private static float GetDuration(PowerUp.PowerUpType powerUpType)
    {
        if (Balancing.Instance == null)
        {
            return 0f;
        }

        switch (powerUpType)
        {
            case PowerUp.PowerUpType.BoidMagnet:
                return Balancing.Instance.PowerUpBoidMagnetDuration;
            case PowerUp.PowerUpType.PowerStar:
                return Balancing.Instance.PowerUpStarDuration;
            default:
                return 0f;
        }
    }
}
