/*
 * Records each play attempt and sends it as a "PlayRun" custom Unity Analytics event. While the
 * component is enabled it listens to the pedometer's OnStep, counting steps and adding up their
 * strength. Restart sends an unfinished run, then resets the counters and clock and raises the try
 * count. Finish sends a finished run. Each event also carries the scene name, player position,
 * elapsed time and the oxygen tank's normalized level.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class AnalyticsEvents : MonoBehaviour
{
    public OxygenTank oxygen;
    public Pedometer pedometer;
    public Transform player;

    void OnEnable()
    {
        pedometer.OnStep += StepTaken;
    }

    void OnDisable()
    {
        pedometer.OnStep -= StepTaken;
    }

    private float startingTime;
    private int stepsCount;
    private float stepStrenght;
    private bool finished;
    /// <summary>
    /// Starts at 1 so the first attempt reports tries = 1; only Restart raises it.
    /// </summary>
    private int tries = 1;

    // Use this for initialization
    void Start()
    {
        startingTime = Time.time;
    }

    void Restart()
    {
        // Sent before the reset so the event describes the attempt that is ending.
        SendPlayRun(false);
        stepsCount = 0;
        stepStrenght = 0;
        startingTime = Time.time;
        tries++;
    }

    void Finish()
    {

        SendPlayRun(true);
    }

    void SendPlayRun(bool finished)
    {
        // The average divides by at least 1, so zero steps reports 0; 3 steps totalling 1.5 report
        // 0.5.
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            { "finished", finished },
            { "tries", tries },
            { "level", SceneManager.GetActiveScene().name },
            { "playerPosition", player.position.ToString() },
            { "duration", Time.time - startingTime },
            { "oxygenLeft", oxygen.NormalizedOxygenLevel },
            { "stepsCount", stepsCount },
            { "stepsAvgStrenght", stepStrenght / Mathf.Max(1, stepsCount) }
        };


        Analytics.CustomEvent("PlayRun", eventData);
    }

    void StepTaken(PeakInformation step)
    {
        stepsCount++;
        stepStrenght += step.strenght;
    }

}
