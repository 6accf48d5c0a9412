/*
 * Runs a networked bomb that records the swarms and other bombs inside its impact zone and
 * explodes once it is armed. The collider callbacks fill the target lists. TriggerBomb and the
 * remote trigger methods schedule ApplyDamage with Invoke, and wait out the remaining arming time
 * when needed. Only the master client runs ApplyDamage, which sends an RPC so that every client
 * hits the targets, chains to the other bombs, raises OnBombExploded and plays a pooled explosion.
 * Two seconds later the bomb is destroyed or deactivated. OnPhotonInstantiate must run first,
 * because it sets the damage, radius, arming time, group and arming start.
 */
using System.Collections.Generic;
using JalraRia.FX;
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class BombImpactZone : Photon.MonoBehaviour
    {
        /// <summary>
        /// Raised on every client during the explosion RPC, with swarmGroupID as the first argument
        /// and the bomb's position as the second.
        /// </summary>
        public delegate void OnBombExplodedHandler(int ownerId, Vector3 origin);
        public static event OnBombExplodedHandler OnBombExploded;

        [SerializeField] private float fxImpactOffset = 1f;

        [SerializeField] private GameObject damageAreaGo;

        /// <summary>
        /// Pooled explosion effect taken when the bomb explodes; it is returned to FXPool in
        /// DestroyBombPowerUp, or in OnDestroy if the bomb goes away first.
        /// </summary>
        private GameObject explosionFx;

        [SerializeField] 
        private GameObject bombSprite;

        /// <summary>
        /// Used only to time the scale-up tween, which lasts half of this value (1.25 s).
        /// </summary>
        private float detonationTime = 2.5f;

        private int damage;

        private float detonationRadius;

        /// <summary>
        /// Seconds after spawnTime before the bomb can explode immediately; read from the
        /// instantiation data.
        /// </summary>
        private float armedTime;

        /// <summary>
        /// Each swarm controller currently inside the zone, kept once; all of them are hit when the
        /// bomb explodes.
        /// </summary>
        private List<SwarmController> targets = new List<SwarmController>();
        /// <summary>
        /// Other bombs whose triggers entered this zone; entries are never removed and may repeat,
        /// and each is triggered when this bomb explodes.
        /// </summary>
        private List<BombImpactZone> otherBombs = new List<BombImpactZone>();

        /// <summary>
        /// Set by the attack, teleporter and terror goat triggers; it keeps a pending detonation
        /// alive when the zone empties and changes the hit type to TerrorGoat.
        /// </summary>
        private bool isRemoteTriggered;

        private float spawnTime;

        /// <summary>
        /// Group credited with the explosion: it comes from the instantiation data and is replaced
        /// by the attacker's id on a remote trigger. Targets of this group are still hit but earn
        /// no score.
        /// </summary>
        private int swarmGroupID;

        private string ownerUserId;

        /// <summary>
        /// Stops a second explosion once ApplyDamage has run; OnEnable resets it.
        /// </summary>
        private bool isExploded;

        public void OnColiderEnteredImpactZone(Collider collider)
        {
            // Only colliders on the WholeSwarm and RangeAttackTarget layers are considered.
            if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget"))
            {
                return;
            }
            BombTrigger bombTrigger = collider.GetComponent<BombTrigger>();
            // A trigger belonging to a different bomb is recorded for a chain reaction; the bomb's
            // own trigger is excluded by comparing view IDs.
            if (bombTrigger != null && bombTrigger.bombScript.photonView.viewID != this.photonView.viewID)
            {
                otherBombs.Add(bombTrigger.bombScript);
                return;
            }
            WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
            {
                return;
            }
            // The Contains check keeps each swarm in the list only once, even if several of its
            // colliders enter.
            if (!targets.Contains(wholeSwarmCollider.CurrentSwarmController))
                targets.Add(wholeSwarmCollider.CurrentSwarmController);
        }

        public void OnColiderLeftImpactZone (Collider collider)
        {
            // Only WholeSwarm colliders are handled on exit, so bombs recorded in otherBombs stay
            // listed.
            if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
            {
                return;
            }

            WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
            {
                return;
            }
            targets.Remove(wholeSwarmCollider.CurrentSwarmController);

            // When the last swarm leaves a bomb that was set off only by contact, the pending
            // ApplyDamage is cancelled and the bomb stays. A remote trigger cannot be cancelled
            // this way.
            if (targets.Count == 0 && !isRemoteTriggered)
            {
                CancelInvoke("ApplyDamage");
            }
        }

        public void TriggerBombByAttack (float delay, int attackerId)
        {
            TriggerBombByRemote(delay, attackerId);
        }

        public void TriggerBombByTeleporter (int attackerId)
        {
            TriggerBombByRemote(0, attackerId);
        }

        public void TriggerBombByTerrorGoat(int attackerId)
        {
            TriggerBombByRemote(0, attackerId);
        }

        /// <summary>
        /// An armed bomb explodes now, or after the delay. An unarmed bomb is scheduled for the
        /// remaining arming time and the delay is ignored. For example, if it spawned at 10 s with
        /// armedTime 3 and is triggered at 11.2 s, ApplyDamage runs 1.8 s later. Repeated calls can
        /// stack invocations, which ApplyDamage and isExploded collapse.
        /// </summary>
        public void TriggerBomb(float delay = 0)
        {
            if (IsArmed())
            {
                if (delay > 0)
                {
                    Invoke("ApplyDamage", delay);
                }
                else
                {
                    ApplyDamage();
                }
                
            }
            else
            {
                Invoke("ApplyDamage", GetTimeTillArmedInSeconds());
            }
        }

        private bool IsArmed ()
        {
            // The bomb counts as armed from the moment Time.time reaches spawnTime + armedTime.
            return (Time.time >= spawnTime + armedTime);
        }

		private void OnEnable()
		{
            // The bomb starts almost invisible, and the tween started in OnPhotonInstantiate grows
            // it to full size.
            transform.localScale = Vector3.one * 0.001f;
            bombSprite.SetActive(true);
            isExploded = false;
        }

        private void OnDisable()
		{
            // Cancels any pending ApplyDamage and DestroyBombPowerUp calls when the object is
            // deactivated.
            CancelInvoke();
        }

		private void OnDestroy()
		{
            // Returns the effect to the pool if the object is destroyed before DestroyBombPowerUp
            // has freed it.
            if (explosionFx != null)
            {
                FXPool.Instance.FreePooledObject(explosionFx);
            }
        }

		private float GetTimeTillArmedInSeconds()
        {
            if (IsArmed())
                return 0;

            return spawnTime + armedTime - Time.time;
        }

        private void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            
            // The instantiation data is expected in the order int damage, float radius, float
            // arming time, int group; a value of another type makes the cast throw.
            damage = (int)photonView.instantiationData[0];
            detonationRadius = (float)photonView.instantiationData[1];
            armedTime = (float)photonView.instantiationData[2];
            swarmGroupID = (int) photonView.instantiationData[3];

            if (damageAreaGo != null)
            {
                // The damage area is scaled uniformly by the detonation radius.
                damageAreaGo.transform.localScale = UnityEngine.Vector3.one * detonationRadius;
            }

            // Tweens the scale from 0 to 1 over half of detonationTime, with a bounce ease.
            DG.Tweening.DOTween.To(ScaleUp, 0, 1, detonationTime / 2).SetEase(DG.Tweening.Ease.OutBounce);

            // The arming clock starts at the local time this client instantiates the bomb.
            spawnTime = Time.time;
        }

        private void TriggerBombByRemote (float delay, int attackerId)
        {
            // The attacker becomes the credited group before the detonation is scheduled.
            swarmGroupID = attackerId;
            isRemoteTriggered = true;
            TriggerBomb(delay);
        }

        private void ScaleUp (float value)
        {
            transform.localScale = Vector3.one * value;
        }

        private void ApplyDamage()
        {
            // Only the master client decides when the bomb explodes; other clients explode only
            // through the RPC.
            if (!PhotonNetwork.isMasterClient)
            {
                return;
            }

            // Clears any other ApplyDamage calls scheduled by repeated triggers.
            CancelInvoke("ApplyDamage");

            if (isExploded)
            {
                return;
            }

            isExploded = true;

            ShowDestroyBombFx();
        }

        private void DestroyBombPowerUp ()
        {
            if (explosionFx != null)
            {
                FXPool.Instance.FreePooledObject(explosionFx);
                explosionFx = null;
            }

            // The owner destroys the networked object for everyone; other clients only hide their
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

        //In host
        private void ShowDestroyBombFx()
        {
            if (!PhotonNetwork.isMasterClient)
            {
                return;
            }
            // Sent to all clients, the master included, so the explosion logic runs on each
            // client.
            PhotonNetwork.RPC(photonView, "SendShowDestroyBombFx", PhotonTargets.All, false);
        }

        [PunRPC]
        protected virtual void SendShowDestroyBombFx()
        {
            // Score adds, for each enemy target, the smaller of its BoidCount and damage. With
            // damage 5, an enemy with 3 boids adds 3 and one with 8 boids adds 5.
            var score = 0;
            for (int i = 0; i < targets.Count ; i++)
            {
                if (targets[i] == null) continue;
                if (targets[i].gameObject.activeInHierarchy == false) continue;
                if (targets[i].CurrentSubSwarmState == SwarmController.SubSwarmState.Inactive) continue;
                if (targets[i].GetGroupId() != swarmGroupID)
                {
                    score += targets[i].BoidCount > damage ? damage : targets[i].BoidCount;
                    
                }
                // Every active target is sent a hit, including swarms of the credited group. Any
                // remote trigger, attacks and teleporters included, marks the hit as TerrorGoat.
                targets[i].ParentGroup.SendHitByAttack(targets[i].GetSwarmId(), swarmGroupID, damage,
                    isRemoteTriggered ? SwarmController.HitByType.TerrorGoat : SwarmController.HitByType.Bomb);
            }

            foreach (var otherBomb in otherBombs)
            {
                if (otherBomb != null)
                {
                    // Each chained bomb goes off one second later, or when it becomes armed if
                    // that is later.
                    otherBomb.TriggerBomb(1);
                }
            }
            var targetOwnerIds = new List<int>();
            
            foreach (var target in targets)
            {
                if (target != null)
                    targetOwnerIds.Add(target.photonView.ownerId);
            }
            
            if (OnBombExploded != null)
            {
                OnBombExploded(swarmGroupID, this.transform.position);
            }

            // Only the master writes to the leaderboard, so the score is counted once even though
            // this RPC runs on every client.
            if (PhotonNetwork.isMasterClient && score > 0)
            {
                for (var index = 0; index < SwarmsController.Instance.GetAllSwarmGroups().Count; index++)
                {
                    var swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[index];
                    if (swarmGroupController.GetGroupId() == swarmGroupID)
                    {
                        if (swarmGroupController.IsPlayerGroup())
                        {
                            // A player group is credited to its group owner's UserId under
                            // RangeAttack; a bot group is credited to its BotPlayer under
                            // Mercenary.
                            LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(),
                                swarmGroupController.photonView.owner.UserId, score, 0, 0, 0,
                                LeaderboardController.PointIncreaseSource.RangeAttack);
                        }
                        else
                        {
                            LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(),
                                swarmGroupController.GetComponent<SwarmGroupAIController>().BotPlayer, score, 0, 0, 0,
                                LeaderboardController.PointIncreaseSource.Mercenary);
                        }
                        break;
                    }
                }
            }
            
            explosionFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.BombFx);
            if (explosionFx != null)
            {
                explosionFx.transform.position = this.transform.position;
                // The effect scale is fixed at 7 whatever the detonation radius.
                explosionFx.transform.localScale = Vector3.one * 7;

                explosionFx.SetActive(true);

            }
            
            bombSprite.SetActive(false);
            
            // The two-second delay lets the explosion effect play before cleanup.
            Invoke ("DestroyBombPowerUp", 2);
        }
    }
}
