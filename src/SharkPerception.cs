using System.Collections.Generic;
using UnityEngine;
using RAIN.Entities.Aspects;
using RAIN.Perception.Sensors;

/// <summary>
/// Runs the shark's sensors every frame, the visual one for the body aspect and the noise one for
/// every other aspect, and hands the AspectInterest of each sensed aspect to SharkAI.DetectedAspect.
/// </summary>
public class SharkPerception : MonoBehaviour
{
    public SharkAI shark;
    public VisualSensor bodySensor;
    public SharkNoiseSensor noiseSensor;
    public string bodyAspectName = "Body";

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
        Sense(bodySensor, true);
        Sense(noiseSensor, false);

        foreach (var interest in sensed)
        {
            shark.DetectedAspect(interest);
        }
    }

    private void Sense(VisualSensor sensor, bool body)
    {
        if (sensor == null || !sensor.isActiveAndEnabled)
        {
            return;
        }
        foreach (RAINAspect aspect in sensor.Sense(body ? bodyAspectName : null))
        {
            if ((!body && aspect.AspectName == bodyAspectName) || aspect.Entity == null || aspect.Entity.Form == null)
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
