/*
 * Persists breath and pedometer calibration in PlayerPrefs under fixed string keys and builds
 * fresh data objects on every read, so a key that was never saved yields its default constant. The
 * setters write all fields, call PlayerPrefs.Save, then pass the same values to the matching
 * static delegate, so subscribers can update without reading them back.
 */
using UnityEngine;

/// <summary>
/// Breath and pedometer calibrations kept in PlayerPrefs. Every read goes to PlayerPrefs, so the
/// values are the component defaults until a calibration is saved.
/// </summary>
public static class SavedCalibrations
{
    /// <summary>
    /// A plain mutable holder: changing its fields persists nothing until it is passed to
    /// setBreahCalibrationData.
    /// </summary>
    public class BreathCalibrationData
    {
        public float noiseThresold;
        public float breathThresold;
        public float resetThresold;

        /// <summary>
        /// Arguments come in reset, breath, noise order, the reverse of the delegate's noise,
        /// breath, reset, which is why the getter passes resetKey first; swapping them mixes up
        /// thresholds without any error.
        /// </summary>
        public BreathCalibrationData(float reset, float breath, float noise)
        {
            resetThresold = reset;
            breathThresold = breath;
            noiseThresold = noise;
        }
    }

    public class PedometerCalibrationData
    {
        /// <summary>
        /// Both arrays are read as [min, max]; the setter indexes 0 and 1, so each needs at least
        /// two elements.
        /// </summary>
        public float[] timeRange;
        public float[] peakRange;
        public float hollowFactor;

        public PedometerCalibrationData(float[] timeRange, float[] peakRange, float hollowFactor)
        {
            this.timeRange = timeRange;
            this.peakRange = peakRange;
            this.hollowFactor = hollowFactor;
        }
    }

    public delegate void BreathCalibrationDelegate(float noise, float breath, float reset);
    public delegate void PedometerCalibrationDelegate(float[] time, float[] peak, float hollow);

    public static BreathCalibrationDelegate OnBreahCalibrationUpdated;
    public static PedometerCalibrationDelegate OnPedometerCalibrationUpdated;

    // Defaults match BreathDetector and Pedometer.
    private const float defaultNoise = 0.4f, defaultBreath = 0.9f, defaultReset = 0.2f;
    private const float defaultTimeMin = 0.3f, defaultTimeMax = 0.8f;
    private const float defaultPeakMin = 0.7f, defaultPeakMax = 12f;
    private const float defaultHollow = 0.25f;

    private const string noiseKey = "Breath.noiseThresold";
    private const string breathKey = "Breath.breathThresold";
    private const string resetKey = "Breath.resetThresold";
    private const string timeMinKey = "Pedometer.timeMin";
    private const string timeMaxKey = "Pedometer.timeMax";
    private const string peakMinKey = "Pedometer.peakMin";
    private const string peakMaxKey = "Pedometer.peakMax";
    private const string hollowKey = "Pedometer.hollowFactor";

    public static BreathCalibrationData breathData
    {
        get
        {
            // A new object on each access; with nothing saved it holds reset 0.2, breath 0.9 and
            // noise 0.4.
            return new BreathCalibrationData(PlayerPrefs.GetFloat(resetKey, defaultReset),
                                             PlayerPrefs.GetFloat(breathKey, defaultBreath),
                                             PlayerPrefs.GetFloat(noiseKey, defaultNoise));
        }
    }

    public static PedometerCalibrationData pedometerData
    {
        get
        {
            // Allocates two new arrays on each access; with nothing saved it gives time [0.3,
            // 0.8], peak [0.7, 12] and hollow 0.25.
            return new PedometerCalibrationData(new float[] { PlayerPrefs.GetFloat(timeMinKey, defaultTimeMin), PlayerPrefs.GetFloat(timeMaxKey, defaultTimeMax) },
                                                new float[] { PlayerPrefs.GetFloat(peakMinKey, defaultPeakMin), PlayerPrefs.GetFloat(peakMaxKey, defaultPeakMax) },
                                                PlayerPrefs.GetFloat(hollowKey, defaultHollow));
        }
    }

    public static void setBreahCalibrationData(BreathCalibrationData data)
    {
        PlayerPrefs.SetFloat(noiseKey, data.noiseThresold);
        PlayerPrefs.SetFloat(breathKey, data.breathThresold);
        PlayerPrefs.SetFloat(resetKey, data.resetThresold);
        PlayerPrefs.Save();

        // Raised only after Save, so a handler that reads breathData sees the new values; with no
        // subscribers the null check skips it.
        if (OnBreahCalibrationUpdated != null)
        {
            OnBreahCalibrationUpdated(data.noiseThresold, data.breathThresold, data.resetThresold);
        }
    }

    public static void setPedometerCalibrationData(PedometerCalibrationData data)
    {
        PlayerPrefs.SetFloat(timeMinKey, data.timeRange[0]);
        PlayerPrefs.SetFloat(timeMaxKey, data.timeRange[1]);
        PlayerPrefs.SetFloat(peakMinKey, data.peakRange[0]);
        PlayerPrefs.SetFloat(peakMaxKey, data.peakRange[1]);
        PlayerPrefs.SetFloat(hollowKey, data.hollowFactor);
        PlayerPrefs.Save();

        if (OnPedometerCalibrationUpdated != null)
        {
            // Passes the caller's own arrays rather than copies, so a subscriber that keeps them
            // sees any later change the caller makes.
            OnPedometerCalibrationUpdated(data.timeRange, data.peakRange, data.hollowFactor);
        }
    }
}
