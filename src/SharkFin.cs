using UnityEngine;

public class SharkFin : MonoBehaviour {

	public Ocean ocean;
	public float verticalOffset;
	float tileSize = 256f;

	// Update is called once per frame
	void LateUpdate () {
		// Get the wave height
		float waveHeight = ocean.GetWaterHeightAtLocation2(transform.position.x + tileSize, transform.position.z + tileSize);

		Vector3 localPos = transform.localPosition;
		// In LateUpdate, so the height is read after this frame's Update calls.
		localPos.y = waveHeight + verticalOffset;
		transform.localPosition = localPos;
	}
}
