/*
 * Runs a two-step aimed range attack for a swarm group. A UseSkill call without a Vector3 sends an
 * RPC to all clients that toggles the group between aiming (RangeAttack state, camera zoomed out)
 * and normal (camera zoomed back in); a call with a Vector3 target fires. Firing spends skill
 * health and builds a target zone at the point from the skill damage, a radius that grows with
 * group strength and a fixed air time. It then sends a second RPC in which every client plays the
 * launch on each swarm, resets the state, starts the cool down and raises OnRangeAttackFired. The
 * mastery stars read in InitSkillData decide which special siege boids the swarms carry.
 */
using DG.Tweening;
using Photon;
using System;
using System.Collections.Generic;
using JalraRia.FX;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using UnityEngine;
using JalraRia.Tutorial;

namespace JalraRia.ActiveSkills
{
    public class ActiveSkillRangeAttack : ActiveSkill
    {
        #region Structs
        /// <summary>
        /// Values handed to the target zone: both damage fields take the same skill damage, the
        /// radius scales with group strength and the impact delay comes from balancing.
        /// </summary>
        public struct RangeAttackInfo
        {
            public int DamageVitality;
            public int DamageEnergy;
            public float ImpactRadius;
            public float TimeTillImpact;
        }

        #endregion


        #region Events
        /// <summary>
        /// The two zoom events fire only for the owning client's player group, while the aborted,
        /// initialized and fired events fire on every client and pass isMine and isPlayerGroup so
        /// listeners can filter.
        /// </summary>
        public static event OnZoomInCameraRangeAttackHandler OnZoomInCameraForRangeAttack;
        public static event OnRangeAttackAbortedHandler OnRangeAttackAborted;
        public static event OnRangeAttackFiredHandler OnRangeAttackFired;
        public static event OnZoomOutCameraForRangeAttackHandler OnZoomOutCameraForRangeAttack;
        public static event OnRangeAttackInitializedHandler OnRangeAttackInitialized;

        public delegate void OnZoomInCameraRangeAttackHandler();
        public delegate void OnRangeAttackAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
        public delegate void OnZoomOutCameraForRangeAttackHandler(bool isHeroRangeAttack, int zoomFactor);
        public delegate void OnRangeAttackInitializedHandler(int swarmID, bool isMine, bool isPlayerGroup);
        /// <summary>
        /// origin (GroupCenter of swarm), action groupID, isMine, isPlayerGroup
        /// </summary>
        public delegate void OnRangeAttackFiredHandler(Vector3 origin, int grouID, bool isMine, bool isPlayerGroup);

        #endregion


        #region Methods

        /// <summary>
        /// Inits the skill data.
        /// </summary>
        /// <param name="skillData">Skill data.</param>
        public override void InitSkillData(ActiveSkillData skillData)
        {
            base.InitSkillData(skillData);

            // handle mastery stars
            switch (skillData.Stars)
            {
                // Stars map to siege units: 1 gives a ballista only, 2 a catapult only, 3 both,
                // and any other value, such as 0 or 4, neither. The flags are set before the swarm
                // loop below reads them.
                case 1:
                    SwarmGroupController.HasCatapult = false;
                    SwarmGroupController.HasBallista = true;
                    break;
                case 2:
                    SwarmGroupController.HasCatapult = true;
                    SwarmGroupController.HasBallista = false;
                    break;
                case 3:
                    SwarmGroupController.HasCatapult = true;
                    SwarmGroupController.HasBallista = true;
                    break;
                default:
                    SwarmGroupController.HasCatapult = false;
                    SwarmGroupController.HasBallista = false;
                    break;
            }

            // add special boids to swarms
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            foreach (var swarm in swarms)
            {
                // With 3 stars a swarm receives both special boids, each sized by the current
                // group strength.
                if (SwarmGroupController.HasBallista)
                {
                    swarm.AddSpecialBoid(BoidPool.PoolType.Ballista, SwarmGroupController.GetGroupStrength());
                }

                if (SwarmGroupController.HasCatapult)
                {
                    swarm.AddSpecialBoid(BoidPool.PoolType.Catapult, SwarmGroupController.GetGroupStrength());
                }
            }
        }

