/*
 * Runs the networked target area of a hero range attack. It grows in size, plays a pooled effect
 * shortly before impact and, at impact, hits every swarm inside, sets off the bombs inside, raises
 * an event, awards score on the master and removes itself. Both delays are measured from the
 * instantiation timestamp so that clients land together. Unlike the bomb, ApplyDamage runs on
 * every client without a master check and hits swarms directly.
 */
using System.Collections.Generic;
using JalraRia.FX;
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class HeroRangeAttackTargetZone : Photon.MonoBehaviour
    {
        /// <summary>
        /// Passes the zone's Photon owner id, the owner ids of the targets (which may repeat) and
        /// the zone's position.
        /// </summary>
        public delegate void OnHeroRangeAttackArrowsHitTargetAreaHandler(int attackerOwnerId, List<int> targets, Vector3 origin);
        public static event OnHeroRangeAttackArrowsHitTargetAreaHandler OnRangeAttackArrowsHitTargetArea;

        [SerializeField] private float fxImpactOffset = 0.75f;

        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Network time at which the zone was created.
        /// </summary>
        private double startTime;
        private List<SwarmController> targets = new List<SwarmController>();
        private List<BombImpactZone> bombs = new List<BombImpactZone>();

        private int damage;
        private float size;
        /// <summary>
        /// Seconds from creation to impact; the default is replaced by the instantiation data.
        /// </summary>
        private float delay = 2.5f;
        private Enums.EffectType effectType;
        private bool isFullUpgrade;
        private int swarmGroupID;

        private void Awake ()
        {
            transform.localScale = Vector3.one * 0.001f;
        }

        private void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // Offline, the current network time is used; online, the message timestamp is used, so
            // a late receipt shortens the waits. For example, created at 100.0 s and received at
            // 100.4 s with delay 2.5 and offset 0.75, CreateFx runs after 1.35 s and ApplyDamage
            // after 2.1 s.
            startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;
            damage = (int)photonView.instantiationData[0];
            size = (float)photonView.instantiationData[1];
            delay = (float)photonView.instantiationData[2];
            // The effect type arrives as a byte and is then cast to the enum.
            effectType = (Enums.EffectType)(byte)photonView.instantiationData[3];
            isFullUpgrade = (bool)photonView.instantiationData[4];
            swarmGroupID = (int)photonView.instantiationData[5];

            DG.Tweening.DOTween.To(ScaleUp, 0, 1, delay / 2).SetEase(DG.Tweening.Ease.OutBounce);

            Invoke("CreateFx", (float)(startTime - PhotonNetwork.time) + delay - fxImpactOffset);

            Invoke("ApplyDamage", (float)(startTime - PhotonNetwork.time) + delay);
        }

        private void ScaleUp(float value)
        {
            // The zone's final scale equals size.
            transform.localScale = Vector3.one * size * value;
        }

        private void CreateFx ()
        {
            // Skips the effect while the sprite is not rendered by any camera.
            if (!spriteRenderer.isVisible)
            {
                return;
            }
            GameObject pooledObject = null;
            // Only LightningStrike has an effect; a full upgrade picks the second pool.
            switch (effectType)
            {
                case Enums.EffectType.LightningStrike:
                    if (isFullUpgrade)
                    {
                        pooledObject = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_2);
                    }
                    else
                    {
                        pooledObject = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_1);
                    }
                    break;
            }

            // Other effect types, or an empty pool, produce no effect.
            if (pooledObject == null)
            {
                return;
            }

            pooledObject.transform.position = transform.position;

            pooledObject.SetActive(true);
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget"))
            {
                return;
            }
            // Every bomb trigger, the zone's own owner's bombs included, is recorded, and entries
            // may repeat.
            BombTrigger bombTrigger = collider.GetComponent<BombTrigger>();
            if (bombTrigger != null)
            {
                bombs.Add(bombTrigger.bombScript);
                return;
            }
            WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
            {
                return;
            }
            if (!targets.Contains(wholeSwarmCollider.CurrentSwarmController))
                targets.Add(wholeSwarmCollider.CurrentSwarmController);
        }

        /// <summary>
        /// Only WholeSwarm exits remove targets; recorded bombs stay listed.
        /// </summary>
        private void OnTriggerExit(Collider collider)
        {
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
        }

        private void ApplyDamage()
        {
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
                // Each client applies this hit locally to its own copy of the target.
                targets[i].HitByRangeAttack(swarmGroupID, damage, 0, SwarmController.HitByType.HeroRangeAttack);
            }

            foreach (var bomb in bombs)
            {
                if (bomb != null)
                {
                    // Passes the attacker's group to the bomb, which marks itself as
                    // remote-triggered, so swarms leaving its zone cannot cancel it.
                    bomb.TriggerBombByAttack(0, swarmGroupID);
                }
            }
            var targetOwnerIds = new List<int>();
            
            foreach (var target in targets)
            {
                if (target != null)
                    targetOwnerIds.Add(target.photonView.ownerId);
            }
            
            if (OnRangeAttackArrowsHitTargetArea != null)
            {
                OnRangeAttackArrowsHitTargetArea(photonView.ownerId, targetOwnerIds, this.transform.position);
            }
            
            // Only the master awards the score, computed as in the bomb: the smaller of BoidCount
            // and damage for each enemy.
            if (PhotonNetwork.isMasterClient && score > 0)
            {
                for (var index = 0; index < SwarmsController.Instance.GetAllSwarmGroups().Count; index++)
                {
                    var swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[index];
                    if (swarmGroupController.GetGroupId() == swarmGroupID)
                    {
                        if (swarmGroupController.IsPlayerGroup())
                        {
                            // A player is credited through this zone owner's UserId, not through
                            // the group's owner.
                            LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(),
                                photonView.owner.UserId, score, 0, 0, 0,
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
            
            // The zone removes itself right after impact.
            DestroyTargetZone();
        }

        private void DestroyTargetZone ()
        {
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
