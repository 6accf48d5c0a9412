/*
 * Groups a named list of SoundEffect entries for the inspector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SoundEffectGroup {

    public string GroupName;
    public List<SoundEffect> Sounds = new List<SoundEffect>();

}
