/*
 * Describes one sound entry edited in the inspector: names, numeric ID, volume, type, play
 * probability, caching flag and path, plus the time it last played.
 */
using UnityEngine;
using System;

[Serializable]
public class SoundEffect {

    public string UniqueName;
    public uint UniqueSoundId;
    [Tooltip("Volume for effects (non-loop) has to be [0...n], n can be >1\nVolume of music has to be between [0...1]")]
    public float VolumeScale = 1f;
    public SoundType Type;
    [Range(0, 1)]
    public float PlayProbability = 1f;
    public bool PreCacheSound;
    public string Path;

    [HideInInspector]
    public float? LastPlayTime = null;

    public string GetDetails() {

        string detailStr = "UniqueName: " + this.UniqueName + "\n";
        // Casting the numeric ID to SoundId shows the matching enum member name when one exists.
        detailStr += "UniqueSoundId: " + this.UniqueSoundId + "(" + (SoundId)this.UniqueSoundId + ")\n";
        detailStr += "SoundType: " + this.Type + "\n";

        return detailStr;
    }


    public bool MinReplayTimePassed(float minTimeBetweenPlays) {
        // A sound that has never played passes at once; otherwise with LastPlayTime 10, Time.time
        // 10.3 and a minimum of 0.5, the gap of 0.3 fails.
        return (LastPlayTime == null || (Time.time - LastPlayTime) >= minTimeBetweenPlays);
    }


    public enum SoundType {
        Effect, Ui, MainMusic, BattleMusic
    }
}
