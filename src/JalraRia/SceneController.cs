/*
 * Loads two scenes additively, one after the other, when the game starts. Each scene is held at
 * Unity's 0.9 progress mark before it is allowed to activate. Static start and finish events
 * surround the whole sequence, so listeners need no reference to the instance.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalraRia
{
  public class SceneController : MonoBehaviour
  {
    /// <summary>
    /// Assigned in Awake, so a later instance overwrites it.
    /// </summary>
    public static SceneController Instance;

    public delegate void OnSceneLoadStartedHandler();
    private static OnSceneLoadStartedHandler onSceneLoadStarted;

    public static event OnSceneLoadStartedHandler OnSceneLoadStarted
    {
      add { onSceneLoadStarted += value; }
      remove { onSceneLoadStarted -= value; }
    }

    public delegate void OnSceneLoadFinishedHandler();
    private static OnSceneLoadFinishedHandler onSceneLoadFinished;

    public static event OnSceneLoadFinishedHandler OnSceneLoadFinished
    {
      add { onSceneLoadFinished += value; }
      remove { onSceneLoadFinished -= value; }
    }

    AsyncOperation async;

    /// <summary>
    /// Cached so the polling loops don't allocate a new yield object on every wait.
    /// </summary>
    WaitForSeconds waitForSeconds = new WaitForSeconds(0.001f);
    /// <summary>
    /// Initialization
    /// </summary>
    void Awake()
    {
      Instance = this;
    }

    void Start()
    {
      StartCoroutine(LoadAdditionalScene());
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void HandleOnBalancingUpdated()
    {
    }

    IEnumerator LoadAdditionalScene() 
    {
      if(onSceneLoadStarted != null)
        onSceneLoadStarted();

      async = SceneManager.LoadSceneAsync("Additional", LoadSceneMode.Additive);
      // While activation is off, progress stops at 0.9 and isDone stays false, so the loop exits
      // through the progress check.
      async.allowSceneActivation = false;

      while(!async.isDone)
      {
        if(async.progress >= 0.9f)
          break;
        yield return waitForSeconds;
      }

      yield return waitForSeconds;

      async.allowSceneActivation = true;
      // Resumes only after activation, so the second load starts after the first finishes.
      yield return async;

      async = SceneManager.LoadSceneAsync("FeedbackPanels_Scene", LoadSceneMode.Additive);
      async.allowSceneActivation = false;

      while(!async.isDone)
      {
        if(async.progress >= 0.9f)
          break;
        yield return waitForSeconds;
      }

      yield return waitForSeconds;

      async.allowSceneActivation = true;
      yield return async;

      // Raised only after both scenes are active.
      if(onSceneLoadFinished != null)
        onSceneLoadFinished();
    }
  }
}
