/*
 * Drives a networked dragon strike zone that flies in a straight line and explodes on its first
 * valid hit. Spawn data fixes its direction, damage, speed and owning swarm group. FixedUpdate
 * steps the position, and Update interpolates between the last two steps for smooth rendering. On
 * the master client, trigger contacts either detonate bombs or record enemy swarms. Reaching an
 * environment border or hitting an enemy runs ApplyDamage, which sends hits and awards score. It
 * then tells every client by RPC to spawn an explosion and remove the zone.
 */
using JalraRia.FX;
using JalraRia.SwarmLogic;
using JalraRia.Environment;
using UnityEngine;
using System.Collections.Generic;

namespace JalraRia.SwarmLogic
{
    public class DragonAttackTargetZone : Photon.MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer spriteRenderer = null;

        [SerializeField]
        private GameObject dragonFxObject = null;

        /// <summary>
        /// Swarms hit by this zone. The Contains check on entry keeps each swarm listed once, and
        /// nothing removes entries, so every swarm touched so far is hit again in ApplyDamage.
        /// </summary>
        private List<SwarmController> targets = new List<SwarmController>();
        private List<BombImpactZone> bombs = new List<BombImpactZone>();

        private double startTime = 0.0;
        /// <summary>
        /// Default only; OnPhotonInstantiate overwrites it from the spawn data.
        /// </summary>
        private float speed = 2.5f;
        private int damage = 0;
        private int firedSwarms = 0;
        private Vector3 direction;
        private Vector3 lastPosition;
        private Vector3 currentPosition;
        private int swarmGroupID;
        private Transform currentTransform;

        private void Awake()
        {
            currentTransform = transform;
        }

        private void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            currentPosition = transform.position;
            startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;
            // The spawn data must hold, in order, a Vector3 direction, an int damage, a float
            // speed and an int group id. A mismatched type makes these casts throw.
            direction = (Vector3)photonView.instantiationData[0];
            damage = (int)photonView.instantiationData[1];
            speed = (float)photonView.instantiationData[2];
            swarmGroupID = (int)photonView.instantiationData[3];

            // Falls back to 1 when the group id matches no known group.
            firedSwarms = 1;
            SwarmGroupController swarmGroupController = SwarmsController.Instance.GetSwarmGroupByID(swarmGroupID);
            if (swarmGroupController != null)
            {
                firedSwarms = swarmGroupController.GetSwarmCount();
            }

            currentTransform.localScale = Vector3.one;

