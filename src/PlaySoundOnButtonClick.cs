/*
 * Plays one configured sound on each click of the Button on this GameObject. The listener is added
 * in OnEnable and removed in OnDisable, so disabling and re-enabling never stacks duplicate
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlaySoundOnButtonClick : MonoBehaviour {

    private Button button;

    public SoundId sound = SoundId.Button;

    void OnEnable() {
        button = GetComponent<Button>();

        button.onClick.AddListener(OnClick);
    }

    void OnDisable() {
        if (button) {
            button.onClick.RemoveListener(OnClick);
        }
    }

    void OnClick() {

        Audio audioSystem = AudioLocator.GetAudio();

        // Passes -1 for the override, the same value the Audio signatures use as the parameter's
        // default.
        audioSystem.PlaySound(sound, -1f);

    }

}
