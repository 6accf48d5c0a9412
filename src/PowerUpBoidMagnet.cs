/*
 * Enlarges a collider object while a boid magnet power-up used by this swarm's group is active. A
 * matching event scales colliderGo by the balancing factor and schedules DisablePowerUp after the
 * configured duration. Any earlier timer is cancelled first, so a second use extends the effect
 * instead of stacking it. Disabling the component cancels the timer and resets the scale at once.
 */
using JalraRia.ConquerObject;
using UnityEngine;

public class PowerUpBoidMagnet : MonoBehaviour {

    [SerializeField]
    GameObject colliderGo;

    [SerializeField]
    SwarmController currentSwarmController;

    bool isPowerUpActive = false;

    void OnEnable()
    {
        PowerUpManager.OnPowerUpUsed += HandleOnPowerUpUsed;
    }


    void OnDisable()
    {
        PowerUpManager.OnPowerUpUsed -= HandleOnPowerUpUsed;
        this.CancelInvoke("DisablePowerUp");
        this.DisablePowerUp();
    }

    void HandleOnPowerUpUsed(SwarmGroupController swarmGroup, PowerUp.PowerUpType powerUp, Vector3 origin)
    {
        if (colliderGo == null)
        {
            return;
        }
        if (swarmGroup == null)
        {
            return;
        }
        if (currentSwarmController == null || currentSwarmController.ParentGroup == null)
        {
            return;
        }
        // Only events whose group id matches this swarm's parent group apply.
        if (swarmGroup.GetGroupId() != currentSwarmController.ParentGroup.GetGroupId())
        {
            return;
        }
        if (powerUp != PowerUp.PowerUpType.BoidMagnet)
        {
            return;
        }

        colliderGo.transform.localScale = Vector3.one * Balancing.Instance.PowerUpBoidMagnetDistanceIncreaseFactor;
        this.isPowerUpActive = true;
        this.CancelInvoke("DisablePowerUp");
        Invoke("DisablePowerUp", Balancing.Instance.PowerUpBoidMagnetDuration);
    }
    void DisablePowerUp()
    {
        colliderGo.transform.localScale = Vector3.one;
    }
}
