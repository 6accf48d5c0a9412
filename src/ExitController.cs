using JalraRia;
using UnityEngine;

/// <summary>
/// Ends the app: saves the game first, then quits.
/// </summary>
public class ExitController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last instance to wake wins.
    /// </summary>
    public static ExitController Instance;

    void Awake()
    {
        Instance = this;
    }

    public void QuitGame()
    {
        if (SaveController.Instance != null)
        {
            SaveController.Instance.Save();
        }
        Application.Quit();
    }
}
