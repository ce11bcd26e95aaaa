using UnityEngine.VR;

/// <summary>
/// Tells the headsets apart: Detect() is false on an Oculus device and true on any other.
/// </summary>
public static class DetectHeadset
{
    public static bool Detect()
    {
        string device = VRSettings.loadedDeviceName;
        return device == null || device.ToLowerInvariant().IndexOf("oculus") < 0;
    }
}
