/*
 * Routes the steps a Pedometer detects into StepThresoldCalculator while enabled. Enabling resets
 * the calculator's sample queue and installs the wide calibration detector. Disabling asks for
 * thresholds to be derived and saved if the pedometer is in calibration mode.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class PedometerDynamicCalibrator : MonoBehaviour
{
    public Pedometer detector;

    private void OnEnable()
    {
        if (detector != null)
        {
            detector.OnStep += OnStepDetected;
            StepThresoldCalculator.Instance.Init();
            // Because a calibrating Pedometer ignores calibration updates, this detector stays in
            // place.
            detector.peakDetector = StepThresoldCalculator.Instance.CalibrationDetector;
        }
    }

    private void OnDisable()
    {
        if (detector != null && detector.calibrating)
        {
            // Runs before unsubscribing; with too few samples the calculator returns false and
            // saves nothing.
            StepThresoldCalculator.Instance.CalculateThresolds();
        }
        if (detector != null)
        {
            detector.OnStep -= OnStepDetected;
        }
    }

    private void OnStepDetected(PeakInformation peak)
    {
        // Peaks raised while local detection is off are not recorded.
        if (detector.LocalEnableDetection)
        {
            StepThresoldCalculator.Instance.OnStepDetected(peak);
        }
    }
}
