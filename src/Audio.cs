using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The audio service contract. Methods that take an override volume or blend speed use -1 to mean
/// that no override is given and the implementation's own value applies.
/// </summary>
public abstract class Audio : MonoBehaviour
{
    public enum PlayMode
    {
        PlayRandom,
        PlayAll
    }

    public abstract void PlaySound(SoundId soundId, float overrideVolumeScale = -1);

    public abstract void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1);

    public abstract void SetGameMusic(AudioController.GameMusic musicType);

    public abstract bool MusicEnabled { get; set; }

    public abstract bool EffectsEnabled { get; set; }

    public abstract bool UiEffectsEnabled { get; set; }

    public abstract void SaveValues();

    public abstract void LoadValues();

    public abstract List<SoundEffectGroup> GetSoundEffectGroupList();

    /// <summary>
    /// playTime is where playback starts, as a fraction (0 to 1) of the clip's length.
    /// </summary>
    public abstract void SwitchMusicClipAndPlay(SoundId soundId, AudioController.GameMusic battleTheme, float playTime = 0f);

    public abstract AudioMixer GetAudioMixer();

    public abstract AudioMixerGroup GetMusicAudioGroup();

    public abstract AudioMixerGroup GetEffectAudioGroup();

    public abstract AudioMixerGroup GetUiAudioGroup();

    public abstract AudioClip GetAudioClip(SoundId soundId);

    /// <summary>
    /// Changes the music clip on the existing source instead of restarting playback abruptly. The
    /// blend speed follows the same -1 rule as the volume overrides; playtime is the start as a
    /// fraction of the new clip's length.
    /// </summary>
    public abstract void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId, float overrideBlendSpeed = -1, float playtime = 0f);

    /// <summary>
    /// Fades the volume of the music type's source to targetVolume over duration seconds.
    /// </summary>
    public abstract void BlendMusicAudioSourceVolume(AudioController.GameMusic musicType, float targetVolume, float duration);
}
