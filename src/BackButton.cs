/*
 * Turns the gamepad Back button into short-press, hold-progress, long-press and cancel callbacks,
 * and quits the app while Escape is down. The static Instance points to the most recently awakened
 * component. Each frame, the time since the button went down decides the event: a release before
 * shortPressDelay is a short press, holding past longPressDelay fires the long press once, and in
 * between OnBackHold gets progress. A head-tilt detector uses the same timing and shares the same
 * state.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class BackButton : MonoBehaviour
{
    public static BackButton Instance { get; private set; }

	void Awake() {
        Instance = this;	
	}

    void Update()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }
        HandleBackButtonState();
    }

    public delegate void BackButtonDelegate(BackButton backButton, float value);

    public Action OnShortPress;
    public Action OnLongPress;
    public Action OnLongPressCancelled;
    public BackButtonDelegate OnBackHold;

    /// <summary>
    /// Seconds of real time; initialDownTime stays -1 until the first press.
    /// </summary>
    float shortPressDelay = 0.25f, longPressDelay = 0.75f, initialDownTime = -1f;
    bool messageSent;

    void HandleBackButtonState()
    {
        if (GamepadFacade.GetDown(GamepadFacade.ButtonCode.Back))
        {
            initialDownTime = Time.realtimeSinceStartup;
            // Cleared on each new press so that press can fire a callback once.
            messageSent = false;
        }
        else if (GamepadFacade.GetUp(GamepadFacade.ButtonCode.Back))
        {
            float lastPressTime = Time.realtimeSinceStartup - initialDownTime;
            // A release after 0.1 s is a short press; any release at or after 0.25 s, even after
            // the long press fired, calls OnLongPressCancelled.
            if (lastPressTime < shortPressDelay)
            {
                messageSent = true;
                if (OnShortPress != null)
                    OnShortPress();
            }
            else
            if (OnLongPressCancelled != null)
            {
                OnLongPressCancelled();
            }
        }
        else if (GamepadFacade.Get(GamepadFacade.ButtonCode.Back) && messageSent == false)
        {
            float holdTime = Time.realtimeSinceStartup - initialDownTime;
            if (holdTime > longPressDelay)
            {
                messageSent = true;
                if (OnLongPress != null)
                    OnLongPress();
            }
            else
            if (holdTime > shortPressDelay && OnBackHold != null)
            {
                // Hold progress is computed from holdTime with the 0.25–0.75 s window as the
                // source range and 0 to 1 as the target.
                OnBackHold(this, MathUtilities.TranslateValueUsingRange(holdTime, shortPressDelay, longPressDelay, 0, 1));
            }
        }
    }

    private bool tiltStarted = false;
    void HandleTiltState()
    {
        // A tilt takes the place of the button going down; a tilt has no short press.
        if (DetectHeadTilt() && tiltStarted == false)
        {
            tiltStarted = true;
            initialDownTime = Time.realtimeSinceStartup;
            messageSent = false;
        }
        else
        if (!DetectHeadTilt() && tiltStarted == true)
        {
            // Ending a tilt always reports a cancel, even after OnLongPress fired.
            tiltStarted = false;
            if (OnLongPressCancelled != null)
            {
                OnLongPressCancelled();
            }
        }
        else if (DetectHeadTilt() && tiltStarted == true && messageSent == false)
        {
            float holdTime = Time.realtimeSinceStartup - initialDownTime;
            if (holdTime > longPressDelay)
            {
                messageSent = true;
                if (OnLongPress != null)
                    OnLongPress();
            }
            else
            if (holdTime > shortPressDelay && OnBackHold != null)
            {
                OnBackHold(this, MathUtilities.TranslateValueUsingRange(holdTime, shortPressDelay, longPressDelay, 0, 1));
            }
        }
    }

    bool DetectHeadTilt()
    {
        if (Camera.main == null)
        {
            return false;
        }
        Transform head = Camera.main.transform;
        // swipe up and hold
        float tiltAmount =
            Vector3.Dot(Vector3.Cross(head.up, Vector3.up), head.forward);

        // The dot of (head up × world up) with head forward is 0 for a level head and 1 at a 90°
        // roll to one side; 0.85 needs about 58° of roll.
        return tiltAmount > 0.85f;
    }
}
