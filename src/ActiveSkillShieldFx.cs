/*
 * Shows up to three shield meshes around a swarm, matching the swarm's shield count. OnEnable
 * reads the count from the parent SwarmController and subscribes to two static events that every
 * instance receives, so each handler first filters by group id. SetShield is the single place that
 * changes state. It rescales the meshes and loss effects, replays a spawn effect for each slot
 * whose visibility flips, shows the loss effect for the slot just emptied, and lays out the
 * visible shields. Update spins the whole ring each frame.
 */
using UnityEngine;
using JalraRia;
using JalraRia.SwarmLogic;

public class ActiveSkillShieldFx : MonoBehaviour
{
    [SerializeField]
    private SwarmController currentSwarmController;
    [SerializeField]
    private MeshRenderer shield1;
    [SerializeField]
    private MeshRenderer shield2;
    [SerializeField]
    private MeshRenderer shield3;

    [SerializeField]
    private GameObject shield1FX;
    [SerializeField]
    private GameObject shield2FX;
    [SerializeField]
    private GameObject shield3FX;

    [SerializeField]
    private GameObject shield1LostFX;
    [SerializeField]
    private GameObject shield2LostFX;
    [SerializeField]
    private GameObject shield3LostFX;

    /// <summary>
    /// Last count passed to SetShield. It starts at 0, so the first SetShield with a positive count
    /// replays spawn effects but shows no loss effect.
    /// </summary>
    private int currentShieldCount;

    /// <summary>
    /// Target size before dividing by the scale of the ancestor three levels up.
    /// </summary>
    private Vector3 normalScale = Vector3.one * 800f;

    /// <summary>
    /// Accumulated spin around Y. Update grows it by 20 degrees per second, so after 3 seconds it
    /// is 60 degrees.
    /// </summary>
    private Quaternion currentRotation = Quaternion.identity;
    private float distance = 1.4f;
    private Vector3 rotationY = new Vector3(0f, 1f, 0f);

	private void OnEnable ()
	{
	    // The reference is fetched here rather than kept from the inspector. The handlers and
	    // Update dereference it without a null check.
	    currentSwarmController = GetComponentInParent<SwarmController>();
	    if (currentSwarmController != null)
	    {
	        SetShield(currentSwarmController.ShieldCount);
	    }
        SwarmController.OnSwarmStrengthChanged += HandleOnSwarmStrengthChanged;
	    SwarmController.OnSwarmShieldCountChanged += HandleOnSwarmShieldCountChanged;

	}

    private void OnDisable()
    {
        SwarmController.OnSwarmStrengthChanged -= HandleOnSwarmStrengthChanged;
        SwarmController.OnSwarmShieldCountChanged -= HandleOnSwarmShieldCountChanged;
    }

    // Update is called once per frame
	private void Update ()
	{
	    // Multiplying by the inverse of the swarm center's local rotation cancels that rotation,
	    // so the ring shows only its own steady spin.
	    transform.localRotation = currentRotation * Quaternion.Inverse(currentSwarmController.SwarmCenter.transform.localRotation);
	    currentRotation *= Quaternion.AngleAxis(Time.deltaTime*20f, rotationY);
	}

    private void HandleOnSwarmShieldCountChanged(int ownerId, int shieldCount)
    {
        if (ownerId != currentSwarmController.ParentGroup.GetGroupId())
        {
            return;
        }

        // Repeated events with an unchanged count are dropped, so spawn effects are not replayed.
        if (shieldCount == currentShieldCount)
        {
            return;
        }
        SetShield(shieldCount);
    }

    private void HandleOnSwarmStrengthChanged(int ownerId, bool increased, int newStrength)
    {
        if (ownerId != currentSwarmController.ParentGroup.GetGroupId())
        {
            return;
        }

        // Re-applying the same count redoes the scale division, in case the ancestor's scale
        // changed with strength. Because the count did not drop, it also hides any loss effects.
        // With no shields there is nothing to rescale.
        if (currentShieldCount > 0)
        {
            SetShield(currentShieldCount);
        }
    }

    private void SetShield(int shields)
    {
        // Must be read before currentShieldCount is overwritten on the next line.
        bool lostShields = shields < currentShieldCount;
        
        currentShieldCount = shields;

        // Example: an ancestor x scale of 400 gives a local scale of 800 / 400 = 2 on every axis.
        // Only the x component is used.
        this.shield1.transform.localScale = normalScale / this.shield1.transform.parent.parent.parent.localScale.x;
        this.shield2.transform.localScale = normalScale / this.shield2.transform.parent.parent.parent.localScale.x;
        this.shield3.transform.localScale = normalScale / this.shield3.transform.parent.parent.parent.localScale.x;
        this.shield1LostFX.transform.localScale = normalScale / this.shield1LostFX.transform.parent.parent.parent.localScale.x;
        this.shield2LostFX.transform.localScale = normalScale / this.shield2LostFX.transform.parent.parent.parent.localScale.x;
        this.shield3LostFX.transform.localScale = normalScale / this.shield3LostFX.transform.parent.parent.parent.localScale.x;

        // A slot's effect replays only when its visibility is about to change. Turning it off and
        // on restarts the object even if it was already active.
        if (shield1.enabled != shields>=1)
        {
            shield1FX.SetActive(false);
            shield1FX.SetActive(true);
        }
        if (shield2.enabled != shields>= 2)
        {
            shield2FX.SetActive(false);
            shield2FX.SetActive(true);
        }
        if (shield3.enabled != shields>=3)
        {
            shield3FX.SetActive(false);
            shield3FX.SetActive(true);
        }

        this.shield1.enabled = shields>= 1;
        this.shield2.enabled = shields>= 2;
        this.shield3.enabled = shields>= 3;

        // Only the slot that matches the new count shows its loss effect. Going from 3 to 2 shows
        // shield3LostFX, and going from 3 to 0 shows shield1LostFX alone.
        if (lostShields)
        {
            shield1LostFX.SetActive(currentShieldCount==0);
            shield2LostFX.SetActive(currentShieldCount == 1);
            shield3LostFX.SetActive(currentShieldCount == 2);
        }
        else
        {
            shield1LostFX.SetActive(false);
            shield2LostFX.SetActive(false);
            shield3LostFX.SetActive(false);
        }

        // Each layout passes an angle and a distance of 1.4 to Helpers.PolarToCartVec3, then gives
        // each shield a fixed yaw. With 0 shields no layout runs, and hidden shields keep their
        // last pose.
        if (shields==3)
        {
            shield1.transform.localPosition = Helpers.PolarToCartVec3(120, distance);
            shield1.transform.localEulerAngles = new Vector3(0f, 330f, 0f);
            shield2.transform.localPosition = Helpers.PolarToCartVec3(240, distance);
            shield2.transform.localEulerAngles = new Vector3(0f, 210f, 0f);
            shield3.transform.localPosition = Helpers.PolarToCartVec3(360, distance);
            shield3.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
        }

        if (shields == 2)
        {
            shield1.transform.localPosition = Helpers.PolarToCartVec3(180, distance);
            shield1.transform.localEulerAngles = new Vector3(0f, 270f, 0f);
            shield2.transform.localPosition = Helpers.PolarToCartVec3(360, distance);
            shield2.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            
        }
        if (shields == 1)
        {
            shield1.transform.localPosition = Helpers.PolarToCartVec3(360, distance);
            shield1.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
        }


    }

    
}
