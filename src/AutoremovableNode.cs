using System.Collections.Generic;

using UnityEngine;


// ExecuteInEditMode component
[ExecuteInEditMode]
public class AutoremovableNode : MonoBehaviour
{
	// Nav volume that will be containing this volume
	public NavVolume navVolume;

	// Center position multiplier of the node
	public float centerFactor = 0.5f;

	// Factor to scale the supression distance from the node
	public float destroyDistanceFactor = 0.4f;

	// Performed on this node
	public bool shouldCenter;



	// Initialize object
	public void Start () {
		// Because of ExecuteInEditMode, this also runs when the node is created in the editor.
		CheckZoneInclusion ();
	}



	// Per-frame logic of this component. Dispatches certain operations.
	void Update () {
		if (shouldCenter && navVolume != null) {
			// The flag is cleared first so each request runs the steps once.
			shouldCenter = false;
			CenterInCorridor ();
			PushFromGround ();
			// Checked after centering and lifting, so it uses the final position. With Scale 2 and
			// factor 0.4, nodes closer than 0.8 units to a hit are removed.
			if (ClosestDistanceToWall () < navVolume.Scale*destroyDistanceFactor) {
				DestroyNode();
			}
		}
	}


	// if the cell is inside any bounding zone, it is destroyed
	void CheckZoneInclusion () {
		List<GameObject> zones = new List<GameObject> ();
		foreach (string tag in new List<string>() {"HiddingZone", "Obstacle"}) {
			zones.AddRange (GameObject.FindGameObjectsWithTag (tag));
		}

		// A node needs a Collider. Surviving nodes disable it, and disabled colliders are not hit
		// by raycasts, so other nodes' rays pass through them.
		Collider cellCollider = GetComponent<Collider> ();
		bool included = false;
		foreach (GameObject zone in zones) {
			Collider collider = zone.GetComponent<Collider> ();
			if (collider != null) {
				// Bounds are axis-aligned boxes, so overlapping a zone's box is enough, even
				// outside its actual shape.
				if (cellCollider.bounds.Intersects (collider.bounds)) {
					included = true;
					break;
				}
			}
		}

		if (included)
			DestroyNode ();
		else 
			cellCollider.enabled = false;
	}

	/* Methods for redundant nav points supression */

	// Centers the node between the walls like a pendulum
	void CenterInCorridor () {
		for (int i = 0; i < 1; i++) {
			transform.position = FindAverageCenter ();
		}
	}

	Vector3 FindAverageCenter () {
		// Four 45° steps span 180°, and each step casts both ways, giving eight rays around the
		// node.
		Quaternion iDirection = Quaternion.Euler (0, 45, 0);
		Vector3 direction = transform.forward;
		Vector3 central = Vector3.zero;
		RaycastHit hit;
		int realDirections = 0;
		const int numDirections = 4;

		// 2 directions for each forward and back directions
		// casting 8 rays in a pendular fashion

		for (int i = 0; i < numDirections; i++) {
			// A side with no hit counts as half a cell away. With centerFactor 0.5 this equals the
			// ray length.
			float minus = navVolume.Scale*0.5f;
			float plus = navVolume.Scale*0.5f;
			if (Physics.Raycast (transform.position, direction, out hit, navVolume.Scale*centerFactor, ~navVolume.ignoreLayers)) {
				plus = hit.distance;
			}
			if (Physics.Raycast (transform.position, -direction, out hit, navVolume.Scale*centerFactor, ~navVolume.ignoreLayers)) {
				minus = hit.distance;
			}
			if (plus - minus != 0) { // can be 0 if the current point is equidistant of obstacles on opposite directions (in a symetric canyon, for example), so it's safe to ignore
				realDirections++;
				// Shifts half the imbalance toward the farther side. If plus is 0.2 and minus is
				// 1.0, the move is -0.4 along direction, leaving 0.6 on each side.
				central += direction * (plus - minus) * 0.5f;
			}
			// rotate for the next ray
			direction = iDirection * direction;
		}

		// Max(1, ...) avoids dividing by zero when every direction is balanced.
		return transform.position + central / Mathf.Max(1, realDirections);
	}

	// Finds if the node is too close to a wall regardless of the center
	float ClosestDistanceToWall () {
		Quaternion iDirection = Quaternion.Euler (0, 45, 0);
		Vector3 direction = transform.forward;
		RaycastHit hit;
		float minimumDistance = navVolume.Scale*centerFactor;

		for (int i = 0; i < 8; i++) {
			if (Physics.Raycast (transform.position, direction, out hit, navVolume.Scale*centerFactor, ~navVolume.ignoreLayers)) {
				if (hit.distance < minimumDistance) {
					minimumDistance = hit.distance;
				}
			}

			// rotate for the next ray
			direction = iDirection * direction;
		}

		// If no ray hits, this is the full ray length, 1.0 with the defaults, which is above the
		// 0.8 removal threshold.
		return minimumDistance;
	}

	// Ground collision with a vertical ray
	void PushFromGround () {
		RaycastHit hit;
		if (Physics.Raycast (transform.position, -Vector3.up, out hit, navVolume.Scale*centerFactor, ~navVolume.ignoreLayers)) {
			// Lifts the node so the ground ends up exactly the ray length below. A hit at 0.3 with
			// reach 1.0 moves it up 0.7.
			float diff = navVolume.Scale*centerFactor - hit.distance;
			transform.Translate (diff * Vector3.up);
		}
	}

	// Auto removal
	void DestroyNode () {
		Debug.Log ("Destroying node");
		// DestroyImmediate is used because Destroy is not allowed outside play mode.
		DestroyImmediate (this.gameObject);
	}
}
