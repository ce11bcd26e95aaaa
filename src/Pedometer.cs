/*
 * Turns head motion into step events. Each frame Update takes acceleration with the camera-based
 * gravity term removed, weights its vertical part by how upright its direction is, and feeds it to
 * an AccelerationPeakDetector. A detected peak is raised through OnStep only when both the
 * per-instance and the static master switches are on. Outside calibration, Awake builds the
 * detector from inspector overrides or saved calibration, and it is rebuilt whenever saved
 * calibration changes. In calibration mode the detector is left for PedometerDynamicCalibrator to
 * assign.
 */
using UnityEngine;

public class Pedometer : MonoBehaviour
{

    public delegate void PedometerDelegate(PeakInformation step);
    public PedometerDelegate OnStep;

    public AccelerationPeakDetector peakDetector;

    private float lastStepTime;

    public bool LocalEnableDetection { get; set; }

    /// <summary>
    /// Ranges that normalized peaks are mapped into while calibrating.
    /// </summary>
    private float[] calibrationStepStrength = new float[] { 0.25f, 0.5f };
    private float[] calibrationStepDuration = new float[] { 0.25f, 0.4f };

    public bool calibrating;

    [Header("Override sensitivity")]
    public bool overrideSensitivity;
    /// <summary>
    /// timeRange.y also sets the largest gap between peaks that calibration will accept as
    /// consecutive steps.
    /// </summary>
    public Vector2 timeRange = new Vector2(0.3f, 0.8f);
    public Vector2 peakRange = new Vector2(0.7f, 12f);
    [Range(0, 2)]
    public float hollowFactor = 0.25f;

    public static bool MasterEnableDetection { get; set; }

    private void Awake()
    {
        LocalEnableDetection = true;
        // In calibration mode no detector is created here, so one must be assigned before Update
        // runs.
        if (!calibrating)
        {
            if (overrideSensitivity)
            {
                UpdateDetector(new float[] { timeRange.x, timeRange.y },
                                new float[] { peakRange.x, peakRange.y },
                                hollowFactor);
            }
            else
            {
                UpdateDetector(SavedCalibrations.pedometerData.timeRange,
                                SavedCalibrations.pedometerData.peakRange,
                                SavedCalibrations.pedometerData.hollowFactor);
            }
        }
    }

    private void OnEnable()
    {
        SavedCalibrations.OnPedometerCalibrationUpdated += UpdateDetector;
    }

    private void OnDisable()
    {
        SavedCalibrations.OnPedometerCalibrationUpdated -= UpdateDetector;
    }

    private void UpdateDetector(float[] time, float[] peak, float hollow)
    {
        if (!calibrating)
        {
            peakDetector = new AccelerationPeakDetector(time, peak, hollow);
        }
    }

    private void Update()
    {
        var heightAcceleration = HeadAcceleration();
        // The weight is 1 - cos(c² π), where c is |cos| of the angle to up: fully vertical gives
        // 2, fully horizontal 0, and c² = 0.5 gives 1.
        float attenuatedAcceleration = Mathf.Abs(Vector3.Dot(heightAcceleration.normalized, Vector3.up));
        attenuatedAcceleration = 1 - Mathf.Cos(Mathf.Pow(attenuatedAcceleration, 2) * Mathf.PI);

        PeakInformation peak = peakDetector.AddTimeAcceleration(Time.time, heightAcceleration.y * attenuatedAcceleration);

        if (peak != null && LocalEnableDetection && MasterEnableDetection)
        {
            float crrTime = Time.time;
            // Outside calibration every peak is reported. During calibration only a peak within
            // timeRange.y of the previous one is reported, so the first step after a pause is
            // dropped; lastStepTime updates either way.
            if (crrTime - lastStepTime < timeRange.y || !calibrating)
            {
                if (calibrating)
                {
                    // E.g. a normalized strength of 1 becomes 0.5 and a duration of 0.05 becomes
                    // about 0.26.
                    peak.strenght = Mathf.Lerp(calibrationStepStrength[0], calibrationStepStrength[1], peak.strenght);
                    peak.duration = Mathf.Lerp(calibrationStepDuration[0], calibrationStepDuration[1], peak.duration);
                }
                if (OnStep != null)
                {
                    OnStep(peak);
                }
            }
            lastStepTime = crrTime;
        }
    }

    /// <summary>
    /// Negates the camera's up vector and rotates its x and z by the camera's horizontal heading.
    /// That vector is subtracted from Input.acceleration, which is in g, and the result is scaled
    /// by 9.8 to m/s². With no main camera nothing is subtracted.
    /// </summary>
    public static Vector3 HeadAcceleration()
    {
        var _oldAcc = Vector3.zero;

        if (Camera.main != null)
        {
            var _std = Camera.main.transform.up;

            _oldAcc = -_std;

            var _prj = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized;
            var _x = Vector3.Dot(_prj, Vector3.forward);
            var _y = Vector3.Dot(_prj, Vector3.right);
            _oldAcc.x = _x * _std.x - _y * _std.z;
            _oldAcc.z = -_x * _std.z - _y * _std.x;
        }



        return (Input.acceleration - _oldAcc) * 9.8f;
    }
}
