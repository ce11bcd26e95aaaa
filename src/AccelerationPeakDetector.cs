/*
 * Finds step-like peaks in a stream of timed acceleration samples. AddTimeAcceleration appends
 * each sample to a sliding window that is trimmed to the longest accepted duration. Once the
 * window spans at least the shortest duration, ContainsPeak looks for the largest positive value
 * inside the peak range. It then needs the deepest dip on each side of that value to fall inside a
 * range scaled from the peak. A match yields the dip-to-dip duration, the peak value and a
 * dip-to-peak ratio. It drops the samples before the right dip and returns the values rescaled by
 * NormalizedPeak.
 */
using System.Collections.Generic;
using UnityEngine;

public class PeakInformation
{
    public float strenght, duration, hollowFactor;
    public PeakInformation(float strenght, float duration, float hollowFactor)
    {
        this.strenght = strenght;
        this.duration = duration;
        this.hollowFactor = hollowFactor;
    }

    public override string ToString()
    {
        return string.Format("[AccelerationPeakDetector]\nStrength:{0} Duration:{1} HollowFactor:{2}",
                                strenght, duration, hollowFactor);
    }
}

public class AccelerationPeakDetector
{
    /// <summary>
    /// Target range for NormalizedPeak; strength and duration are clamped to 0.05..1 after
    /// translation.
    /// </summary>
    private float[] normalizedRange = new float[] {0.05f, 1};
    private float[] acceptableRangeSeconds = new float[] { 0.25f, 0.8f };
    private float[] acceptableRangePeak = new float[] { 0.75f, 3.5f };
    private float acceptableHollowFactor = 0.25f;
    private List<KeyValuePair<float, float>> list = new List<KeyValuePair<float, float>>();

    public AccelerationPeakDetector(float[] rangeSeconds, float[] rangePeak, float hollowFactor)
    {
        // Min and Max order each range, so callers may pass the bounds either way round.
        acceptableRangeSeconds = new float[] { Mathf.Min(rangeSeconds), Mathf.Max(rangeSeconds) };
        acceptableRangePeak = new float[] { Mathf.Min(rangePeak), Mathf.Max(rangePeak) };
        acceptableHollowFactor = hollowFactor;
    }

    public override string ToString()
    {
        return string.Format("[AccelerationPeakDetector]\nStrength:{0}_{1} Duration:{2}_{3} HollowFactor:{4}",
                                acceptableRangePeak[0], acceptableRangePeak[1],
                                acceptableRangeSeconds[0], acceptableRangeSeconds[1],
                                acceptableHollowFactor);
    }

    public PeakInformation AddTimeAcceleration(float time, float acceleration)
    {
        list.Add(new KeyValuePair<float, float>(time, acceleration));
        // Keeps the window no longer than the upper bound, e.g. with 0.8 and times 0, 0.3, 0.9 the
        // span 0.9 drops the first sample, leaving 0.6.
        while (LenghtInSeconds(list) > acceptableRangeSeconds[1])
        {
            list.RemoveAt(0);
        }
        // Below the lower bound (0.25 by default) no search runs and null is returned.
        return isValueWithingRange(LenghtInSeconds(list), acceptableRangeSeconds) ? ContainsPeak() : null;
    }

    public void Print()
    {
        string s = "Time+Acceleration List: ";
        foreach (var item in list)
        {
            s += "\n" + item.Key + " " + item.Value;
        }
        Debug.Log(s);
    }

    public PeakInformation NormalizedPeak(PeakInformation peak)
    {
        // Hollow factor is passed through untouched; only strength and duration are translated and
        // clamped.
        return new PeakInformation(Mathf.Clamp(MathUtilities.TranslateValueUsingRange(peak.strenght, acceptableRangePeak, normalizedRange),
                                               normalizedRange[0], normalizedRange[1]),
                                   Mathf.Clamp(MathUtilities.TranslateValueUsingRange(peak.duration, acceptableRangeSeconds, normalizedRange),
                                               normalizedRange[0], normalizedRange[1]),
                                   peak.hollowFactor);
    }

