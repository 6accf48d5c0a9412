/*
 * Pauses the attached MediaPlayerCtrl when the application is paused and resumes playback when it
 * returns. This happens only while the main screen is current and the player component was found
 * in Awake.
 */
using UnityEngine;

namespace JalraRia.UI {
    [RequireComponent(typeof(MediaPlayerCtrl))]
    public class UIMainMenuVideoController : MonoBehaviour {
        
        private MediaPlayerCtrl mediaPlayerCtrl;

        private void Awake() {
            mediaPlayerCtrl = GetComponent<MediaPlayerCtrl>();
        }

        private void OnApplicationPause(bool pause) {
            if(MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen) {
                return;
            }

            if(mediaPlayerCtrl == null) {
                return;
            }
                
            if (pause) {
                mediaPlayerCtrl.Pause();
            } else {
                mediaPlayerCtrl.Play();
            }
        }

    }
}
