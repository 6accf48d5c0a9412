/*
 * Runs a group of free soldiers that a swarm absorbs on contact and that comes back after a delay.
 * On enable, a weighted random draw picks a group size from 1 up to the member count. A random set
 * of that many members is switched on and the trigger collider is armed. When a collider carrying
 * a CollectSwarmCollider enters, the positions of the active members are handed to that swarm as
 * new boids, the group is hidden, and Reenable is scheduled after respawnTimer to draw a fresh
 * size. Camera visibility turns sprite rendering and idle animations on and off, and pickup
 * feedback shows only for the local player's swarm.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class Mercenary : Photon.MonoBehaviour
{

    [SerializeField]
    Animator animatorUI;
    [SerializeField]
    GameObject goUICanvas;
    [SerializeField]
    Text textBoidAmount;
    [SerializeField]
    float respawnTimer = 10.0f;
    [SerializeField]
    GameObject[] groupMembers;
    /// <summary>
    /// Size drawn for the current spawn; weighted draws are cast down to byte when they are
    /// assigned.
    /// </summary>
    byte groupSize = 1;
    [SerializeField]
    SphereCollider sphereCollider;
    [SerializeField]
    SpriteRenderer[] spriteRenderers = null;
    [SerializeField]
    Sprite[] sprites;

    /// <summary>
    /// Editor context-menu helper that fills spriteRenderers and sphereCollider from this object
    /// and its children, so they need not be assigned by hand.
    /// </summary>
    [ContextMenu("GetComponents")]
    void GetSprites()
    {
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        sphereCollider = this.GetComponent<SphereCollider>();
    }

    /// <summary>
    /// Weights for group sizes, where entry i weights size i + 1; with the defaults and five
    /// members, size 1 has weight 50 out of 100. Awake replaces the array when its length differs
    /// from groupMembers.
    /// </summary>
    [SerializeField]
    int[] probabilities = new int[] { 50, 30, 10, 5, 5 };

    /// <summary>
    /// Set while a swarm contact is handled, so a second trigger in the same window is ignored.
    /// </summary>
    bool isBusy = false;

    /// <summary>
    /// Positions are read before Activate(false), because that call switches every member off and
    /// also schedules the respawn.
    /// </summary>
    public List<Vector3> DisableMercenaryAndReturnPositions()
    {
        List<Vector3> positions = new List<Vector3>();
        for (int i = 0; i < groupMembers.Length; i++)
        {
            if (groupMembers[i].activeInHierarchy)
            {
                positions.Add(groupMembers[i].transform.position);
            }
        }
        this.Activate(false, 0);
        return positions;
    }

    void OnTriggerEnter(Collider collider)
    {
        CollectSwarmCollider collectSwarmCollider = collider.gameObject.GetComponent<CollectSwarmCollider>();

        // Obstacle contact turns the whole object off before the swarm check; no respawn is
        // scheduled on this path, and OnEnable draws a new group if the object is switched on
        // again.
        if (collider.tag == "Obstacle")
        {
            gameObject.SetActive(false);
            return;
        }
        if (collectSwarmCollider == null || isBusy)
        {
            return;
        }
        // The collider is disabled first so further overlaps do not fire while the swarm takes the
        // boids.
        sphereCollider.enabled = false;
        this.isBusy = true;

        this.MoveTowardsSwarm(collectSwarmCollider.CurrentSwarmController);
    }

    private void MoveTowardsSwarm(SwarmController otherSwarmController)
    {
        // A collect collider without a swarm controller restores the trigger and the busy flag so
        // a later contact can try again.
        if (otherSwarmController == null)
        {
            sphereCollider.enabled = true;
            isBusy = false;
            return;
        }
        List<Vector3> positions = this.DisableMercenaryAndReturnPositions();
        // The count equals the array length, so only members active at the moment of pickup become
        // boids.
        otherSwarmController.AddBoidsFromMercenary(positions.Count, positions.ToArray(), false, false);
        if (SwarmsController.Instance.ShowBoidPickupFeedback && otherSwarmController.IsPlayerSwarm() && otherSwarmController.IsMine())
        {
            // The canvas and its appear animation start only when the group is on screen, but the
            // hide is scheduled either way.
            if (isVisible)
            {
                goUICanvas.SetActive(true);
                StartCoroutine(this.SetAnimatorTrigger("StartAppear"));
            }
            this.Invoke("HideUI", hideUITime);
        }

        isBusy = false;
    }

    [SerializeField]
    float hideUITime = 2.0f;

    private void HideUI()
    {
        if (goUICanvas != null)
        {
            goUICanvas.SetActive(false);
        }
    }

    WeightedRandom.WeightedRandomItem<int>[] weightedRandomItems;
    WeightedRandom.WeightedRandom<int> weightedRandom;

    /// <summary>
    /// Builds the weighted size picker once, with items (size i + 1, weight probabilities[i]). In
    /// the fallback, three members with a five-entry list get weights 33, 33 and 33 from the
    /// integer division 100 / 3. Awake also registers the group with UnitCreator and moves it under
    /// that object.
    /// </summary>
    void Awake()
    {
        if (groupMembers.Length != probabilities.Length)
        {
            DebugController.LogWarning("Probability-List must have the same Length as GroupMembers! - Using equal probability for random Group-Size!");
            probabilities = new int[groupMembers.Length];
            for (int i = 0; i < probabilities.Length; ++i)
            {
                probabilities[i] = (100 / groupMembers.Length);
            }
        }
        weightedRandomItems = new WeightedRandom.WeightedRandomItem<int>[groupMembers.Length];
        for (int i = 0; i < groupMembers.Length; i++)
        {
            weightedRandomItems[i] = new WeightedRandom.WeightedRandomItem<int>(i + 1, probabilities[i]);
        }
        weightedRandom = new WeightedRandom.WeightedRandom<int>(weightedRandomItems);
        UnitCreator.Instance.Mercenaries.Add(this);
        transform.SetParent(UnitCreator.Instance.transform);
    }

    /// <summary>
    /// Each enable adds one to the spawn controller's free soldier count, then spawns with a
    /// freshly drawn size.
    /// </summary>
    void OnEnable()
    {
        if (SwarmSpawnController.Instance != null)
        {
            SwarmSpawnController.Instance.FreeSoldierCount++;
        }
        else
        {
            DebugController.LogWarning("SwarmSpawnController is null!");
        }
        this.Activate(true, (byte)weightedRandom.Next());
    }

    /// <summary>
    /// When activate is true, stores count as groupSize, gets groupSize member indices from
    /// Helpers, updates the +N label and turns on only those members. When it is false, hides the
    /// renderers, stops every member's idle animation, deactivates all members and schedules
    /// Reenable after respawnTimer. In both cases the trigger collider follows activate.
    /// </summary>
    void Activate(bool activate, byte count)
    {
        if (activate)
        {
            groupSize = count;
            int[] randomMemberIndices = Helpers.GetIndexOfNRandomMembers(groupMembers.Length, groupSize);
            textBoidAmount.text = "+" + groupSize;
            this.ShowSoldiers();
            for (int i = 0; i < groupMembers.Length; i++)
            {
                if (randomMemberIndices.Contains(i))
                {
                    groupMembers[i].SetActive(true);
                }
                else
                {
                    groupMembers[i].SetActive(false);
                }
            }
        } else
        {
            this.HideSoldiers();
            for (int i = 0; i < groupMembers.Length; i++)
            {
                groupMembers[i].GetComponent<SingleBoidIdleAnimation>().StopAnimate();
                groupMembers[i].SetActive(false);
            }
        }
        sphereCollider.enabled = activate;
        if (!activate)
        {
            this.Invoke("Reenable", respawnTimer);
        }
    }

    /// <summary>
    /// A null renderer array returns before anything is touched; idle animations start only for
    /// members active in the hierarchy.
    /// </summary>
    void ShowSoldiers()
    {
        if (spriteRenderers == null)
        {
            return;
        }
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null)
            {
                spriteRenderers[i].enabled = true;
            }
        }
        for (int i = 0; i < groupMembers.Length; i++)
        {
            GameObject soldier = groupMembers[i];
            if (soldier.activeInHierarchy)
            {
                soldier.GetComponent<SingleBoidIdleAnimation>().StartAnimate();
            }
        }
    }
    void HideSoldiers()
    {
        if (spriteRenderers == null)
        {
            return;
        }
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null)
            {
                spriteRenderers[i].enabled = false;
            }
        }
        for (int i = 0; i < groupMembers.Length; i++)
        {
            GameObject soldier = groupMembers[i];
            if (soldier.activeInHierarchy)
            {
                soldier.GetComponent<SingleBoidIdleAnimation>().StopAnimate();
            }
        }
    }

    /// <summary>
    /// Target of the Invoke in Activate(false); it draws a new size each time, so the group size
    /// can differ between spawns.
    /// </summary>
    void Reenable()
    {
        this.Activate(true, (byte)weightedRandom.Next());
    }
    /// <summary>
    /// Follows the camera visibility callbacks and gates the pickup feedback canvas.
    /// </summary>
    bool isVisible = false;

    void OnBecameVisible()
    {
        this.isVisible = true;
        this.ShowSoldiers();
    }
    void OnBecameInvisible()
    {
        this.isVisible = false;
        this.HideSoldiers();
    }

    /// <summary>
    /// The canvas was only just activated, so this waits frame by frame until the UI animator is
    /// initialized before firing the trigger.
    /// </summary>
    IEnumerator SetAnimatorTrigger(string trigger)
    {
        while (!animatorUI.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }
        animatorUI.SetTrigger(trigger);
    }
}
