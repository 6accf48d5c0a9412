using UnityEngine;

/// <summary>
/// The world map's result screen after a battle. When it opens after a battle that ran to its end
/// (not cancelled), it tells the map whether the battle was won (rank 1), so the map camera can
/// move in for the conquest or zoom back in.
/// </summary>
public class GuiMapResult : MonoBehaviour
{
    public delegate void OnGameHasCorrectFinishedHandler(bool isSuccessful);
    public static event OnGameHasCorrectFinishedHandler OnGameHasCorrectFinished;

    private void OnEnable()
    {
        if (GameController.Instance == null || GameController.Instance.GameCanceled)
        {
            return;
        }

        if (OnGameHasCorrectFinished != null)
        {
            OnGameHasCorrectFinished(GameController.Instance.CurrentRank == 1);
        }
    }
}
