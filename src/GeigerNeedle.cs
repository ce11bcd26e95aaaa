using UnityEngine;

public class GeigerNeedle : MonoBehaviour 
{
	public float minRotation;
	public float maxRotation;
	
	private Transform t;
	private Vector3 eulerAngles;

	public Transform target;
	public Transform origin;

	public float maxDistance;

	void Awake()
	{
		t = this.transform;
		eulerAngles = t.localEulerAngles;
	}

	void Start()
	{
		// With nothing to measure, the needle parks at minRotation and this component disables and
		// removes itself, so Update never reads null transforms.
		if (target == null || origin == null) {
			ValueToAngle(0);
			enabled = false;
			Destroy (this);
		}
	}

	void Update () 
	{
		// Compute a ratio in the distance and set the new angle
		Vector3 direction = (target.position - origin.position).normalized;
		float distance = Vector3.Distance(target.position, origin.position);

		// Closer targets give a smaller ratio and so a higher reading; beyond maxDistance the
		// clamp holds it at minimum.
		float ratio = distance / maxDistance;

		// Facing scales distance by 0.75 to 1.25, so a target off to the side reads halfway and
		// direction shifts the needle.
		ratio *= MathUtilities.TranslateValueUsingRange( Vector3.Dot(origin.forward, -direction.normalized), -1, 1, 0.75f, 1.25f);

		ValueToAngle(1 - ratio);
	}

	void ValueToAngle(float val)
	{
		eulerAngles.y = Mathf.Lerp (minRotation, maxRotation, Mathf.Clamp01 (val));
		t.localEulerAngles = eulerAngles;
	}
}