    private float LenghtInSeconds(List<KeyValuePair<float, float>> sublist)
    {
        // Span is last timestamp minus first, so it relies on samples being added in time order;
        // an empty window counts as zero.
        return sublist.Count == 0 ? 0 : sublist[sublist.Count - 1].Key - sublist[0].Key;
    }

    private PeakInformation ContainsPeak()
    {
        int peakIndex = PeakIndex();
        if (peakIndex < 0)
        {
            return null;
        }

        // With peak 2 and factor 0.25 a dip must lie between -3 and -0.5.
        float[] acceptableRangeHollow = new float[] { -list[peakIndex].Value * (1f + acceptableHollowFactor * 2), -list[peakIndex].Value * acceptableHollowFactor };

        // The left search excludes the peak and the right search starts just after it, so neither
        // dip can be the peak itself.
        int leftHollowIndex = HollowIndex(list.GetRange(0, peakIndex), acceptableRangeHollow);
        int rightHollowIndex = HollowIndex(list.GetRange(peakIndex + 1, list.Count - (peakIndex + 1)), acceptableRangeHollow);

        if (leftHollowIndex < 0 || rightHollowIndex < 0)
        {
            return null;
        }

        int minIndex = leftHollowIndex;
        // Converts the right dip's index within the sublist back to an index in the whole window.
        int maxIndex = peakIndex + 1 + rightHollowIndex;


        // Duration spans from the left dip to the right dip inclusive; the ratio divides the lower
        // of the two dips by the positive peak, so it comes out negative.
        PeakInformation peak = new PeakInformation(list[peakIndex].Value,
                                            LenghtInSeconds(list.GetRange(leftHollowIndex, maxIndex - leftHollowIndex + 1)),
                                            Mathf.Min(list[minIndex].Value, list[maxIndex].Value) / list[peakIndex].Value);

        // Keeps the right dip as the window's first sample, so the same peak is not found again
        // and that dip can act as the next peak's left dip.
        Flush(maxIndex);

        return NormalizedPeak(peak);
    }

    private int PeakIndex()
    {
        if (list.Count == 0)
        {
            return -1;
        }

        // Starting from at least zero means a window of only non-positive values yields maximum 0,
        // which fails the peak range and returns -1.
        float maximum = Mathf.Max(list[0].Value, 0);
        int maxIndex = 0;

        // Strict comparison keeps the earliest sample on ties.
        for (int i = 1; i < list.Count; i++)
        {
            if (list[i].Value > maximum)
            {
                maximum = list[i].Value;
                maxIndex = i;
            }
        }
        return isValueWithingRange(maximum, acceptableRangePeak) ? maxIndex : -1;
    }

    private int HollowIndex(List<KeyValuePair<float, float>> sublist, float[] acceptableRangeHollow)
    {
        if (sublist.Count == 0)
        {
            return -1;
        }

        float minimum = sublist[0].Value;
        int minIndex = 0;
        for (int i = 1; i < sublist.Count; i++)
        {
            if (sublist[i].Value < minimum)
            {
                minimum = sublist[i].Value;
                minIndex = i;
            }
        }
        // Only the single deepest value is tested; if it lies outside the range, no other dip is
        // tried.
        return isValueWithingRange(minimum, acceptableRangeHollow) ? minIndex : -1;
    }

    private void Flush(int rightHollowIndex)
    {
        // An index outside the window leaves it unchanged.
        if (rightHollowIndex < 0 || rightHollowIndex >= list.Count)
        {
            return;
        }
        list.RemoveRange(0, rightHollowIndex);
    }

    private bool isValueWithingRange(float value, float[] range)
    {
        // Both bounds are inclusive.
        return (value >= range[0] && value <= range[1]);
    }
}
