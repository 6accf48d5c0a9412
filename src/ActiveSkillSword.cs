/*
 * Runs the sword active skill across the network and announces its phases through static events.
 * UseSkill sends an RPC to every client, the sender included. Each client then starts the timed
 * coroutine, tells every swarm in the group to attack, and uses up skill health and starts the
 * cooldown. The coroutine raises the start event at once, an activate event per swarm after 0.2
 * seconds, and a deactivate event 0.5 seconds later. Listeners get the group id or the
 * SwarmController, plus the star level.
 */
using System.Collections;
using JalraRia.SwarmLogic;
using UnityEngine;

public class ActiveSkillSword : JalraRia.ActiveSkills.ActiveSkill
{
    public delegate void OnUseActiveSkillSwordHandler(SwarmController swarmController, bool isActive, int level);

    public delegate void OnInitActiveSkillSwordHandler(int groupId, JalraRia.ActiveSkills.ActiveSkillData skillData);

    public delegate void OnDeactivateActiveSkillSwordHandler(int groupId);

    public delegate void OnSwordUsageStartHandler(int groupId);

    public static event OnUseActiveSkillSwordHandler OnUseActiveSkillSword;
    public static event OnInitActiveSkillSwordHandler OnInitActiveSkillSword;
    public static event OnDeactivateActiveSkillSwordHandler OnDeactivateActiveSkillSword;
    public static event OnSwordUsageStartHandler OnSwordUsageStart;

    public override bool UseSkill(object param)
    {
        // If the base check fails, nothing is sent.
        if (!base.UseSkill(null))
            return false;

        SendActivateSwordAttack();

        return true;
    }

    public override void InitSkillData(JalraRia.ActiveSkills.ActiveSkillData skillData)
    {
        base.InitSkillData(skillData);
        if (OnInitActiveSkillSword != null)
        {
            // Listeners receive the group id together with the data of this skill.
            OnInitActiveSkillSword(SwarmGroupController.GetGroupId(), skillData);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (OnDeactivateActiveSkillSword != null)
        {
            OnDeactivateActiveSkillSword(SwarmGroupController.GetGroupId());
        }
    }

    protected void SendActivateSwordAttack()
    {
         PhotonNetwork.RPC(photonView, "RequestOnActivateSwordAttack", PhotonTargets.All, false);
    }

    private IEnumerator StartSwordAttack()
    {
        if (OnSwordUsageStart != null)
        {
            OnSwordUsageStart(SwarmGroupController.GetGroupId());
        }
        // The activate and deactivate events fire 0.2 seconds and 0.7 seconds after the start.
        yield return new WaitForSeconds(0.2f);
 
        if (OnUseActiveSkillSword != null)
        {
            // The swarm list is read again on every pass and after each wait, so swarms added or
            // removed meanwhile are honored. Null entries are skipped.
            for (int i = 0; i < SwarmGroupController.GetSwarms().Count; i++)
            {
                if (SwarmGroupController.GetSwarms()[i] != null)
                {
                    OnUseActiveSkillSword(SwarmGroupController.GetSwarms()[i], true, ActiveSkillData.Stars);
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
        if (OnUseActiveSkillSword != null)
        {
            for (int i = 0; i < SwarmGroupController.GetSwarms().Count; i++)
            {
                if (SwarmGroupController.GetSwarms()[i] != null)
                {
                    OnUseActiveSkillSword(SwarmGroupController.GetSwarms()[i], false, ActiveSkillData.Stars);
                }
            }
        }
    }

    [PunRPC]
    protected void RequestOnActivateSwordAttack()
    {
        // The coroutine runs in parallel, so the per-swarm StartSwordAttack calls below run at
        // once, before the delayed events.
        StartCoroutine(StartSwordAttack());

        var swarms = SwarmGroupController.GetSwarms();
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null)
            {
                swarms[i].StartSwordAttack();
            }
        }
        ReduceSkillHealth();
        StartCoolDown();
    }

    public int GetActiveSkillStars()
    {
        return ActiveSkillData.Stars;
    }
}
