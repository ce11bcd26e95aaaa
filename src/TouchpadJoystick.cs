/*
 * Turns the Gvr controller touchpad into a virtual joystick measured from where the touch began.
 * Instance creates its own object on first access if none exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchpadJoystick : MonoBehaviour {
	private static TouchpadJoystick instance;
	public static TouchpadJoystick Instance {
		get {
			if (instance == null) {
				var go = new GameObject ("TouchpadJoystick", typeof(TouchpadJoystick));
				instance = go.GetComponent<TouchpadJoystick>();
			}
			return instance;
		}
		private set {instance = value;}
	}
	public Vector2 JoystickPosition {get; private set;}
	public Vector2 RawPosition {
		get {
			// Maps TouchPos from 0..1 to -1..1 and flips Y; a touch at (0.75, 0.25) gives (0.5,
			// 0.5).
			return Vector2.Scale(GvrController.TouchPos*2 - Vector2.one, touchPositionDirection);
		}
	}

	Vector2 startPosition;

	private static Vector2 touchPositionDirection = new Vector2 ( 1.0f, -1.0f );
	private static float deathZone = 0.075f;

	// Update is called once per frame
	void Update () {
		// Update positional dynamics.		
		// Check dynamics edge states.
		bool touching = false;
		bool touchDown = false;
		bool touchUp = false;

		// A touch while the pad is clicked isn't read as joystick motion, so JoystickPosition
		// keeps its last value.
		touching = GvrController.IsTouching && !GvrController.ClickButton;
		touchDown = GvrController.TouchDown;
		touchUp = GvrController.TouchUp;

		if (touchDown) {
			startPosition = RawPosition;
		}

		if (touching) {
			var joy = Vector2.ClampMagnitude(RawPosition - startPosition, 1);
			// Offsets within deathZone read as zero.
			if(joy.sqrMagnitude > deathZone * deathZone) {
				JoystickPosition = joy;
			} else {
				JoystickPosition = Vector2.zero;
			}
		}

		// Releasing the pad always recenters the joystick.
		if (touchUp) {
			JoystickPosition = Vector2.zero;
		}
	}
}
