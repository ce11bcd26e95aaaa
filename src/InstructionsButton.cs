/*
 * Recolors the attached Image every frame to show whether the chosen gamepad button is held.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InstructionsButton : MonoBehaviour {

	private Image button;

	public GamepadFacade.ButtonCode buttonCode;
	public Color releasedColour;
	public Color pressedColour;
	
	void Awake()
	{
		button = GetComponent<Image>();
	}
	void Update()
	{
		UpdateGraphics();
	}
	
	/// <summary>
	/// Subclasses pass force to show the pressed color even while the button is released.
	/// </summary>
	protected virtual void UpdateGraphics(bool force = false)
	{
		button.color = GamepadFacade.Get(buttonCode) || force ? pressedColour : releasedColour;
	}
}
