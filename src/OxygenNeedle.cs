/*
 * Rotates this transform around local Y between minRotation and maxRotation to match the tank's
 * normalized oxygen level, updating on each level-change event while enabled.
 */
using UnityEngine;

public class OxygenNeedle : MonoBehaviour
{
	public float minRotation;
	public float maxRotation;
	
	Transform t;
	Vector3 eulerAngles;
	public OxygenTank oxygenTank;
	
	void Awake()
	{
		t = transform;
		
		// Cached so that only the Y angle is changed and the starting X and Z tilt are kept.
		eulerAngles = t.localEulerAngles;
	}


	void OnEnable()
	{
		if (oxygenTank != null) {
			oxygenTank.OnOxygenLevelChanged += ValueToAngle;
		}
	}
	void OnDisable()
	{
		if (oxygenTank != null) {
			oxygenTank.OnOxygenLevelChanged -= ValueToAngle;
		}
	}

	void Start()
	{
		// Shows a full tank before the first event arrives, then removes this component if no tank
		// is assigned.
		ValueToAngle (1.0f);
		if (oxygenTank == null)
			Destroy (this);
		
	}

	void ValueToAngle(float val)
	{
		eulerAngles.y = Mathf.Lerp(minRotation, maxRotation, Mathf.Clamp01(val));
		
		t.localEulerAngles = eulerAngles;
	}
}
