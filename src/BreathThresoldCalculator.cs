/*
 * A lazily created singleton that buffers recent breath samples and derives calibration thresholds
 * from them on request. Init must run before samples are fed through OnNoiseSampleDetected.
 * CalculateThresolds drops bad samples, splits the rest into two k-means clusters by breathiness,
 * and saves reset, breath and noise thresholds. It can also report them to Unity Analytics.
 */
using System.Collections.Generic;
using Utils.Clustering;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;

public class BreathThresoldCalculator
{
    private static BreathThresoldCalculator instance;

    /// <summary>
    /// Stays null until Init, so Clear, OnNoiseSampleDetected and CalculateThresolds depend on Init
    /// having run.
    /// </summary>
    private Queue<BreathSample> samples;

    private int windowSize = 4;
    /// <summary>
    /// The number of leading samples dropped as start-up noise, and the start of the variance scan.
    /// </summary>
    private int startingRelativeVariance = 10;
    private int useAllSpectrumThresold = 40;
    private int maxSamples = 300;

    private BreathThresoldCalculator()
    {
    }

    public static BreathThresoldCalculator Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BreathThresoldCalculator();
            }
            return instance;
        }
    }

    public void Init()
    {
        samples = new Queue<BreathSample>(maxSamples);
    }

    public void Clear()
    {
        samples.Clear();
    }

    public void CalculateThresolds(bool sendAnalytics)
    {
        // Needs at least 30 samples, 10% of 300; with fewer it logs and leaves the saved
        // calibration unchanged.
        if (samples.Count < maxSamples * 0.1f)
        {
            Debug.LogError("Not enought Samples for breath calibration");
            return;
        }

        // A false result from DetectHeadset.Detect selects the 0.56 reset multiplier below instead
        // of 0.5.
        var isOculusGo = !DetectHeadset.Detect();

        List<BreathSample> list = new List<BreathSample>(samples);

        list = RemoveBadSamples(list);

        List<Vector2> points = new List<Vector2>();

        for (int i = 0; i < list.Count; i++)
        {
            // The x spread is only count times 0.001, for example 0.29 for 290 samples, so for
            // larger breathiness gaps clusters split mostly on breathiness.
            points.Add(new Vector2(i * 0.001f, list[i].breathiness));
        }
        // Seeds run from the low corner to the high corner, so clusters[0] starts as the
        // low-breathiness group and clusters[1] as the high one.
        List<List<Vector2>> clusters = new KMeans().DoKMeans(points, 2);

        if (clusters == null || clusters.Count < 2)
        {
            Debug.LogError("BreathDynamicCalibrator: Not enough Clusters");
            return;
        }

        var group1 = clusters[0];
        var group2 = clusters[1];

        // Cluster 2 for breath
        group2.Sort((x, y) => x.y.CompareTo(y.y));

        // Of four sub-clusters, the first is seeded at the lowest point, so the breath threshold
        // is the mean breathiness of the quietest part of the high group.
        var subcluster = new KMeans().DoKMeans(group2, 4)[0];

        var clusterVolumeCenter = subcluster.Average(s => s.y);

        // The samples that fell into group1: a point's x is its sample's index times 0.001.
        var takenSamples = group1.Select(p => list[Mathf.RoundToInt(p.x / 0.001f)]);

        // For example, a mean noisiness of 0.4 and a minimum of 0.2 give a reset of 0.3, or 0.336
        // with the larger multiplier, and a noise threshold of 0.045 or 0.0504.
        var resetvolume = (takenSamples.Average(s => s.noisiness) + takenSamples.Min(s => s.noisiness)) * (isOculusGo? 0.56f : 0.5f);
        var noiseVolume = resetvolume * 0.15f;
        SavedCalibrations.setBreahCalibrationData(new SavedCalibrations.BreathCalibrationData(resetvolume, clusterVolumeCenter, noiseVolume));
        
        if (sendAnalytics) {
            var customEvent = "BreathCalibration";

            // These values are read back from SavedCalibrations.breathData, not from the locals
            // above.
            var props = new Dictionary<string, object>(){
                    {"noise", SavedCalibrations.breathData.noiseThresold},
                    {"volume", SavedCalibrations.breathData.breathThresold},
                    {"reset", SavedCalibrations.breathData.resetThresold}
            };

            Analytics.CustomEvent(customEvent, props);
        }
    }

    public void OnNoiseSampleDetected(float volume, float noisiness)
    {
        // Drops the oldest samples first, so the queue never holds more than maxSamples.
        while (samples.Count >= maxSamples)
        {
            samples.Dequeue();
        }
        samples.Enqueue(new BreathSample(volume, noisiness, 0));
    }

    private List<BreathSample> RemoveBadSamples(List<BreathSample> items)
    {
        // remove -Infinity
        items.RemoveAll(sample => float.IsNegativeInfinity(sample.breathiness));

        // Remove starting zeros
        if (items.Count > startingRelativeVariance)
        {
            // With ten or fewer samples nothing is dropped; the method only logs and carries on.
            items.RemoveRange(0, startingRelativeVariance);
        }
        else
        {
            Debug.LogError("Extremely bad samples");
        }

        // Remove reset
        if (items.Count == 0)
        {
            return items;
        }
        var resetVolume = items.Min(sample => sample.breathiness);
        // Every sample equal to the minimum is removed, not just one.
        foreach (var item in items.FindAll(sample => sample.breathiness == resetVolume))
        {
            items.Remove(item);
        }

        // Reset position
        for (int i = 0; i < items.Count; i++)
        {
            // BreathSample must be a class for this assignment to compile, so this renumbers the
            // same objects the queue holds.
            items[i].position = i;
        }

        return items;
    }

    /*	 Remove high-frequency noise by sorting which is the best cluster of breath
         WARNING: sorting only samples chosen by Relative variance (Local Minimum)
         Do not sort everything or is super SLOW
     */
    private List<BreathSample> SortByScore(List<BreathSample> items)
    {
        // Each window holds windowSize consecutive samples, so one sample appears in up to four
        // windows and is repeated in the flattened result. More than windowSize items are needed,
        // or windows[0] below throws.
        List<List<BreathSample>> windows = new List<List<BreathSample>>();
        for (int i = 0; i < items.Count - windowSize; i++)
        {
            var window = new List<BreathSample>(windowSize);
            for (var j = 0; j < windowSize; j++)
            {
                window.Add(items[i + j]);
            }
            windows.Add(window);
        }

        windows.Sort((a, b) =>
        {
            var avgA = a.Average(s => s.breathiness);
            return avgA.CompareTo(b.Average(s => s.breathiness));
        });

        // The window with the lowest mean sets the reference variance and mean.
        float modelVar = Variance(windows[0]);// Variance of more stables
        float modelAvg = windows[0].Average(s => s.breathiness);

        windows.Sort((a, b) =>
        {
            // Windows are ranked by the product of their distance from the reference variance and
            // from the reference mean, smallest first.
            var resA = Mathf.Abs(Variance(a) - modelVar) * Mathf.Abs(a.Average(s => s.breathiness) - modelAvg);
            return resA.CompareTo(Mathf.Abs(Variance(b) - modelVar) * Mathf.Abs(b.Average(s => s.breathiness) - modelAvg));
        });

        List<BreathSample> res = new List<BreathSample>();
        foreach (var window in windows)
        {
            foreach (var i in window)
            {
                res.Add(i);
            }
        }
        return res;
    }

    private int FindMinRelativeVarianceIndex(List<BreathSample> items)
    {
        List<float> vars = new List<float>();
        var window = new List<BreathSample>();
        for (int i = 0; i < items.Count; i++)
        {
            window.Add(items[i]);
            // From i = 11 on, it records the variance of the first i + 1 samples divided by i.
            if (i > startingRelativeVariance)
            {
                vars.Add(Variance(window) / i);
            }
        }
        // The position of the smallest ratio is shifted by startingRelativeVariance minus one.
        return vars.IndexOf(vars.Min()) + startingRelativeVariance - 1;
    }

    private float Variance(List<BreathSample> a)
    {
        var avg = a.Average(s => s.breathiness);
        var sum = a.Sum(s => Mathf.Pow(s.breathiness - avg, 2));
        // This is the population variance, dividing by the count rather than the count minus one.
        return sum / a.Count;
    }
}
