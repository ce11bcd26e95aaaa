/*
 * Freezes both animations at skipTime until something tagged Weapon enters the trigger.
 * FallingRoutine then ramps the steam to pitch 2 and volume 1 over explosionWaitTime and restarts
 * the shark navigation. After that wait it plays the sound and the steam wave, swaps the enabled
 * and disabled objects, and resumes the animations at speed. finishWaitTime later it broadcasts
 * the finish. The playing flag allows one run per Restart.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class SubmarineFalling : MonoBehaviour {

	[Range(0f, 2f)]
	public float speed = 0.5f;
	public float skipTime = 0.28f;
	public float explosionWaitTime = 3f;
	public float finishWaitTime = 15f;

	public Animation fallingItemsAnimation;
	public Animation fallingSubmarineAnimation;
	public NavigationReplacer sharkNavigationReplacer;

	public GameObject[] toBeEnabled;
	public GameObject[] toBeDisabled;

	public MB3_MultiMeshBaker baker;

	public AudioSource sound;
	public AudioSource steamSound;
	public ParticleSystem steamWave;

	bool playing;

	Animation[] animations;

	// Use this for initialization
	void Start () {
		animations = new[] {
			fallingItemsAnimation,
			fallingSubmarineAnimation
		};

		Restart();
	}
	
	void Restart () {
		// The routine is started by name because StopCoroutine with a string only stops routines
		// started with that same string.
		StopCoroutine("FallingRoutine");
		foreach (var a in animations) {
			a.Stop();
			var clip = a[a.clip.name];
			clip.time = skipTime;
			clip.speed = 0f;
			a.Play();
		}
		steamSound.pitch = 1f;
		steamSound.volume = .5f;
		playing = false;
		EnableItems(false);
	}

	IEnumerator FallingRoutine() {
		DOTween.To(() => steamSound.pitch, x => steamSound.pitch = x, 2f, explosionWaitTime);
		DOTween.To(() => steamSound.volume, x => steamSound.volume = x, 1f, explosionWaitTime);
		sharkNavigationReplacer.Restart();
		yield return new WaitForSeconds(explosionWaitTime);
		sound.pitch = speed;
		sound.Play();
		steamWave.Play();
		steamSound.gameObject.SetActive(false);
		EnableItems(true);
		foreach (var a in animations) {
			var clip = a[a.clip.name];
			clip.speed = speed;
		}
		yield return new WaitForSeconds(finishWaitTime);
		GameManager.Instance.BroadcastFinish();
	}

	void EnableItems(bool enable) {
		// The baker's source renderers follow the same flag as toBeEnabled.
		baker.EnableDisableSourceObjectRenderers(enable);
		foreach (var go in toBeDisabled) {
			go.SetActive(!enable);
		}
		foreach (var go in toBeEnabled) {
			go.SetActive(enable);
		}
	}

	void OnTriggerEnter(Collider col) {
		if (!playing && col.CompareTag("Weapon")) {
			playing = true;
			StartCoroutine("FallingRoutine");
		}
	}
}
