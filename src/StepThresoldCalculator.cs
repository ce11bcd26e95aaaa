/*
 * Lazily created singleton that collects normalized step peaks during calibration and turns them
 * into saved pedometer thresholds. Init resets a bounded queue, and OnStepDetected keeps the
 * newest maxSamples peaks. CalculateThresolds maps the average duration and strength back into the
 * wide calibration ranges and widens them into accepted ranges. It then logs an analytics event
 * and saves through SavedCalibrations. CalibrationDetector returns a fresh detector using the wide
 * ranges.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine.Analytics;

public class StepThresoldCalculator
{
    private static StepThresoldCalculator instance;
    private Queue<PeakInformation> samples;
    /// <summary>
    /// Wide ranges used both to build the calibration detector and to map averaged peaks back to
    /// real units.
    /// </summary>
    private SavedCalibrations.PedometerCalibrationData calibrationData = new SavedCalibrations.PedometerCalibrationData(new float[] { 0.3f, 0.6f },
                                                                                                                        new float[] { 1f, 18f },
                                                                                                                        .4f);
    public int maxSamples = 40;

    private StepThresoldCalculator()
    {
    }

    public static StepThresoldCalculator Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new StepThresoldCalculator();
            }
            return instance;
        }
    }

    public AccelerationPeakDetector CalibrationDetector
    {
        get
        {
            // Each access builds a new detector.
            return new AccelerationPeakDetector(calibrationData.timeRange, calibrationData.peakRange, calibrationData.hollowFactor);
        }
    }

    public void Init()
    {
        // Must run before OnStepDetected or CalculateThresolds, since the queue starts null.
        samples = new Queue<PeakInformation>(maxSamples);
    }

    public void OnStepDetected(PeakInformation peak)
    {
        // Drops the oldest peaks so at most maxSamples are kept.
        while (samples.Count >= maxSamples)
        {
            samples.Dequeue();
        }
        samples.Enqueue(peak);
    }

    public bool CalculateThresolds()
    {
        // Needs at least 75% of the capacity, i.e. 30 of the default 40.
        if (samples.Count < maxSamples * 0.75f)
        {
            return false;
        }

        List<PeakInformation> l = new List<PeakInformation>(samples);

        // E.g. an average duration of 0.3 gives 0.3 + 0.3 × 0.3 = 0.39 s, and an average strength
        // of 0.4 gives 1 + 17 × 0.4 = 7.8.
        float averageTime = Mathf.Lerp(calibrationData.timeRange[0], calibrationData.timeRange[1], l.Average(s => s.duration));
        float averagePeak = Mathf.Lerp(calibrationData.peakRange[0], calibrationData.peakRange[1], l.Average(s => s.strenght));
        float minimumHollow = l.Min(s => s.hollowFactor);

        // From those averages the accepted time becomes 0.195..0.78 s and the accepted peak
        // 1.17..23.4.
        float[] valTime = new float[] { averageTime * 0.5f, averageTime * 2f };
        float[] valPeak = new float[] { averagePeak * 0.15f, averagePeak * 3f };

        Analytics.CustomEvent("StepsCalibration", new Dictionary<string, object>{
                { "time", averageTime },
                { "height", averagePeak },
                { "hollow", calibrationData.hollowFactor },
            });


        // The saved hollow factor is the fixed calibration value, not one derived from the
        // samples.
        SavedCalibrations.PedometerCalibrationData pedometerData = new SavedCalibrations.PedometerCalibrationData(valTime, valPeak, calibrationData.hollowFactor);
        SavedCalibrations.setPedometerCalibrationData(pedometerData);
        return true;
    }
}
