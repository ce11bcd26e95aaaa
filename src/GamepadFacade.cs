/*
 * Static front for controller input that maps abstract axes and buttons onto named Unity Input
 * Manager axes and buttons. Button One and Back also accept the GvrController click and app
 * buttons. GetDown, GetUp and Get share one mapping for the press frame, the release frame and
 * held state. The first axis comes from the TouchpadJoystick singleton and the second from two
 * right-stick input axes.
 */
using UnityEngine;

public class GamepadFacade
{
    public enum Axis
    {
        First, Second
    }

    public enum ButtonCode
    {
        One, Two, Three, Four, Back, Start, PrimaryShoulder, SecondaryShoulder, None
    }

    public static Vector2 FirstAxis()
    {
        // Dereferences the singleton directly, so it must exist whenever the first axis is read.
        return TouchpadJoystick.Instance.JoystickPosition;
    }
    public static Vector2 SecondAxis()
    {
        // Both axis names must be defined in the Input Manager, or Input.GetAxis throws.
        return new Vector2(Input.GetAxis("Right_X_Axis"), Input.GetAxis("Right_Y_Axis"));
    }

    public static Vector2 GetAxis(Axis axis)
    {
        switch (axis)
        {
            case Axis.First:
                return FirstAxis();
            case Axis.Second:
                return SecondAxis();
            default:
                // Any value outside the enum's named axes reads as zero.
                return Vector2.zero;
        }
    }

    /// <summary>
    /// True only during the frame the button went down.
    /// </summary>
    public static bool GetDown(ButtonCode code)
    {
        switch (code)
        {
            case ButtonCode.One:
                // Either source counts, so a keyboard or gamepad press and a controller click
                // behave the same.
                return Input.GetButtonDown("Fire1") || GvrController.ClickButtonDown;
            case ButtonCode.Two:
                return Input.GetButtonDown("Fire2");
            case ButtonCode.Three:
                return Input.GetButtonDown("Fire3");
            case ButtonCode.Four:
                return Input.GetButtonDown("Jump");
            case ButtonCode.Back:
                return Input.GetButtonDown("Back") || GvrController.AppButtonDown;
            case ButtonCode.Start:
                return Input.GetButtonDown("Start");
            case ButtonCode.PrimaryShoulder:
                return Input.GetButtonDown("LeftShoulder");
            case ButtonCode.SecondaryShoulder:
                return Input.GetButtonDown("RightShoulder");
            default:
                // ButtonCode.None and any unmapped value always report not pressed.
                return false;
        }
    }

    /// <summary>
    /// True only during the frame the button was released; the mapping matches GetDown.
    /// </summary>
    public static bool GetUp(ButtonCode code)
    {
        switch (code)
        {
            case ButtonCode.One:
                return Input.GetButtonUp("Fire1") || GvrController.ClickButtonUp;
            case ButtonCode.Two:
                return Input.GetButtonUp("Fire2");
            case ButtonCode.Three:
                return Input.GetButtonUp("Fire3");
            case ButtonCode.Four:
                return Input.GetButtonUp("Jump");
            case ButtonCode.Back:
                return Input.GetButtonUp("Back") || GvrController.AppButtonUp;
            case ButtonCode.Start:
                return Input.GetButtonUp("Start");
            case ButtonCode.PrimaryShoulder:
                return Input.GetButtonUp("LeftShoulder");
            case ButtonCode.SecondaryShoulder:
                return Input.GetButtonUp("RightShoulder");
            default:
                return false;
        }
    }

    /// <summary>
    /// True on every frame the button is held, with the same mapping as GetDown.
    /// </summary>
    public static bool Get(ButtonCode code)
    {
        switch (code)
        {
            case ButtonCode.One:
                return Input.GetButton("Fire1") || GvrController.ClickButton;
            case ButtonCode.Two:
                return Input.GetButton("Fire2");
            case ButtonCode.Three:
                return Input.GetButton("Fire3");
            case ButtonCode.Four:
                return Input.GetButton("Jump");
            case ButtonCode.Back:
                return Input.GetButton("Back") || GvrController.AppButton;
            case ButtonCode.Start:
                return Input.GetButton("Start");
            case ButtonCode.PrimaryShoulder:
                return Input.GetButton("LeftShoulder");
            case ButtonCode.SecondaryShoulder:
                return Input.GetButton("RightShoulder");
            default:
                return false;
        }
    }
}
