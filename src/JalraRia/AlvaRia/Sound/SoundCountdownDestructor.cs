/*
 * Removes the GameObject that carries it, along with any sound on that object, when the live
 * mission finishes or the game is cancelled.
 */
using JalraRia.LiveMission;
using UnityEngine;

namespace JalraRia.AlvaRia.Sound {
  // destroys the SoundCountdown
  public class SoundCountdownDestructor : MonoBehaviour {
    private void OnEnable() {
      LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
      GameController.OnCancelGame += HandleOnCancelGame;
    }

    private void OnDisable() {
      LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
      GameController.OnCancelGame -= HandleOnCancelGame;
    }

    // called when player leaves battle prematurely
    private void HandleOnCancelGame(bool forceCancel) {
      StopSound();
    }

    // called when live mission is finished
    private void HandleOnLiveMissionFinished(string winnerName, int winnerId) {
      StopSound();
    }

    private void StopSound() {
      // Destroying the object also disables this component, which runs OnDisable and unsubscribes
      // both handlers.
      Destroy(gameObject);
    }
  }
}
