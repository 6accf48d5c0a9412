using UnityEngine;

/// <summary>
/// Plays configured sounds when an Animator state or state machine fires the one callback chosen in
/// stateEvent. Each trigger either plays every entry or one random entry, depending on playMode.
/// Each entry plays at once or after its Delay. The service is looked up through AudioLocator on
/// each trigger.
/// </summary>
public class PlaySoundOnAnimatorState : StateMachineBehaviour {

    [SerializeField] SoundProperty[] sounds;
    [SerializeField] Audio.PlayMode playMode;

    [SerializeField] StateEvent stateEvent;

    public enum StateEvent { OnStateEnter, OnStateExit, OnStateMachineEnter, OnStateMachineExit}


    Audio audioSystem;

    void PlaySound() {

        // An empty array plays nothing and skips the lookup.
        if(sounds.Length == 0) {
            return;
        }

        // Fetched on each trigger rather than cached once, so a service provided after this
        // behaviour was created is still used.
        audioSystem = AudioLocator.GetAudio();

        switch(playMode) {
            

            case Audio.PlayMode.PlayAll:
                foreach(SoundProperty sound in sounds) {
                    PlaySound(sound);
                }
                break;

            case Audio.PlayMode.PlayRandom:
                // The integer overload of Random.Range excludes its upper bound, so the index is
                // always within 0..Length-1.
                PlaySound(sounds[Random.Range(0, sounds.Length)]);
                break;
        }
    }

    void PlaySound(SoundProperty sound) {

        // Zero or negative delays play immediately; only a positive delay is handed to
        // PlayDelayedSound.
        if (sound.Delay <= 0) {
            audioSystem.PlaySound(sound.Id, sound.VolumeScaleOverride);
        } else {
            audioSystem.PlayDelayedSound(sound.Id, sound.Delay, sound.VolumeScaleOverride);
        }

    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // The base call runs first, and the sound plays only when this callback is the one
        // selected in stateEvent.
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (stateEvent == StateEvent.OnStateEnter) {
            PlaySound();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (stateEvent == StateEvent.OnStateExit) {
            PlaySound();
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash) {
        base.OnStateMachineEnter(animator, stateMachinePathHash);
        if (stateEvent == StateEvent.OnStateMachineEnter) {
            PlaySound();
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash) {
        base.OnStateMachineExit(animator, stateMachinePathHash);

        if (stateEvent == StateEvent.OnStateMachineExit) {
            PlaySound();
        }
    }

}
