/*
 * Extends the button display to a gamepad stick: it shows the pressed color while the stick is off
 * center and slides the graphic from its starting position toward the stick direction.
 */
using UnityEngine;
using DG.Tweening;

public class InstructionsJoystick : InstructionsButton
{
	public GamepadFacade.Axis axisCode;
	
	public float movingDistance;
	
	// Store position
	private Vector3 originalPosition;
	private Vector3 offsetPosition	= Vector3.zero;
	private RectTransform rectTransform;
	
	// Use this for initialization
	void Start () 
	{
		rectTransform		= transform as RectTransform;
		originalPosition 	= rectTransform.localPosition;
	}
	
	protected override void UpdateGraphics (bool force = false)
	{
		Vector2 axis	= GamepadFacade.GetAxis(axisCode);
		base.UpdateGraphics (axis.magnitude > 0);
		// Example: movingDistance 20 with axis (0.5, -1) puts the target 10 right and 20 down from
		// the start.
		offsetPosition.x= axis.x * movingDistance;
		offsetPosition.y= axis.y * movingDistance;
		// Update button pointer
		transform.localPosition = Vector3.Lerp(transform.localPosition, originalPosition + offsetPosition, Time.deltaTime * 50.0f);
	}
}
