/*
 * Feeds every analyzed microphone sample from a BreathDetector into the shared
 * BreathThresoldCalculator. It asks the calculator to compute thresholds on Restart and when
 * disabled, optionally sending analytics. BreathSample is a plain record of one sample's
 * breathiness, noisiness and position.
 */
using UnityEngine;

public class BreathSample
{
    public float breathiness;
    public float noisiness;
    public int position;
    public BreathSample(float breathiness,float noisiness,int position = 0)
    {
        this.breathiness = breathiness;
        this.noisiness = noisiness;
        this.position = position;
    }
}

public class BreathDynamicCalibrator : MonoBehaviour 
{
    public BreathDetector detector;
    public bool sendAnalytics = true;

    void OnEnable()
    {
        if (detector != null)
        {
            // The calculator is initialized and subscribed only when a detector is assigned.
            BreathThresoldCalculator.Instance.Init();
            detector.OnAnyBreath += OnNoiseSampleDetected;
        }
    }

    void Restart(){
        BreathThresoldCalculator.Instance.CalculateThresolds(sendAnalytics);
        // Clearing after calculating means the next round works only from new samples.
        BreathThresoldCalculator.Instance.Clear();
    }

    void OnDisable()
    {
        // Thresholds are calculated on disable whether or not a detector was assigned.
        BreathThresoldCalculator.Instance.CalculateThresolds(sendAnalytics);
        if (detector != null)
            detector.OnAnyBreath -= OnNoiseSampleDetected;
    }

    void OnNoiseSampleDetected(float volume, float noisiness){
        BreathThresoldCalculator.Instance.OnNoiseSampleDetected(volume, noisiness);
    }
}
