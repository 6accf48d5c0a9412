using System.Collections.Generic;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// The hero's lightning strike, a two-step hero range attack like the arrow volley: a use
    /// without a target toggles aim mode on every client; a use with a Vector3 target strikes that
    /// point. With 3 stars the strike is fully upgraded.
    /// </summary>
    public class ActiveHeroSkillLightningStrike : ActiveSkill
    {
        #region Events
        public delegate void OnZoomInCameraForRangeAttackHandler();
        public delegate void OnZoomOutCameraForRangeAttackHandler(bool isHeroRangeAttack, int zoomFactor);

        /// <summary>
        /// Raised for the local player's army only: aim mode ended (aborted or struck).
        /// </summary>
        public static event OnZoomInCameraForRangeAttackHandler OnZoomInCameraForRangeAttack;

        /// <summary>
        /// Raised for the local player's army only: aim mode started.
        /// </summary>
        public static event OnZoomOutCameraForRangeAttackHandler OnZoomOutCameraForRangeAttack;
        #endregion

        #region Methods

        public override bool UseSkill(object param)
        {
            if (!base.UseSkill(null))
            {
                return false;
            }

            if (!(param is Vector3))
            {
                PhotonNetwork.RPC(photonView, "RequestOnPrepareLightningStrike", PhotonTargets.All, false);
            }
            else
            {
                FireLightningStrike((Vector3)param);
            }
            return true;
        }

        private bool IsFullUpgrade()
        {
            return ActiveSkillData.Stars >= 3;
        }

        private bool IsLocalPlayerArmy()
        {
            return photonView.isMine && SwarmGroupController.IsPlayerGroup();
        }

        /// <summary>
        /// Toggles aim mode: the swarms switch to the hero range attack, or back to normal when
        /// already aiming.
        /// </summary>
        [PunRPC]
        void RequestOnPrepareLightningStrike()
        {
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();

            if (SwarmGroupController.GetCurrentSwarmState() == SwarmController.SwarmState.HeroRangeAttack)
            {
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);
                if (IsLocalPlayerArmy() && OnZoomInCameraForRangeAttack != null)
                {
                    OnZoomInCameraForRangeAttack();
                }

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
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.HeroRangeAttack);
                if (IsLocalPlayerArmy() && OnZoomOutCameraForRangeAttack != null)
                {
                    OnZoomOutCameraForRangeAttack(true, (int)SwarmGroupController.GetSwarmUpgrades().CameraZoom);
                }

                for (int i = 0; i < swarms.Count; i++)
                {
                    if (swarms[i] != null)
                    {
                        swarms[i].SwitchRangeAttack(SwarmController.SwarmState.HeroRangeAttack);
                    }
                }
            }
        }

        /// <summary>
        /// The skill health is worn and the strike zone created on the striking client only; the
        /// RPC then plays the effects and starts the cool down on all clients.
        /// </summary>
        void FireLightningStrike(Vector3 targetPos)
        {
            ReduceSkillHealth();

            UnitCreator.Instance.CreateHeroRangeAttackTargetZone(targetPos, ActiveSkillData.Damage, ActiveSkillData.Damage, Balancing.Instance.HeroAttackRadius,
                Balancing.Instance.RangeAttackDelay, Enums.EffectType.LightningStrike, IsFullUpgrade(), SwarmGroupController.GetGroupId());

            PhotonNetwork.RPC(photonView, "RequestOnFiredLightningStrike", PhotonTargets.All, false);
        }

        [PunRPC]
        void RequestOnFiredLightningStrike()
        {
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].SetHeroSkillFx(Enums.EffectType.LightningStrike, IsFullUpgrade(), 0f);
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }

            SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);

            if (IsLocalPlayerArmy() && OnZoomInCameraForRangeAttack != null)
            {
                OnZoomInCameraForRangeAttack();
            }

            StartCoolDown();
        }

        #endregion
    }
}
