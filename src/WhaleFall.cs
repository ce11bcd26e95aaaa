/*
 * WhaleFallPoint stops the source, widens its max distance to 100, plays the fall clip once and
 * emits sand particles. Restart puts back the clip and distance saved in Awake and resumes
 * looping.
 */
using UnityEngine;

public class WhaleFall : MonoBehaviour {

	public AudioClip fallClip;
	public int particlesAmount = 40;

	ParticleSystem sandPS;
	AudioSource audioSource;
	AudioClip originalClip;
	float originalDistance;

	void Awake() {
		audioSource = GetComponent<AudioSource>();
		sandPS = GetComponent<ParticleSystem>();
		originalClip = audioSource.clip;
		originalDistance = audioSource.maxDistance;
	}

	void Restart() {
		audioSource.clip = originalClip;
		audioSource.maxDistance = originalDistance;
		audioSource.loop = true;
		audioSource.Play();
	}

	void WhaleFallPoint() {
		audioSource.Stop();
		audioSource.maxDistance = 100f;
		audioSource.PlayOneShot(fallClip);
		sandPS.Emit(particlesAmount);
	}
}
