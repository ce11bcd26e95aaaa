using UnityEngine;

/// <summary>
/// Linear mapping of a value from one range into another. The result is not clamped, so values
/// outside the source range land outside the target range.
/// </summary>
public static class MathUtilities
{
    public static float TranslateValueUsingRange(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        // An empty source range has no slope; it maps everything to the start of the target.
        if (fromMax == fromMin)
        {
            return toMin;
        }
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    public static float TranslateValueUsingRange(float value, float[] from, float[] to)
    {
        return TranslateValueUsingRange(value, from[0], from[1], to[0], to[1]);
    }

    public static float TranslateValueUsingRange(float value, Vector2 from, Vector2 to)
    {
        return TranslateValueUsingRange(value, from.x, from.y, to.x, to.y);
    }
}