        /// <summary>
        /// Uses the skill.
        /// </summary>
        public override bool UseSkill(object param)
        {
            // Both the aim toggle and the fire path need the base check to pass; true is returned
            // for either path, even when CanUseSkill fails and no prepare RPC is sent.
            if (!base.UseSkill(null))
            {
                return false;
            }

            // if param is no target position
            if (!(param is Vector3))
            {
                // send prepare message
                if (CanUseSkill())
                {
                    // The RPC goes to all clients including this one, so the toggle in
                    // PrepareRangeAttack runs everywhere; a second call while aiming cancels the
                    // aim instead of starting it.
                    SendPrepareRangeAttack();
                }
            }
            else
            {
                FireRangeAttack((Vector3)param);
            }
            return true;
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        protected override void OnDisable()
        {
            // Clearing both flags undoes whatever InitSkillData set, whatever the star level.
            base.OnDisable();
            SwarmGroupController.HasCatapult = false;
            SwarmGroupController.HasBallista = false;
        }

        #region PreWarming the range attack

        /// <summary>
        /// Prepares the range attack for the timetillimpact of the boids to find their target and prepare their positions.
        /// </summary>
        void PrepareRangeAttack()
        {
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();

            // already in the choose arrow state --> abort it
            if (SwarmGroupController.GetCurrentSwarmState() == SwarmController.SwarmState.RangeAttack)
            {
                // Already being in RangeAttack means this call is a cancel: the state returns to
                // Normal, the owner's camera zooms back in, listeners hear of the abort and each
                // swarm is switched back.
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);

                if (photonView.isMine && SwarmGroupController.IsPlayerGroup())
                {
                    if (OnZoomInCameraForRangeAttack != null)
                    {
                        OnZoomInCameraForRangeAttack();
                    }
                }

                // call event for indicator
                if (OnRangeAttackAborted != null)
                {
                    OnRangeAttackAborted(SwarmGroupController.GetGroupId(), photonView.isMine, SwarmGroupController.IsPlayerGroup());
                }

                // send the boids back to normal
                for (int i = 0; i < swarms.Count; i++)
                {
                    if (swarms[i] != null)
                    {
                        swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                    }
                }
            }
            // just initialize the state, wait for the player to click
            else
            {
                // Entering aim mode only changes state and camera; nothing is spent until
                // FireRangeAttack receives a target position.
                SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.RangeAttack);

                if (photonView.isMine && SwarmGroupController.IsPlayerGroup())
                {
                    if (OnZoomOutCameraForRangeAttack != null)
                    {
                        // False marks this as a skill rather than a hero range attack, with zoom
                        // factor 1.
                        OnZoomOutCameraForRangeAttack(false, 1);
                    }
                }

                // call event for indicator
                if (OnRangeAttackInitialized != null)
                {
                    OnRangeAttackInitialized(SwarmGroupController.GetGroupId(), photonView.isMine, SwarmGroupController.IsPlayerGroup());
                }

                // send the boids to rangeattack
                for (int i = 0; i < swarms.Count; i++)
                {
                    if (swarms[i] != null)
                    {
                        swarms[i].SwitchRangeAttack(SwarmController.SwarmState.RangeAttack);
                    }
                }
            }
        }

        #endregion


        // attack to a certain position
        void FireRangeAttack(Vector3 targetPos)
        {
            // During the ArrowFestival live mission shots cost no skill health, and StartCoolDown
            // uses a separate balancing cool down there as well.
            if (LiveMissionController.Instance.GetCurrentLiveMissionType() != LiveMissionType.ArrowFestival)
            {
                ReduceSkillHealth();
            }

            // get range attack info (damage, radius, etc.)
            RangeAttackInfo rangeAttackInfo = GetRangeAttackInfo();

            // determine the direction of the attack
            Enums.Direction direction = SwarmGroupController.GetRangeAttackDirection(targetPos);

            // create the attack
            UnitCreator.Instance.CreateRangeAttackTargetZone(targetPos, rangeAttackInfo.DamageVitality, rangeAttackInfo.DamageEnergy, rangeAttackInfo.ImpactRadius,
                rangeAttackInfo.TimeTillImpact, (byte)ActiveSkillData.Stars, SwarmGroupController.GetGroupId(), direction);
            // This client builds the zone; the RPC then has every client, this one included, play
            // the launch on its swarms, reset the state and start the cool down.
            SendFireRangeAttack();

            // hide gui on rangeattack in tutorial mission 9
            if (TutorialController.Instance.IsInTutorial && MissionController.Instance.GetCurrentMission() != null
                    && MissionController.Instance.GetCurrentMission().MissionID.Equals("9"))
            {
                // Hides the game UI after the shot, only while in the tutorial and on the mission
                // whose ID is 9.
                GUIController.Instance.ShowGameUI(false, false);
            }

        }

        // ==============================================================================
        // NETWORKING START

