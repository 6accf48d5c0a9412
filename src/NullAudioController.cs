/*
 * Stands in as the Audio service whenever no real controller is registered, so callers can play
 * sounds without null checks. Every playback, music and persistence method does nothing, and every
 * getter for mixers, groups, clips and sound lists returns null, so code using those getters must
 * still handle null. The three enabled flags are plain auto-properties that keep whatever value is
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine.Audio;

using UnityEngine;

public class NullAudioController : Audio {

    public override bool MusicEnabled { get; set; }
    public override bool EffectsEnabled { get; set; }
    public override bool UiEffectsEnabled { get; set; }

    public override void PlaySound(SoundId soundId, float overrideVolumeScale = -1) { }

    public override void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1) { }

    public override void SwitchMusicClipAndPlay(SoundId soundId, AudioController.GameMusic battleTheme, float playTime = 0f) { }

    public override AudioMixer GetAudioMixer() {
        return null;
    }

    public override AudioMixerGroup GetMusicAudioGroup() {
        return null;
    }

    public override AudioMixerGroup GetEffectAudioGroup() {
        return null;
    }

    public override AudioMixerGroup GetUiAudioGroup() {
        return null;
    }

    public override AudioClip GetAudioClip(SoundId soundId) {
        return null;
    }

    public override void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId, float overrideBlendSpeed = -1, float playtime = 0f) { }

    public override void BlendMusicAudioSourceVolume(AudioController.GameMusic musicType, float targetVolume, float duration) { }

    public override void SetGameMusic(AudioController.GameMusic musicType) { }

    public override void SaveValues() { }

    public override void LoadValues() {}

    public override List<SoundEffectGroup> GetSoundEffectGroupList() {
        return null;
    }

}
