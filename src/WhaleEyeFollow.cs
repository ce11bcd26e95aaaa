using UnityEngine;
using DG.Tweening;

public class WhaleEyeFollow : MonoBehaviour {
	// The Whale's eye
	public Transform eyeTransform;
	// Eyebrown to move up and down randonmly
	public Transform eyebrownTransform;
	// In that case that the eye it's looking to one side, we do not want to calculate as 360º,
	// but only till the specific derazement that we want to show the full eye in the direction of the camera.
	// Part of the eye in oppossite direction of the camera should move opposite
	public float maxRotation = 0.8f;

	// Multiplier to rotate the full eye correctly
	public Vector3 mul = Vector3.zero;
	public bool isInverted;

	Sequence blinkSequence;

	void OnEnable() {
		// Rest height captured at enable; the move goes to an absolute local y of ±0.75, then
		// back.
		float poss = eyebrownTransform.localPosition.y;
		blinkSequence = DOTween.Sequence();
		// One cycle lasts 10.5 seconds: 1.5 down, 2 held, 2 back, 5 waiting.
		blinkSequence.Append(eyebrownTransform.DOLocalMoveY(.75f*(isInverted?1:-1), 1.5f)).AppendInterval(2).Append(eyebrownTransform.DOLocalMoveY(poss,2)).AppendInterval(5).SetLoops(-1).Play();
	}

	void OnDisable() {
		blinkSequence.Kill();
	}

	void Update () {
		// Changing the rotation of the eye
		// in that case instead of setting it as Quaternion.Euler I decided to calculate it with Quaternion.Look and Quaternion.Euler to make it more flexible
		var viewingDirection = Quaternion.LookRotation(Camera.main.transform.position-eyeTransform.position)*Quaternion.Euler(mul);
		// Detect by how much of the eye is in the opposite direction by Dot Product of both vectors
		var partOfOpositeViewing = Vector3.Dot((Camera.main.transform.position-transform.position).normalized, isInverted ? transform.right : -transform.right) * .5f + 0.5f;
		// Apply a inverted linear relationship to show the full eye in the direction of the camera
		eyeTransform.rotation = Quaternion.Lerp(transform.rotation, viewingDirection, partOfOpositeViewing < maxRotation ? 1f / ( 1f + (maxRotation - partOfOpositeViewing)/(1f-maxRotation)) : 1f);
	}
}