        /// <summary>
        /// Sends the prepare range attack.
        /// </summary>
        public void SendPrepareRangeAttack()
        {
            PhotonNetwork.RPC(photonView, "RequestOnPrepareRangeAttack", PhotonTargets.All, false);
        }

        [PunRPC]
        void RequestOnPrepareRangeAttack()
        {
            PrepareRangeAttack();
        }

        // fire range attack
        protected void SendFireRangeAttack()
        {
            PhotonNetwork.RPC(photonView, "RequestOnFiredRangeAttack", PhotonTargets.All, false);
        }

        [PunRPC]
        protected void RequestOnFiredRangeAttack()
        {
            // fire all swarms
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    // Calls the per-swarm overload, not the targeted one, so no health is spent
                    // and no further zone or RPC is created here.
                    FireRangeAttack(swarms[i]);
                }
            }

            // The group state is reset after the swarms are fired, so a later UseSkill without a
            // target starts a new aim rather than cancelling one.
            SwarmGroupController.SetCurrentSwarmState(SwarmController.SwarmState.Normal);

            // close the GUI after the skill is used
            if (photonView.isMine && SwarmGroupController.IsPlayerGroup())
            {
                if (OnZoomInCameraForRangeAttack != null)
                {
                    OnZoomInCameraForRangeAttack();
                }
            }

            // Runs on every client through the RPC, so each copy of the skill begins its cool
            // down.
            StartCoolDown();

            // call event for indicator
            if (OnRangeAttackFired != null)
            {
                OnRangeAttackFired(SwarmGroupController.GetGroupCenter(), SwarmGroupController.GetGroupId(), photonView.isMine, SwarmGroupController.IsPlayerGroup());
            }
        }

        // NETWORKING END
        // ==============================================================================


        /// <summary>
        /// Starts the cool down.
        /// </summary>
        public override void StartCoolDown()
        {
            // The override only picks the duration: ActiveSkillData.CoolDown normally, or
            // LiveMissionRangeAttackCoolDown from Balancing during ArrowFestival. The choice is
            // written to the inherited coolDown field before the base method starts the timer.
            int coolDownValue = ActiveSkillData.CoolDown;

            // custom cool down for arrow festival
            coolDown = LiveMissionController.Instance.GetCurrentLiveMissionType() == LiveMissionType.ArrowFestival ? Balancing.Instance.LiveMissionRangeAttackCoolDown : coolDownValue;
            base.StartCoolDown();
        }

        /// <summary>
        /// Gets the range attack info.
        /// </summary>
        /// <returns>The range attack info.</returns>
        public RangeAttackInfo GetRangeAttackInfo()
        {
            int swarmStrength = SwarmGroupController.GetGroupStrength();
            // The radius grows linearly with group strength: with a base of 2, steps of 0.5 and
            // strength 4, the radius is 2 + 0.5 * 4 = 4.
            RangeAttackInfo rangeAttackInfo = new RangeAttackInfo()
            {
                DamageVitality = ActiveSkillData.Damage,
                DamageEnergy = ActiveSkillData.Damage,
                ImpactRadius = Balancing.Instance.BaseRadius + Balancing.Instance.RadiusSteps * swarmStrength,
                TimeTillImpact = GetRangeAttackArrowAirTime()
            };

            return rangeAttackInfo;
        }

        public float GetRangeAttackArrowAirTime()
        {
            // Air time is a single balancing value, the same whatever the distance to the target.
            return Balancing.Instance.RangeAttackDelay;
        }

        /// <summary>
        /// Plays the launch visuals for one swarm. The state change comes first, so even an
        /// invisible swarm is reset; only visible swarms play the animation and the arrow effect.
        /// </summary>
        void FireRangeAttack(SwarmController swarm)
        {
            // set back to normal and let him pool all boids that are specials
            swarm.ChangeState(SwarmController.SwarmState.Normal);

            // don't fire invisible ones
            if (!swarm.IsVisible)
                return;

            swarm.SetAnimationToBoids(SwarmController.SwarmAnimation.RangeAttack, swarm.SwarmDirection);

            // play the arrow whoosh fx, depending on the stars level
            GameObject pooledFX;
            // Stars of 2 or more use the stronger whoosh effect, and stars of 0 or 1 use the basic
            // one.
            if (ActiveSkillData.Stars > 1)
            {
                pooledFX = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_2);
            }
            else
            {
                pooledFX = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_1);
            }

            // The pool can return null, in which case no effect is shown.
            if (pooledFX != null)
            {
                pooledFX.transform.position = swarm.transform.position;
                pooledFX.SetActive(true);
            }
        }

        #endregion

    }
}
