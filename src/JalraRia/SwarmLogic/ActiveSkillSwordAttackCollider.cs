/*
 * Gives a swarm's sword active skill its hit area, and resolves sword hits on other swarms. A use
 * event enables one of three colliders, picked by the skill's star level, and clears the list of
 * swarms already hit. On the master client, each new enemy swarm touched during that use receives
 * one sword fight request. The damage is the skill's damage, capped at the defender's boid count.
 * The transform's scale follows the swarm collider size plus the balancing sword radius. The sword
 * effect is re-initialised or stopped in response to skill, live-mission and golden-goat events.
 */
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia.SwarmLogic {
    public class ActiveSkillSwordAttackCollider : MonoBehaviour {
        public SwarmController CurrentSwarmController;
        [SerializeField]
        ActiveSkillSwordFx swordAttackFx;
        [SerializeField]
        Collider colliderLevel1, colliderLevel2, colliderLevel3;

        ActiveSkill activeSwordSkill;
        /// <summary>
        /// Sword reach added to the parent scale in GetNewLocalScale; it is refreshed from
        /// balancing on enable and on deactivation.
        /// </summary>
        Vector3 normalScale = Vector3.one;
        Vector3 smallScale = Vector3.one * .01f;

        /// <summary>
        /// Swarm ids already hit during the current sword use. It is cleared on every use event, so
        /// each swarm takes at most one sword hit per use.
        /// </summary>
        List<int> hitIDs = new List<int>();

        void OnEnable() {
            tag = "Swarm";

            normalScale = Vector3.one * Balancing.Instance.SkillSwordAttackRadius;

            // Passing -1 matches no level, so all three colliders start disabled until a use event
            // arrives.
            EnableCollider(-1);
            // Cancels any pending Invoke of ResetColliderTransformScale before applying the scale
            // directly, so a delayed reset cannot override it later.
            CancelInvoke("ResetColliderTransformScale");
            ResetColliderTransformScale();

            SwarmGroupController parentGroup = CurrentSwarmController.ParentGroup;
            if (parentGroup != null) {
                activeSwordSkill = parentGroup.GetActiveSkill(ActiveSkillType.Sword);
                if (activeSwordSkill != null) {

                    swordAttackFx.Init(activeSwordSkill.GetActiveSkillData().Stars);
                }
            }

            ActiveSkillSword.OnUseActiveSkillSword += HandleOnUseActiveSkillSword;
            ActiveSkillSword.OnInitActiveSkillSword += HandleOnInitActiveSkillSword;
            ActiveSkillSword.OnDeactivateActiveSkillSword += HandleOnDeactivateActiveSkillSword;
            SwarmCenter.OnUpdateSwarmColliderSize += HandleOnUpdateSwarmColliderSize;
            LiveMission.LiveMissionGoldenGoat.OnPlayerBecomeGoldenGoat += HandleOnPlayerBecomeGoldenGoat;
            LiveMission.LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
        }

        void OnDisable() {
            ActiveSkillSword.OnUseActiveSkillSword -= HandleOnUseActiveSkillSword;
            ActiveSkillSword.OnInitActiveSkillSword -= HandleOnInitActiveSkillSword;
            SwarmCenter.OnUpdateSwarmColliderSize -= HandleOnUpdateSwarmColliderSize;
            ActiveSkillSword.OnDeactivateActiveSkillSword -= HandleOnDeactivateActiveSkillSword;
            LiveMission.LiveMissionGoldenGoat.OnPlayerBecomeGoldenGoat -= HandleOnPlayerBecomeGoldenGoat;
            LiveMission.LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
        }

        void HandleOnLiveMissionFinished(string winnerName, int winnerID) {
            if (activeSwordSkill != null) {
                swordAttackFx.Init(activeSwordSkill.GetActiveSkillData().Stars);
            }
        }

        /// <summary>
        /// When this swarm's group becomes the golden goat, the sword effect stops. For every other
        /// group, it is re-initialised with the skill's stars.
        /// </summary>
        void HandleOnPlayerBecomeGoldenGoat(int playerId) {
            if (CurrentSwarmController.GetGroupId() != playerId) {
                if (activeSwordSkill != null) {
                    swordAttackFx.Init(activeSwordSkill.GetActiveSkillData().Stars);
                }
            }
            else {
                swordAttackFx.Stop();
            }
        }

        void HandleOnDeactivateActiveSkillSword(int groupId) {
            if (CurrentSwarmController.GetGroupId() != groupId) { return; }

            normalScale = Vector3.one * Balancing.Instance.SkillSwordAttackRadius;

            EnableCollider(-1);
            CancelInvoke("ResetColliderTransformScale");
            ResetColliderTransformScale();
            swordAttackFx.Stop();
        }

        /// <summary>
        /// Each use event is filtered to this swarm's controller. An active use enables the
        /// collider matching the star count, so stars outside 1–3 enable none, while an inactive
        /// one disables all three.
        /// </summary>
        void HandleOnUseActiveSkillSword(SwarmController swarmController, bool isActive, int stars) {
            if (CurrentSwarmController != swarmController) {
                return;
            }

            hitIDs.Clear();

            if (!isActive) {
                EnableCollider(-1);
            }
            else {
                swordAttackFx.PlayAnimation(stars);
                EnableCollider(stars);
            }
        }

        void HandleOnInitActiveSkillSword(int groupId, ActiveSkillData activeSkillData) {
            if (CurrentSwarmController.GetGroupId() != groupId) { return; }
            swordAttackFx.Init(activeSkillData.Stars);
        }

        void HandleOnUpdateSwarmColliderSize(int swarmId, float colliderSize) {
            if (CurrentSwarmController.GetSwarmId() != swarmId) {
                return;
            }
            // Example: a collider size of 2 and a sword radius of 3 give (2+3)/2 = 2.5 on x and z,
            // with y kept at 1.
            transform.localScale = GetNewLocalScale(Vector3.one * colliderSize);
        }

        void OnTriggerEnter(Collider collider) {
            // Only the master client resolves sword hits, so each fight request is sent once
            // rather than by every client.
            if (!PhotonNetwork.isMasterClient) { return; }

            //check if it's a swarm
            if (collider.gameObject.layer != LayerMask.NameToLayer("Swarm")) {
                return;
            }

            //check if it's the other collider for the same swarm
            SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider>();
            if (swarmCollider == null) { return; }

            //only fight active swarms
            if (!swarmCollider.gameObject.activeInHierarchy) {
                return;
            }

            //cannot attack own swarms
            if (CurrentSwarmController.GetSwarmId() == swarmCollider.CurrentSwarmController.GetSwarmId()) {
                return;
            }

            //only fight swarms that don't search for a fight
            if (swarmCollider.CurrentSwarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.Fighting) {
                return;
            }

            if (hitIDs.Contains(swarmCollider.CurrentSwarmController.GetSwarmId())) { return; }

            hitIDs.Add(swarmCollider.CurrentSwarmController.GetSwarmId());

            int swarmIdAttacker = CurrentSwarmController.GetSwarmId();
            int swarmIdDefender = swarmCollider.CurrentSwarmController.GetSwarmId();

            // Example: a defender with 5 boids hit by a skill dealing 8 damage takes 5. This line
            // also requires the parent group to still have an active sword skill.
            int swordSkillDamage = Mathf.Min(swarmCollider.CurrentSwarmController.GetCurrentBoidCount(), CurrentSwarmController.ParentGroup.GetActiveSkill(ActiveSkillType.Sword).GetActiveSkillData().Damage);

            CurrentSwarmController.ParentGroup.SendFightSwarms(swarmIdAttacker, swarmIdDefender, true, swordSkillDamage, SwarmController.FightType.Sword);
        }

        void ResetColliderTransformScale() {
            transform.localScale = GetNewLocalScale();
        }

        /// <summary>
        /// Exactly one collider is enabled for levels 1, 2 or 3; any other value disables all of
        /// them.
        /// </summary>
        void EnableCollider(int level) {
            colliderLevel1.enabled = level == 1;
            colliderLevel2.enabled = level == 2;
            colliderLevel3.enabled = level == 3;
        }

        /// <summary>
        /// Uses the grandparent's scale as the base when no collider size event supplies one.
        /// </summary>
        Vector3 GetNewLocalScale() {
            return GetNewLocalScale(transform.parent.parent.localScale);
        }

        /// <summary>
        /// Adds the sword reach to the base scale, divides by the base x, and flattens y to 1. For
        /// example, a base of (2,2,2) with reach 3 gives (2.5, 1, 2.5).
        /// </summary>
        Vector3 GetNewLocalScale(Vector3 parentScale) {
            Vector3 scale = (parentScale + normalScale) / parentScale.x;
            scale.y = 1;
            return scale;
        }
    }
}
