/*
 * Samples frame rate and ping every Frequency seconds once the time controller reports on running
 * time, and raises OnPerformanceViolation after MaxViolations bad samples in a row. A sample is
 * bad when FPS is below TargetMinFramesPerSec or ping is above TargetMaxPing, and any good sample
 * resets the count. After each event the limits are loosened by 5 FPS and 50 ms, so every later
 * event needs worse performance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PerformanceMonitorController : MonoBehaviour
{
    public float Frequency = 1f;
    public int FramesPerSec;
    public int TargetMinFramesPerSec = 30;
    public int CurrentPing;
    public int TargetMaxPing = 250;
    int violations = 0;
    public int MaxViolations = 10;

    public delegate void OnPerformanceViolationHandler();
    public static event OnPerformanceViolationHandler OnPerformanceViolation;

    void OnEnable()
    {
        TimeController.OnTimeIsRunning += HandleOnTimeIsRunning;
    }

    void OnDisable()
    {
        TimeController.OnTimeIsRunning -= HandleOnTimeIsRunning;
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Each notification, whatever value it carries, resets the count and restarts the sampler.
    /// </summary>
    void HandleOnTimeIsRunning(bool isRunning)
    {
        violations = 0;
        this.StopAllCoroutines();
        this.StartCoroutine(TrackPerformance());
    }

    IEnumerator TrackPerformance()
    {
        while (true)
        {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(Frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;

            CurrentPing = PhotonNetwork.GetPing();
            // Uses real time, so time scale has no effect; for example, 55 frames over 1.1 s give
            // 50.
            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
            if (FramesPerSec < TargetMinFramesPerSec || CurrentPing > TargetMaxPing)
            {
                ++violations;
                if (violations >= MaxViolations)
                {
                    if (OnPerformanceViolation != null)
                    {
                        OnPerformanceViolation();
                    }
                    violations = 0;
                    TargetMinFramesPerSec -= 5;
                    TargetMaxPing += 50;
                }
            }
            else
            {
                violations = 0;
            }
        }
    }
}
