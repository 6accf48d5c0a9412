/*
 * Declares an abstract Unity component that defines the audio operations callers use: one-shot and
 * delayed playback by SoundId, music selection, switching and blending, per-category enable flags,
 * mixer group access, and saving and loading of settings. A concrete subclass supplies every
 * behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace JalraRia.AlvaRia.Sound
{
	public abstract class Audio : MonoBehaviour
	{
		public enum PlayMode
		{
			PlayRandom,
			PlayAll
		}

		/// <summary>
		/// The value -1f is passed when the caller gives no volume scale. How a negative scale is
		/// read is left to the subclass.
		/// </summary>
		public abstract void PlaySound(SoundId soundId, float overrideVolumeScale = -1f);

		public abstract void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1f);

		public abstract void SetGameMusic(AudioController.GameMusic musicType);

		/// <summary>
		/// Music, effects and UI effects each have their own flag, so one category can be turned
		/// off without the others.
		/// </summary>
		public abstract bool MusicEnabled { get; set; }

		public abstract bool EffectsEnabled { get; set; }

		public abstract bool UiEffectsEnabled { get; set; }

		public abstract void SaveValues();

		public abstract void LoadValues();

		public abstract List<SoundEffectGroup> GetSoundEffectGroupList();

		public abstract void SwitchMusicClipAndPlay(SoundId soundId, AudioController.GameMusic battleTheme, float playTime = 0f);

		public abstract AudioMixer GetAudioMixer();

		public abstract AudioMixerGroup GetMusicAudioGroup();

		public abstract AudioMixerGroup GetEffectAudioGroup();

		public abstract AudioMixerGroup GetUiAudioGroup();

		public abstract AudioClip GetAudioClip(SoundId soundId);

		/// <summary>
		/// Both defaults apply when omitted: -1f for blend speed and 0f for the start time.
		/// </summary>
		public abstract void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId, float overrideBlendSpeed = -1f, float playtime = 0f);

		public abstract void SetMusicHighPassFreq(float herz);

		public abstract void SetMuteState(bool mute);

		public abstract void BlendMusicAudioSourceVolume(AudioController.GameMusic musicType, float targetVolume, float duration);
	}
}
