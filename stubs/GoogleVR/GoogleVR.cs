// Stand-in for the Google VR (Daydream/Cardboard) SDK: controller buttons and touchpad, handedness, permissions, arm model, magnet trigger.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GvrController
{
    internal static readonly DeviceButton click = new DeviceButton(), app = new DeviceButton(), touch = new DeviceButton();
    internal static Vector2 touchPos;

    /// <summary>
    /// The button and touch states change only when these internal fields are set from outside; no
    /// controller is read, unlike in the SDK.
    /// </summary>
    public static bool ClickButton { get { return click.Held; } }
    public static bool ClickButtonDown { get { return click.Down; } }
    public static bool ClickButtonUp { get { return click.Up; } }
    public static bool AppButton { get { return app.Held; } }
    public static bool AppButtonDown { get { return app.Down; } }
    public static bool AppButtonUp { get { return app.Up; } }
    public static bool IsTouching { get { return touch.Held; } }
    public static bool TouchDown { get { return touch.Down; } }
    public static bool TouchUp { get { return touch.Up; } }
    public static Vector2 TouchPos { get { return touchPos; } }
}

public static class GvrSettings
{
    public enum UserPrefsHandedness { Error = -1, Right, Left }

    internal static UserPrefsHandedness handedness = UserPrefsHandedness.Right;
    /// <summary>
    /// Stays Right unless the internal field is changed, whereas the SDK returns the user's system
    /// preference.
    /// </summary>
    public static UserPrefsHandedness Handedness { get { return handedness; } }
}

public class GvrPermissionsRequester
{
    public class PermissionStatus
    {
        public PermissionStatus(string name, bool granted) { Name = name; Granted = granted; }
        public string Name { get; private set; }
        public bool Granted { get; private set; }
    }

    internal static readonly HashSet<string> granted = new HashSet<string>();
    internal static readonly List<KeyValuePair<string[], Action<PermissionStatus[]>>> pending = new List<KeyValuePair<string[], Action<PermissionStatus[]>>>();
    private static readonly GvrPermissionsRequester instance = new GvrPermissionsRequester();

    public static GvrPermissionsRequester Instance { get { return instance; } }

    public bool IsPermissionGranted(string permission) { return granted.Contains(permission); }

    // Asks the user; the callback runs when the host answers (Host.AnswerGvrPermissionRequest).
    public void RequestPermissions(string[] permissionArray, Action<PermissionStatus[]> callback)
    {
        pending.Add(new KeyValuePair<string[], Action<PermissionStatus[]>>((string[])permissionArray.Clone(), callback));
    }
}

// The arm model of the scene; its wrist pose comes from the host, and each frame it raises OnArmModelUpdate.
public class GvrArmModel : MonoBehaviour
{
    public delegate void OnArmModelUpdateEvent();

    internal static Vector3 devicePosition;
    internal static Quaternion deviceRotation = Quaternion.identity;

    public static GvrArmModel Instance { get; internal set; }
    public event OnArmModelUpdateEvent OnArmModelUpdate;

    /// <summary>
    /// Returns the stored device pose as it is; the SDK's arm model derives the wrist from
    /// controller orientation and handedness.
    /// </summary>
    public Vector3 wristPosition { get { return devicePosition; } }
    public Quaternion wristRotation { get { return deviceRotation; } }

    private void Awake() { Instance = this; }
    private void OnDestroy() { if (Instance == this) Instance = null; }

    private void Update()
    {
        if (OnArmModelUpdate != null) OnArmModelUpdate();
    }
}

// The Cardboard magnet trigger.
public class MagnetSensor
{
    internal static int pulseFrame = -1;
    private static readonly MagnetSensor instance = new MagnetSensor();

    public static MagnetSensor Instance { get { return instance; } }
    public bool Pressed { get { return pulseFrame == Time.frameCount; } }
}
