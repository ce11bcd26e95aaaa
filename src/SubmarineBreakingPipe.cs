/*
 * Holds the falling-items animation frozen at skipTime until the player enters the trigger. It
 * then runs the animation and the falling sound at speed, and turns on the steam after
 * steamWaitSeconds. The triggered flag allows one run per Restart.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class SubmarineBreakingPipe : MonoBehaviour {

	public Animation fallingItemsAnimation;
	public GameObject steam;
	public AudioSource fallingSound;


	[Range(0f, 2f)]
	public float speed = 0.5f;
	public float skipTime = 0.28f;
	public float steamWaitSeconds = 2f;

	bool triggered;
	AnimationState clip;


	// Use this for initialization
	void Start () {
		clip = fallingItemsAnimation[fallingItemsAnimation.clip.name];
		fallingSound.pitch = speed;
		Restart();
	}
	
	void Restart () {
		fallingItemsAnimation.Stop(clip.name);
		clip.time = skipTime;
		// A speed of zero together with Play keeps the clip posed at skipTime instead of at its
		// start.
		clip.speed = 0f;
		fallingItemsAnimation.Play();
		fallingSound.Stop();
		steam.SetActive(false);
		triggered = false;
	}

	// Should play the animation of breaking pipe when get in touch with the player
	void OnTriggerEnter(Collider col) {
		if (col.CompareTag("Player") && !triggered) {
			triggered = true;
			StartCoroutine(CrashEffect());
		}
	}

	IEnumerator CrashEffect() {
		clip.speed = speed;
		fallingSound.Play();
		yield return new WaitForSeconds(steamWaitSeconds);
		steam.SetActive(true);
	}
}
