/*
 * Debug panel whose public handlers are wired to UI buttons and call straight into the game's
 * singletons. They grant or clear currency, move nation and hero levels, reset upgrades and the
 * tutorial, toggle the master-client exchange, trigger cloud save and load, and step through
 * missions. Awake hides the panel in non-debug builds, and the two serialized labels show the
 * toggle state and the current mission id.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using JalraRia;

public class PlayTest : MonoBehaviour
{
    [SerializeField]
    private Text masterClientExchangeText;

    [SerializeField]
    private Text changeMissionIndexText;

    public void ActionAddGold()
    {
        Player.Instance.AddReward(new Reward(RewardType.Gold, 5000));
    }

    public void ActionResetGold()
    {
        // Removes the balance as read at call time, cast to int, so the nation's gold is taken
        // down by its current amount.
        Player.Instance.CurrentNation.RemoveGold((int)Player.Instance.CurrentNation.Gold);
    }

    public void ActionAddRubies()
    {
        Player.Instance.AddReward(new Reward(RewardType.Rubies, 500));
    }

    public void ActionResetRubies()
    {
        Player.Instance.RemoveRubies((int)Player.Instance.Rubies);    
    }

    public void ActionLevelUpNation()
    {
        Player.Instance.TestLevelUpNation();
    }

    public void ActionLevelDownNation()
    {
        Player.Instance.TestLevelDownNation();
    }

    public void ActionLevelUpHero()
    {
        Player.Instance.TestLevelUpHero();
    }

    public void ActionLevelDownHero()
    {
        Player.Instance.TestLevelDownHero();
    }

    public void ActionResetUpgrades()
    {
        UpgradeController.Instance.ResetAllUpgrades();
    }

    public void ActionResetTutorial()
    {
        // The step is rewound before the start call so the tutorial replays from its first step.
        TutorialController.Instance.CurrentTutorialStep = 0;
        TutorialController.Instance.StartInGameTutorial();
    }

    public void ActionHidePlayTest()
    {
        gameObject.SetActive(false);
    }

    public void ActionOnMasterClientExchange()
    {
        // The label always names the action the next click will take, so it reads the opposite of
        // the new state.
        if (NetworkController.Instance.UseMasterClientExchange)
        {
            NetworkController.Instance.UseMasterClientExchange = false;
            masterClientExchangeText.text = "Activate MC exchange";
        }
        else
        {
            NetworkController.Instance.UseMasterClientExchange = true;
            masterClientExchangeText.text = "Deactivate MC exchange";
        }
    }

    public void ActionTestCloudSave()
    {
        SaveController.Instance.Save();
    }

    public void ActionTestCloudLoad()
    {
        SaveController.Instance.SyncCloudSave();
    }


    public void ActionChangeMission() {

        Mission nextMission = MissionController.Instance.SetNextBattleQuest();
        // The label is refreshed from the mission that SetNextBattleQuest returns.
        changeMissionIndexText.text = "Current Missionindex " + nextMission.MissionID;
    }

    private void Awake()
    {
        // Debug.isDebugBuild is true in the editor and in development builds, so only release
        // builds lose the panel.
        if (!Debug.isDebugBuild)
            ActionHidePlayTest();
    }

    void OnEnable()
    {
        // Both checks keep the label untouched when the panel is enabled before a mission
        // controller or current mission exists.
        if (MissionController.Instance != null && MissionController.Instance.GetCurrentMission() != null)
            changeMissionIndexText.text = "Current Missionindex " + MissionController.Instance.GetCurrentMission().MissionID;
    }
}
