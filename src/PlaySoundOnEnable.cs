/*
 * Plays its configured sounds each time the GameObject or component is enabled. Either every entry
 * plays, or one random entry does, depending on playMode. Entries with a positive Delay go to
 * PlayDelayedSound; the rest play at once. An empty array plays nothing.
 */
using UnityEngine;

public class PlaySoundOnEnable : MonoBehaviour {

    [SerializeField] SoundProperty[] sounds;
    [SerializeField] Audio.PlayMode playMode;

    Audio audioSystem;

    void OnEnable() {

        audioSystem = AudioLocator.GetAudio();

        PlaySound();
    }

    void PlaySound() {

        if (sounds.Length == 0) {
            return;
        }

        // The service is looked up again here, so a later call would pick up a service provided
        // since OnEnable.
        audioSystem = AudioLocator.GetAudio();

        switch (playMode) {

            case Audio.PlayMode.PlayAll:
                foreach (SoundProperty sound in sounds) {
                    PlaySound(sound);
                }
                break;

            case Audio.PlayMode.PlayRandom:
                PlaySound(sounds[Random.Range(0, sounds.Length)]);
                break;
        }
    }

    void PlaySound(SoundProperty sound) {

        if (sound.Delay <= 0) {
            audioSystem.PlaySound(sound.Id, sound.VolumeScaleOverride);
        } else {
            audioSystem.PlayDelayedSound(sound.Id, sound.Delay, sound.VolumeScaleOverride);
        }
    }

}
