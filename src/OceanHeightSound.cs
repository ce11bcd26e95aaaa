/*
 * Maps the ocean's height from heightRange onto volumeRange each frame, clamped into volumeRange,
 * as the audio volume.
 */
using UnityEngine;

public class OceanHeightSound : MonoBehaviour {
	public AudioSource audioSource;
	public Ocean ocean;

	public Vector2 heightRange;
	public Vector2 volumeRange;

	void Update () {
		audioSource.volume = Mathf.Clamp(MathUtilities.TranslateValueUsingRange(ocean.transform.position.y, heightRange, volumeRange), volumeRange.x, volumeRange.y);
	}
}
