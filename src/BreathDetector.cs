/*
 * Listens to the microphone through the attached AudioSource and, at a fixed interval, examines a
 * band of its spectrum to decide whether the sound is a breath. Each sample yields a loudness
 * score, the log of the band's mean magnitude, and a noisiness score, the share of local peaks in
 * the band. Both scores go to OnAnyBreath. OnBreathDetected fires only when both pass their
 * thresholds and the sound has stayed noisy for a short time. Thresholds load from saved
 * calibration on Awake and are replaced whenever the calibration update event fires.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MicrophoneLinker),typeof(AudioSource))]
public class BreathDetector : MonoBehaviour
{
    public delegate void BreathDetectorDelegate(float howBreathy, float howNoisy);

    //****************Constants
    private const int OUTPUT_SIZE = 2048;
    private const float outputFactor = 10000.0f;
    private const float cancelBreathTime = 0.3f;

    //**************Public properties
    public float frequency = 0.2f;
    public int startingAnalysisPoint = 10;
    public int endingAnalysisPoint = 40;
    public float noiseThresold = 0.4f;
    public float breathThresold = 0.9f;
    public float resetThresold = 0.2f;

    public BreathDetectorDelegate OnBreathDetected;
    public BreathDetectorDelegate OnAnyBreath;

    //**************Internal fields
    private AudioSource audioSource;
    /// <summary>
    /// Receives GetSpectrumData output. The analysis indices must stay below its length of 2048.
    /// </summary>
    private float[] spectrumData = new float[OUTPUT_SIZE];
    private float lastCancelBreathTime;

    private MicrophoneLinker microphone;


    #region Unity Methods
    void Awake(){        
        // Awake runs before OnEnable, so the very first analysis already uses the saved
        // thresholds.
        UpdateDetector (SavedCalibrations.breathData.noiseThresold,SavedCalibrations.breathData.breathThresold ,SavedCalibrations.breathData.resetThresold );
        microphone = GetComponent<MicrophoneLinker>();
        if (microphone == null) Debug.LogError ("No microphone linker found");
    }

    void OnDestroy(){
        SavedCalibrations.OnBreahCalibrationUpdated -= UpdateDetector;        
    }

    void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();        
        StartCoroutine(BreathDetectionService());
        SavedCalibrations.OnBreahCalibrationUpdated += UpdateDetector;
    }

    void OnDisable()
    {
        SavedCalibrations.OnBreahCalibrationUpdated -= UpdateDetector;
        StopAllCoroutines();
    }

    void UpdateDetector(float noise, float breath, float reset ){
        noiseThresold = noise;
        breathThresold = breath;
        resetThresold = reset;
    }

    IEnumerator BreathDetectionService()
    {
        while (true)
        {
            if (microphone.MicrophoneFound)
            {
                ExamineNoise();
            }
            // A zero or negative frequency samples once per frame instead of on a timer.
            if (frequency <= 0)
                yield return new WaitForEndOfFrame();
            else
                yield return new WaitForSeconds(frequency);
        }
    }

    private void ExamineNoise()
    {
        // Fills spectrumData from channel 0 of the current audio, using a rectangular window,
        // which applies no tapering.
        audioSource.GetSpectrumData(spectrumData, 0, FFTWindow.Rectangular);

        float howBreathiness = 0;

        if (IsBreathy(out howBreathiness) && OnBreathDetected != null)
        {
            // The second argument is always 0 here; only the breathiness value is passed on.
            OnBreathDetected.Invoke(howBreathiness, 0);
        }
     }

     bool IsBreathy(out float howBreathy)
     {
     	// This is the number of bins examined. The end must exceed the start, or range is zero or
     	// negative.
     	int range = endingAnalysisPoint - startingAnalysisPoint;

        int variations = 0;
        howBreathy = 0;

        for(int i = startingAnalysisPoint ; i < endingAnalysisPoint ; ++i)
        {
            // Dividing each bin by range accumulates the band's mean magnitude.
            howBreathy += spectrumData[i]/range;

            // Counts local peaks, where bin i-1 is higher than both neighbours; each peak is
            // counted once its right neighbour has been read.
            if (i - startingAnalysisPoint >= 2 && spectrumData[i] < spectrumData[i - 1] && spectrumData[i - 1] > spectrumData[i - 2])
            {
                variations ++;
            }
        }

        // Log scale: a mean of 0.001 times 10000 gives log10(10) = 1, just above the default
        // breath threshold of 0.9. A mean of zero gives negative infinity.
        howBreathy = Mathf.Log10(howBreathy * outputFactor);
     	// There can be at most about one peak per two bins, so this stays near 0..1; for example,
     	// 12 peaks over 30 bins gives 0.8.
     	float howNoisy = variations/(range * 0.5f);

     	if (OnAnyBreath != null)
     	{
     		OnAnyBreath (howBreathy, howNoisy);
     	}

        // A sample with few peaks resets the timer, so a sound must stay noisy for more than 0.3 s
        // before it can count as a breath.
        if (howNoisy < resetThresold)
        {
            lastCancelBreathTime = Time.time;
        }

        return Time.time - lastCancelBreathTime > cancelBreathTime && howNoisy > noiseThresold && howBreathy > breathThresold;
     }

    private void DrawInformation()
    {
        // Draws the band as a debug line in world space, with x offset by 100 and y scaled by
        // outputFactor.
        for(int i = startingAnalysisPoint + 1 ; i < endingAnalysisPoint; ++i)
        {
            Debug.DrawLine(new Vector3(100 + i - 1, spectrumData[i - 1] * outputFactor, 0), new Vector3(100 + i, spectrumData[i] * outputFactor, 0), Color.red);
        }
    }
    #endregion
}
