/*
 * Fills a buff summary panel from BuffController's active buffs. On enable it subscribes to buff
 * modifier changes and builds the panel at once, and each change schedules a rebuild one second
 * later. A rebuild hides every element, then shows the inactive marker, one buff, or the two
 * soonest-ending buffs plus an expand marker when there are more than two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SetBuffOverview : MonoBehaviour
{
    [SerializeField] private GameObject BuffsInactive;
    [SerializeField] private SetActiveBuff BuffOne;
    [SerializeField] private SetActiveBuff BuffTwo;
    [SerializeField] private GameObject BuffExpand;

    private void OnEnable()
    {
        BuffController.OnBuffModifierChanged += HandleOnBuffModifierChanged;
        InitBuffOverview();
    }

    private void OnDisable()
    {
        BuffController.OnBuffModifierChanged -= HandleOnBuffModifierChanged;
    }

    private void InitBuffOverview()
    {
        var activeBuffs = BuffController.Instance.GetListOfActiveBuffs();

        // Hiding everything first stops elements from an earlier rebuild from lingering, so each
        // branch below enables only what it shows.
        Reset();
        
        if (activeBuffs.Count == 0)
        {
            BuffsInactive.SetActive(true);
            return;
        }
        
        if (activeBuffs.Count == 1)
        {
            BuffOne.InitActiveBuff(activeBuffs[0]);
            return;
        }

        // Ascending BuffEnd puts the soonest-ending buffs first, so buffs ending in 5, 2 and 9
        // minutes show the 2 and 5 ones.
        List<ActiveBuff> orderedByBuffEnd = activeBuffs.OrderBy(o => o.BuffEnd).ToList();

        if (activeBuffs.Count == 2)
        {
            BuffOne.InitActiveBuff(orderedByBuffEnd[0]);
            BuffTwo.InitActiveBuff(orderedByBuffEnd[1]);
            return;
        }

        BuffOne.InitActiveBuff(orderedByBuffEnd[0]);
        BuffTwo.InitActiveBuff(orderedByBuffEnd[1]);
        BuffExpand.SetActive(true);
    }

    private void HandleOnBuffModifierChanged(BuffEffect.BuffEffectType effect, float newValue)
    {
        // Invoke calls the method by name after one second; the effect and value are ignored and
        // the whole panel is rebuilt.
        Invoke("InitBuffOverview", 1f);
    }

    private void Reset()
    {
        BuffsInactive.SetActive(false);
        BuffOne.gameObject.SetActive(false);
        BuffTwo.gameObject.SetActive(false);
        BuffExpand.SetActive(false);
    }
}
