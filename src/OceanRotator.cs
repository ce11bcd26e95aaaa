/*
 * Keeps this object riding the ocean surface and tilting with it. Each frame it sets its height
 * from the water under its fixed x and z. It derives pitch and roll from two pairs of nearby water
 * samples, and counter-rotates the background camera by that tilt. While enabled it points
 * Physics.gravity along the ocean's down axis, and on disable it sets gravity straight down.
 */
using UnityEngine;

public class OceanRotator : MonoBehaviour {
    public float width = 5;
    public float lenght = 5;
    public float angleFactor = 0.5f;

    public float tileSize = 256;
    public float ypos;

    float gravityMagnitude = 9.8f;
    public Transform backgroundCamera;

    public Ocean ocean;
    Vector3[] zAxisBlobs;
    Vector3[] xAxisBlobs;
    Vector3 pos;
    Vector3 originalGravity;
    float Sign { get { return -1; } } // Inverts submarine direction

	// Use this for initialization
	void OnEnable () {
	    if (ocean == null) {
	        ocean = Ocean.Singleton;	    
	    }
        originalGravity = Vector3.down * gravityMagnitude;
        // Only x and z of these points are read later, so the sample spots stay where they were
        // captured here; only pos.y is rewritten each frame.
        pos = transform.position;
        zAxisBlobs = new Vector3[] { pos - new Vector3(lenght * 0.5f, 0, 0), pos + new Vector3(lenght * 0.5f, 0, 0) };
        xAxisBlobs = new Vector3[] { pos - new Vector3(0, 0, width * 0.5f), pos + new Vector3(0, 0, width * 0.5f) };
	}

    void OnDisable()
    {
        Physics.gravity = originalGravity;
    }

	// Update is called once per frame
	void Update () {
        UpdatePosition();
		UpdateRotation();
		Physics.gravity = -ocean.transform.up * gravityMagnitude;
	}

	private void UpdatePosition() {
		// The sampled height is negated by Sign and then offset by ypos; water heights are always
		// looked up with tileSize added to both coordinates.
		pos.y = Sign * ocean.GetWaterHeightAtLocation2 (pos.x + tileSize, pos.z + tileSize) + ypos;
	    transform.position = pos;
	}

	private void UpdateRotation() {
		float xAxisAngle = AngleDifference (xAxisBlobs [0], xAxisBlobs [1]) - 90;
		float zAxisAngle = AngleDifference (zAxisBlobs [0], zAxisBlobs [1]) - 90;
		while (zAxisAngle > 180) {
			zAxisAngle -= 360;
		}
		while (xAxisAngle > 180) {
			xAxisAngle -= 360;
		}

		zAxisAngle *= angleFactor;
		xAxisAngle *= angleFactor;

		var rotation = Quaternion.Euler (Sign * xAxisAngle, 0, Sign * -zAxisAngle);
		transform.localRotation = rotation;
		backgroundCamera.rotation = Quaternion.Inverse (rotation) * Camera.main.transform.rotation;
	}

	private float AngleDifference(Vector3 a, Vector3 b) {
		a.y = ocean.GetWaterHeightAtLocation2(a.x + tileSize, a.z + tileSize);
		b.y = ocean.GetWaterHeightAtLocation2(b.x + tileSize, b.z + tileSize);
		float distance = Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.z - b.z));
		// Flat water gives atan2(d, 0) = 90 degrees, which UpdateRotation turns into 0; with d = 5
		// and b five units higher, 45 - 90 = -45, scaled by angleFactor 0.5 to -22.5.
		return Mathf.Atan2 (distance, b.y - a.y) * Mathf.Rad2Deg;
	}

    public void EnableRenderers(bool enable)
    {
        // Disable renderers so it doesn't get seen by the reflection camera
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = enable;
        }
    }
}
