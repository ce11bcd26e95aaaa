/*
 * Makes the helmet follow the world pitch and yaw of its original parent with smoothing, dropping
 * roll and clamping pitch.
 */
using UnityEngine;

public class Helmet : MonoBehaviour 
{
	public Transform rotationParent;

	private Transform originalParent;

	private float previousYAngle;

	[Range(0, 100)]
	public float speed = 50; // speed is the rotate speed

	public float angleXUpLimit = 10;
	
	public float angleXDownLimit = 10;

	void Awake () 
	{
		originalParent = this.transform.parent;
	}

	void Start () 
	{
		this.transform.localScale = Vector3.one * 50;
	}
	
	void LateUpdate () 
	{
		SmoothRotation();
	}

	void SmoothRotation() 
	{
		// Euler x runs from 0 to 360, so a value above 180 means an upward pitch: with both limits
		// at 10, a parent pitch of 30 gives 10 and a pitch of 340 gives 350.
		float angleX = originalParent.eulerAngles.x > 180 ? Mathf.Max(360 - angleXUpLimit, originalParent.eulerAngles.x) : Mathf.Min(angleXDownLimit, originalParent.eulerAngles.x);

		Vector3 angle = new Vector3(angleX, originalParent.eulerAngles.y, 0);

		this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.Euler(angle), Time.deltaTime * speed);

	}
}
