/*
 * Points at one sound by SoundId with a playback delay and volume override, as used by the
 * PlaySoundOn components.
 */
using UnityEngine;
using System;

[Serializable]
public class SoundProperty {

    [Tooltip("Identifier for Sound to play")]
    public SoundId Id;
    [Tooltip("Seconds to wait, till sound will played")]
    public float Delay;
    [Tooltip("Value will override volume defined for AudioClip of this SoundId")]
    public float VolumeScaleOverride;

}
