// Stand-in for the Oculus Utilities' OVRInput: which controllers are connected, as the host sets it.
public static class OVRInput
{
    [System.Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 0x00000001,
        RTouch = 0x00000002,
        Touch = LTouch | RTouch,
        Remote = 0x00000004,
        Gamepad = 0x00000010,
        Touchpad = 0x08000000,
        LTrackedRemote = 0x01000000,
        RTrackedRemote = 0x02000000,
        Active = unchecked((int)0x80000000),
        All = ~None,
    }

    internal static Controller connected;

    // True when any of the given controllers is connected.
    public static bool IsControllerConnected(Controller controller) { return (connected & controller & ~Controller.Active) != 0; }
}
