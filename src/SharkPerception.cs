using System.Collections.Generic;
using UnityEngine;
using RAIN.Entities.Aspects;
using RAIN.Perception.Sensors;

/// <summary>
/// Runs the shark's sensors every frame, the visual one for the body and the noise one for sounds,
/// and hands the AspectInterest of each sensed aspect to SharkAI.DetectedAspect, once per frame even
/// when both sensors find it.
/// </summary>
public class SharkPerception : MonoBehaviour
{
    public SharkAI shark;
    public VisualSensor bodySensor;
    public SharkNoiseSensor noiseSensor;

    private List<AspectInterest> sensed = new List<AspectInterest>();

    void Start()
    {
        if (shark == null)
        {
            shark = GetComponent<SharkAI>();
        }
    }

    void Update()
    {
        sensed.Clear();
        Sense(bodySensor);
        Sense(noiseSensor);

        foreach (var interest in sensed)
        {
            shark.DetectedAspect(interest);
        }
    }

    private void Sense(VisualSensor sensor)
    {
        if (sensor == null || !sensor.isActiveAndEnabled)
        {
            return;
        }
        foreach (RAINAspect aspect in sensor.Sense())
        {
            if (aspect.Entity == null || aspect.Entity.Form == null)
            {
                continue;
            }
            var interest = aspect.Entity.Form.GetComponent<AspectInterest>();
            if (interest != null && !sensed.Contains(interest))
            {
                sensed.Add(interest);
            }
        }
    }
}
