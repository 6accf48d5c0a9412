/*
 * Holds one mission's definition and progress, advances it when a matching event reports a value,
 * and converts it to and from JSON. ParseMission builds a fresh mission from a definition with
 * short keys and rejects incomplete entries, while Save and Load round-trip the full state,
 * progress and done flag included, under a different set of keys.
 */
using I2.Loc;
using UnityEngine;

/// <summary>
/// Unity serializes the public fields only; isDone persists only through Save and Load.
/// </summary>
[System.Serializable]
public class Mission
{
    public string MissionID;

    public string DescriptionKey;

    public MissionType MissionType;

    public MissionTarget MissionTarget;

    public int TargetValue;

    public int CurrentValue;

    public int MinNationLevel;

    public MissionMode MissionMode;

    private bool isDone = false;

    /// <summary>
    /// Events of another type or target are ignored; MissionMode and MinNationLevel are not checked
    /// here.
    /// </summary>
    public bool CheckMission(MissionType type, MissionTarget target, int value)
    {
        if (this.MissionType != type || this.MissionTarget != target)
        {
            return false;
        }

        // At 8 of 10, adding 5 gives 10 and completes; negative values lower progress but not
        // below zero.
        this.CurrentValue = Mathf.Clamp(this.CurrentValue + value, 0, this.TargetValue);

        // Once done, it stays done until its progress is reset.
        if (this.CurrentValue >= this.TargetValue)
        {
            this.isDone = true;
            // Returns true on every matching call while progress sits at the target, not only the
            // first.
            return true;
        }

        return false;
    }

    public bool IsDone()
    {
        return isDone;
    }

    public JSONObject Save()
    {
        JSONObject jsonMission = new JSONObject(JSONObject.Type.OBJECT);

        jsonMission.AddField("id", this.MissionID);
        jsonMission.AddField("descriptionKey", this.DescriptionKey);
        jsonMission.AddField("done", this.isDone);
        jsonMission.AddField("value", this.CurrentValue);
        jsonMission.AddField("targetValue", this.TargetValue);
        jsonMission.AddField("missionType", (int)this.MissionType);
        jsonMission.AddField("missionTarget", (int)this.MissionTarget);
        jsonMission.AddField("missionMode", (int)this.MissionMode);
        jsonMission.AddField("minNationLevel", this.MinNationLevel);

        return jsonMission;
    }

    /// <summary>
    /// Missing keys fall back to empty or zero values; the enums default to KillAmount, Nothing and
    /// Repeatable.
    /// </summary>
    public void Load(JSONObject jsonMission)
    {  
        jsonMission.GetField(out this.MissionID, "id",string.Empty); 
        jsonMission.GetField(out this.DescriptionKey, "descriptionKey",string.Empty);
        jsonMission.GetField(out this.isDone, "done", false);
        jsonMission.GetField(out this.CurrentValue, "value", 0); 
        jsonMission.GetField(out this.TargetValue, "targetValue", 0); 

        int missionType = 0; 
        jsonMission.GetField(out missionType, "missionType", (int)MissionType.KillAmount); 
        this.MissionType = (MissionType)missionType; 

        int missionTarget = 0; 
        jsonMission.GetField(out missionTarget, "missionTarget",(int)MissionTarget.Nothing);
        this.MissionTarget = (MissionTarget)missionTarget;

        int missionMode = 0; 
        jsonMission.GetField(out missionMode, "missionMode", (int)MissionMode.Repeatable); 
        this.MissionMode = (MissionMode)missionMode;

        jsonMission.GetField(out this.MinNationLevel, "minNationLevel", 0);
    }

    /// <summary>
    /// Each field uses an empty string or -1 as its missing marker, so an explicit -1 also rejects
    /// the entry; progress starts at zero and not done.
    /// </summary>
    public static Mission ParseMission(JSONObject jsonMission)
    {
        Mission mission = new Mission();

        string id;
        jsonMission.GetField(out id, "id", string.Empty);
        if(string.IsNullOrEmpty(id)) { 
            return null;
        }

        mission.MissionID = id;

        string desc;
        jsonMission.GetField(out desc, "desc", string.Empty);
        if(string.IsNullOrEmpty(desc)) {
            return null;
        }

        mission.DescriptionKey = desc;

        int type;
        jsonMission.GetField(out type, "type", -1);
        if(type == -1) {
            return null;
        }
        mission.MissionType = (MissionType)type;

        int target;
        jsonMission.GetField(out target, "target", -1);
        if(target == -1) {
            return null;
        }
        mission.MissionTarget = (MissionTarget)target;

        int targetValue;
        jsonMission.GetField(out targetValue, "value", -1);
        if(targetValue == -1) {
            return null;
        }
        mission.TargetValue = targetValue;

        int mode;
        jsonMission.GetField(out mode, "mode", -1);
        if(mode == -1) {
            return null;
        }
        mission.MissionMode = (MissionMode)mode;

        int minNationLevel;
        jsonMission.GetField(out minNationLevel, "minNationLevel", -1);
        if(minNationLevel == -1) {
            return null;
        }
        mission.MinNationLevel = minNationLevel;

        return mission;
    }

    /// <summary>
    /// The only way a finished mission becomes open again.
    /// </summary>
    public void ResetProgress()
    {
        CurrentValue = 0;
        isDone = false;
    }
   

}