            // The effect appears half a second after spawn. DestroyTargetZone cancels this call,
            // so a zone that explodes sooner never shows it.
            Invoke("ShowDragonFx", 0.5f);
        }

        private void ShowDragonFx()
        {
            dragonFxObject.SetActive(true);
        }

        private void ScaleUp(float value)
        {
            currentTransform.localScale = Vector3.one * value;
        }

        private void Update()
        {
            // The fraction is how far the frame is into the current fixed step. For example, 0.01
            // s elapsed out of a 0.02 s fixed step gives 0.5, which places the zone halfway
            // between the two fixed positions. Lerp clamps the fraction to the range 0 to 1.
            currentTransform.localPosition = Vector3.Lerp(lastPosition, currentPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        }

        private void FixedUpdate()
        {
            lastPosition = currentPosition;
            currentPosition = SetPosition(lastPosition);
        }

        private Vector3 SetPosition(Vector3 curPosition) {
            // Speed is applied per fixed step and is not scaled by time. With direction (1,0,0),
            // speed 2.5 and 50 steps per second, the zone moves 125 units per second.
            Vector3 nextPos = curPosition + direction * speed;

            if (EnvironmentController.Instance != null) {
                Vector3 normal = EnvironmentController.Instance.GetEnvironemtBorderCollisionNormal(nextPos);
                // A nonzero normal means the next position touches the environment border, so the
                // zone detonates there.
                if (normal != Vector3.zero) {
                    ApplyDamage();
                }
            }
            return nextPos;
        }

        private void OnTriggerEnter(Collider collider)
        {
            // Only the master client evaluates contacts, so hits are decided once for the whole
            // room.
            if (!PhotonNetwork.isMasterClient)
            {
                return;
            }

            if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget"))
            {
                return;
            }

            BombTrigger bombTrigger = collider.GetComponent<BombTrigger>();
            if (bombTrigger != null)
            {
                // A bomb is set off at once on behalf of this group. The zone then stops here and
                // does not count the bomb as a swarm hit.
                bombTrigger.bombScript.TriggerBombByAttack(0f, swarmGroupID);
                return;
            }

            WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
            {
                return;
            }

            if (wholeSwarmCollider.CurrentSwarmController == null)
            {
                return;
            }

            if (wholeSwarmCollider.CurrentSwarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.Zero)
            {
                return;
            }

            // A swarm in the zone's own group is ignored, so an attack never hits its owner.
            if (wholeSwarmCollider.CurrentSwarmController.GetGroupId() == swarmGroupID)
            {
                return;
            }

            if (!targets.Contains(wholeSwarmCollider.CurrentSwarmController))
            {
                targets.Add(wholeSwarmCollider.CurrentSwarmController);
                if (wholeSwarmCollider.CurrentSwarmController.ParentGroup != null)
                {
                    wholeSwarmCollider.CurrentSwarmController.ParentGroup.HandleRangeAttackZoneEntered();
                }
            }

            // Any valid enemy contact ends the attack, because ApplyDamage finishes by destroying
            // the zone.
            ApplyDamage();
        }

        private void ApplyDamage()
        {
            CancelInvoke("ApplyDamage");

            int count = 0;

            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] == null || !targets[i].gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (targets[i].CurrentSubSwarmState == SwarmController.SubSwarmState.Zero)
                {
                    continue;
                }

                // Score counts the boids actually removable from each target, capped at the damage
                // value. With damage 10 and targets of 25 and 4 boids, count becomes 10 + 4 = 14.
                if (targets[i].GetGroupId() != swarmGroupID)
                {
                    if (targets[i].BoidCount > damage)
                    {
                        count += damage;
                    }
                    else
                    {
                        count += targets[i].BoidCount;
                    }
                }

                if (targets[i].ParentGroup != null)
                {
                    // Each target's group is told about the hit with the full damage value, even
                    // though count caps its share of the score.
                    targets[i].ParentGroup.SendHitByAttack(targets[i].GetSwarmId(), swarmGroupID, damage, SwarmController.HitByType.Dragon);
                }
            }

            List<int> targetIDs = new List<int>();
            foreach (SwarmController swarmController in targets)
            {
                if (swarmController != null)
                {
                    targetIDs.Add(swarmController.photonView.ownerId);
                }
            }

            // Score is awarded only on the master client and only when at least one boid was hit.
            // The scorer is either the owner's player account or the group's bot.
            if (PhotonNetwork.isMasterClient && count > 0)
            {
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; ++i)
                {
                    SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroupController.GetGroupId() == swarmGroupID)
                    {
                        if (swarmGroupController.IsPlayerGroup())
                        {
                            LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(), photonView.owner.UserId, count, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
                        }
                        else
                        {
                            LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(), swarmGroupController.GetComponent<SwarmGroupAIController>().BotPlayer, count, 0, 0, 0, LeaderboardController.PointIncreaseSource.Mercenary);
                        }
                        break;
                    }
                }
            }
            
            // The RPC goes to all clients, so each one spawns the explosion and removes its own
            // copy of the zone.
            PhotonNetwork.RPC(photonView, "SendDestroyDragonAttack", PhotonTargets.All, false, new object[0]);
        }

        [PunRPC]
        protected virtual void SendDestroyDragonAttack()
        {
            SpawnFireBallExplosion(transform.position);
        }

        private void SpawnFireBallExplosion(Vector3 position)
        {
            GameObject explosion = FXPool.Instance.GetPooledObject(FXPool.PoolType.FireballDown);
            if (explosion != null)
            {
                // The explosion is placed at a fixed height of 6, whatever the zone's own y
                // position.
                position.y = 6;
                explosion.transform.position = position;
                explosion.SetActive(true);
            }

            DestroyTargetZone();
        }

        private void DestroyTargetZone()
        {
            CancelInvoke("ShowDragonFx");

            // Only the owner may call PhotonNetwork.Destroy. Other clients just deactivate their
            // local copy.
            if (photonView.isMine)
            {
                PhotonNetwork.Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
