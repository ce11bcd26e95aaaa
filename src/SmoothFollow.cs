using UnityEngine;

/// <summary>
/// Moves and turns toward a point behind and above the target, easing a fraction of the gap each
/// physics step.
/// </summary>
public class SmoothFollow : MonoBehaviour {
    // The target we are following
    public Transform target;
    // The distance in the x-z plane to the target
    public float distance = 3;
    // the height we want the camera to be above the target
    public float height = 3;

    public float damping = 5;

    public bool smoothRotation = true;
    public float rotationDamping = 10;

    // Update is called once per frame
    void FixedUpdate () {
        // Calculate position
        Vector3 newPos = target.TransformPoint(0, height, -distance);
        // The blend fraction is deltaTime times damping; with 0.02 and 5 it covers 10 percent of
        // the gap per step, and a product over 1 is clamped by Lerp to an instant snap.
        transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * damping);
	    if (smoothRotation)
	    {
	        // Uses the target's up rather than world up so the camera rolls with a tilted target.
	        Quaternion newRot = Quaternion.LookRotation(target.position - transform.position, target.up);
	        transform.rotation = Quaternion.Slerp(transform.rotation, newRot, Time.deltaTime * rotationDamping);
	    }
	    else
	    {
	        transform.LookAt(target, target.up);
	    }
	}
}
