using System.Collections;
using System.Collections.Generic;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// The hero's teleport: a use without a target toggles aim mode on every client; a use with a
    /// Vector3 target moves the whole army there. From 2 stars on, the arrival also strikes the
    /// armies around the target.
    /// </summary>
    public class ActiveHeroSkillTeleport : ActiveSkill
    {
        #region Events
        public delegate void OnZoomOutCameraForTeleporterHandler(int zoomFactor);
        public delegate void OnZoomInCameraForTeleportHandler();

        /// <summary>
        /// Raised for the local player's army only: aim mode started.
        /// </summary>
        public static event OnZoomOutCameraForTeleporterHandler OnZoomOutCameraForTeleporter;

        /// <summary>
        /// Raised for the local player's army only: aim mode ended (aborted or teleported).
        /// </summary>
        public static event OnZoomInCameraForTeleportHandler OnZoomInCameraForTeleport;
        #endregion

        /// <summary>
        /// Seconds the swarms take to vanish, and again to appear at the target.
        /// </summary>
        private const float teleportAnimationDuration = 0.3f;

        /// <summary>
        /// Seconds from the arrival strike's creation to its impact.
        /// </summary>
        private const float teleporterAttackDelay = 0.5f;

        #region Methods

        public override bool UseSkill(object param)
        {
            if (!base.UseSkill(null))
            {
                return false;
            }

            if (!(param is Vector3))
            {
                PhotonNetwork.RPC(photonView, "RequestOnPrepareTeleport", PhotonTargets.All, false);
            }
            else
            {
                ReduceSkillHealth();
                PhotonNetwork.RPC(photonView, "RequestOnTeleport", PhotonTargets.All, false, (Vector3)param);
            }
            return true;
        }

        private bool IsLocalPlayerArmy()
        {
            return photonView.isMine && SwarmGroupController.IsPlayerGroup();
        }

        /// <summary>
        /// Toggles aim mode: the army waits for its target, or goes back to normal when already
        /// aiming.
        /// </summary>
        [PunRPC]
        void RequestOnPrepareTeleport()
        {
            if (SwarmGroupController.GetCurrentSwarmState() == SwarmController.SwarmState.Teleport)
            {
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);
                if (IsLocalPlayerArmy() && OnZoomInCameraForTeleport != null)
                {
                    OnZoomInCameraForTeleport();
                }

                List<SwarmController> swarms = SwarmGroupController.GetSwarms();
                for (int i = 0; i < swarms.Count; i++)
                {
                    if (swarms[i] != null)
                    {
                        swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                    }
                }
            }
            else
            {
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Teleport);
                if (IsLocalPlayerArmy() && OnZoomOutCameraForTeleporter != null)
                {
                    OnZoomOutCameraForTeleporter((int)SwarmGroupController.GetSwarmUpgrades().CameraZoom);
                }
            }
        }

        [PunRPC]
        void RequestOnTeleport(Vector3 targetPosition)
        {
            StartCoroutine(AnimateTeleportToPoint(targetPosition));
        }

        /// <summary>
        /// The swarms vanish and appear at the target; the owner then creates the arrival strike
        /// (networked, so once for all clients), and the cool down starts everywhere.
        /// </summary>
        private IEnumerator AnimateTeleportToPoint(Vector3 targetPosition)
        {
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].TeleportToPoint(targetPosition, teleportAnimationDuration);
                }
            }

            yield return new WaitForSeconds(teleportAnimationDuration * 2f);

            if (photonView.isMine && ActiveSkillData.Stars >= 2)
            {
                UnitCreator.Instance.CreateTeleporterAttackTargetZone(targetPosition, ActiveSkillData.Damage, ActiveSkillData.Damage,
                    Balancing.Instance.HeroTeleporterAttackRadius, teleporterAttackDelay, SwarmGroupController.GetGroupId());
            }

            SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);
            if (IsLocalPlayerArmy() && OnZoomInCameraForTeleport != null)
            {
                OnZoomInCameraForTeleport();
            }

            StartCoolDown();
        }

        #endregion
    }
}
