/*
 * A RAIN visual sensor that ignores aspects that are not shown visually or have zero visual size.
 * For the rest, it enlarges the squared range by 20 times the aspect's visual size, so larger
 * aspects are sensed from farther away.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Perception.Sensors;
using RAIN.Core;
using RAIN.Motion;
using RAIN.Navigation;
using RAIN.Navigation.Graph;
using RAIN.Navigation.Targets;
using RAIN.Perception;
using RAIN.Serialization;
using RAIN.Entities.Aspects;
using RAIN.Belief;

[RAINSerializableClass]
[RAINElement("Shark Noise Sensor")]

public class SharkNoiseSensor : VisualSensor
{
    protected override bool TestVisibility(RAINAspect aAspect, float aSqrRange, Matrix4x4 aSensorSpace)
    {
        if (!aAspect.ShowVisual || aAspect.VisualSize==0)
            return false;
        // For example, a squared range of 100 with visual size 2 becomes 140.
        return base.TestVisibility(aAspect,aSqrRange + 20* aAspect.VisualSize, aSensorSpace);
    }        
}
