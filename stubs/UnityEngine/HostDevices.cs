// Stand-in for the devices' side of the host: how the host sets the device SDKs' state (Gvr*, OVRInput, MagnetSensor) and resets the outside products.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A device button the host holds or releases between frames; Down/Up hold for the one frame that follows a change.
    internal class DeviceButton
    {
        private bool held;
        private int downFrame = -1, upFrame = -1;

        internal void Set(bool value)
        {
            if (held == value) return;
            held = value;
            int next = Time.frameCount + 1;
            if (value) { if (upFrame == next) upFrame = -1; else downFrame = next; }
            else { if (downFrame == next) downFrame = -1; else upFrame = next; }
        }
        internal bool Held { get { return held; } }
        internal bool Down { get { return downFrame == Time.frameCount; } }
        internal bool Up { get { return upFrame == Time.frameCount; } }
        internal void Reset() { held = false; downFrame = upFrame = -1; }
    }

    public static partial class Host
    {
        public static void SetGvrClickButton(bool pressed) { GvrController.click.Set(pressed); }
        public static void SetGvrAppButton(bool pressed) { GvrController.app.Set(pressed); }
        // Touchpad: touching or not, and where (0..1 on both axes, origin top left).
        public static void SetGvrTouch(bool touching, Vector2 position)
        {
            GvrController.touch.Set(touching);
            GvrController.touchPos = position;
        }
        public static void SetGvrTouchPos(Vector2 position) { GvrController.touchPos = position; }
        public static void SetGvrHandedness(GvrSettings.UserPrefsHandedness handedness) { GvrSettings.handedness = handedness; }
        public static void SetGvrArmPose(Vector3 wristPosition, Quaternion wristRotation)
        {
            GvrArmModel.devicePosition = wristPosition;
            GvrArmModel.deviceRotation = wristRotation;
        }
        public static void SetGvrPermissionGranted(string permission, bool granted)
        {
            if (granted) GvrPermissionsRequester.granted.Add(permission); else GvrPermissionsRequester.granted.Remove(permission);
        }
        public static bool GvrPermissionRequestPending { get { return GvrPermissionsRequester.pending.Count > 0; } }
        // The user's answer to the permission dialogs asked so far: each asked permission is granted or denied, then the callbacks run.
        public static void AnswerGvrPermissionRequest(bool grant)
        {
            var requests = GvrPermissionsRequester.pending.ToArray();
            GvrPermissionsRequester.pending.Clear();
            foreach (var request in requests)
            {
                var results = new GvrPermissionsRequester.PermissionStatus[request.Key.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    SetGvrPermissionGranted(request.Key[i], grant);
                    results[i] = new GvrPermissionsRequester.PermissionStatus(request.Key[i], grant);
                }
                if (request.Value != null) request.Value(results);
            }
        }
        // A pull of the Cardboard magnet: MagnetSensor.Instance.Pressed is true during the next frame.
        public static void PullMagnet() { MagnetSensor.pulseFrame = Time.frameCount + 1; }
        public static void SetOVRControllerConnected(OVRInput.Controller controller, bool isConnected)
        {
            if (isConnected) OVRInput.connected |= controller; else OVRInput.connected &= ~controller;
        }

        static partial void ResetDevices()
        {
            GvrController.click.Reset();
            GvrController.app.Reset();
            GvrController.touch.Reset();
            GvrController.touchPos = Vector2.zero;
            GvrSettings.handedness = GvrSettings.UserPrefsHandedness.Right;
            GvrArmModel.Instance = null;
            GvrArmModel.devicePosition = Vector3.zero;
            GvrArmModel.deviceRotation = Quaternion.identity;
            GvrPermissionsRequester.granted.Clear();
            GvrPermissionsRequester.pending.Clear();
            MagnetSensor.pulseFrame = -1;
            OVRInput.connected = OVRInput.Controller.None;
            Ocean.Singleton = null;
            AstarPath.active = null;
            Purchaser.instance = null;
        }
    }
}
