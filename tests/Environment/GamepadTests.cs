/*
 * Feeds simulated touchpad, click button, handedness and controller state through the test host.
 * It checks the joystick facade, the instruction widgets, the reticle, the arm switcher, the
 * colour changers and the animated colour lerper. Touch input is read as an offset from the pad
 * centre.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GamepadTests : EnvironmentTest
{
    /// <summary>
    /// Presses the touchpad at a normalised point and steps one frame so components read the touch.
    /// </summary>
    private static void Touch(float x, float y) { Host.SetGvrTouch(true, new Vector2(x, y)); Host.Step(); }

    [Fact]
    public void H7_TouchpadButtonsInstructionsReticleAndArms()
    {
        var touchpad = TouchpadJoystick.Instance;
        var button = Add<InstructionsButton>("Button");
        button.pressedColour = Color.red;
        var knob = Add<InstructionsJoystick>("Knob", new Vector3(1, 1, 0));
        knob.movingDistance = 10f; knob.pressedColour = Color.green;
        Touch(0.5f, 0.5f);
        // From the centre, the touch at (0.9,0.2) reads (0.9-0.5)×2 = 0.8 on x and (0.5-0.2)×2 =
        // 0.6 on y, so y grows as the touch y falls. The knob at (1,1) with movingDistance 10 is
        // expected at 1+8 = 9 and 1+6 = 7.
        Touch(0.9f, 0.2f);
        Host.Run(0.5f);
        Assert.True(new Vector2(0.8f, 0.6f) == GamepadFacade.GetAxis(GamepadFacade.Axis.First));
        Assert.Equal(Color.green, knob.GetComponent<Image>().color);
        Near(new Vector3(9, 7, 0), knob.transform.localPosition);
        Host.SetGvrClickButton(true);
        Host.Step();
        Assert.Equal(Color.red, button.GetComponent<Image>().color);
        Host.SetGvrTouch(false, Vector2.zero);
        Host.Run(0.5f);
        // Releasing the touch returns the joystick to zero within half a second.
        Assert.Equal(Vector2.zero, touchpad.JoystickPosition);

        var reticle = Add<ReticleEnabler>("Reticle");
        var pointer = reticle.m_model = Make("Pointer");
        // The reticle watches only the right tracked remote, which is not connected yet. The model
        // is expected hidden under left handedness.
        reticle.m_controller = new[] { OVRInput.Controller.RTrackedRemote };
        GameObject left = Make("Left"), right = Make("Right");
        var arms = Add<ArmSwitcher>("Arms");
        SetField(arms, "leftArm", left);
        SetField(arms, "rightArm", right);
        Host.SetGvrHandedness(GvrSettings.UserPrefsHandedness.Left);
        Host.Step();
        Assert.True(!pointer.activeSelf && left.activeSelf && !right.activeSelf);
        // Connecting the right remote and switching to right-handed shows the pointer and swaps
        // which arm is active.
        Host.SetOVRControllerConnected(OVRInput.Controller.RTrackedRemote, true);
        Host.SetGvrHandedness(GvrSettings.UserPrefsHandedness.Right);
        Host.Step();
        Assert.True(pointer.activeSelf && !left.activeSelf && right.activeSelf);
    }

    [Fact]
    public void TouchesInsideTheDeadZoneReadZero()
    {
        var touchpad = TouchpadJoystick.Instance;
        Touch(0.5f, 0.5f);
        // An offset of 0.03 doubles to 0.06, which reads zero. An offset of 0.1 reads 0.2, so the
        // dead zone lies between those two values.
        Touch(0.53f, 0.5f);
        Assert.Equal(Vector2.zero, touchpad.JoystickPosition);
        Touch(0.6f, 0.5f);
        Assert.True(new Vector2(0.2f, 0f) == touchpad.JoystickPosition);
    }

    [Fact]
    public void H8_ColourChangersTintImagesMaterialsAndFadeGraphics()
    {
        var image = Add<Image>("Image").gameObject.AddComponent<ImageColorChanger>();
        image.selectedColor = Color.red; image.unselectedColor = Color.blue;
        var material = Add<MaterialColorChanger>("Material");
        material.mat = new Material(Shader.Find("Standard")); material.selectedColor = Color.green;
        material.unselectedColor = Color.gray;
        var graphic = Add<Image>("Lerper");
        var lerper = graphic.gameObject.AddComponent<MaskableColorLerper>();
        lerper.enabledColor = Color.white;
        Host.Step();
        Assert.True(image.GetComponent<Image>().color == Color.blue && material.mat.color == Color.gray);
        image.OnSelect();
        material.OnSelect();
        Assert.True(image.GetComponent<Image>().color == Color.red && material.mat.color == Color.green);

        // The false fade of the lerper is still running at 0.3 s. By 0.6 s the graphic is disabled
        // and cleared.
        lerper.EnableAnimated(false, true);
        Host.Run(0.3f);
        Assert.True(graphic.enabled);
        Host.Run(0.3f);
        Assert.True(!graphic.enabled && graphic.color == Color.clear);
        // With the second argument false, the change is in place before any frame runs.
        lerper.EnableAnimated(true, false);
        Assert.True(graphic.enabled && graphic.color == Color.white);
    }
}
