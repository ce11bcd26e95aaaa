/*
 * Blends two audio mixer snapshots every updateDelay seconds, based on the distance between a
 * focus source and the listener. The distance is shaped by an animation curve. Separate message
 * handlers switch a low-pass duck filter on and off. Awake builds the snapshot and weight arrays,
 * which the coroutine started in OnEnable then reuses on every pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioBackgroundAttenuation : MonoBehaviour {

	public Transform focusSource;
	public Transform listener;
	public AnimationCurve backgroundAttenuation;
	public float updateDelay = 0.5f;

	public AudioMixerSnapshot focusSnapshot;
	public AudioMixerSnapshot defaultSnapshot;
	public AudioMixer audioMixer;
	public AudioLowPassFilter duckFilter;

	AudioMixerSnapshot[] snapshots;
	float[] weights;

	float distanceFactor;

	bool playerHidden;

	void Awake() 
	{
		snapshots = new AudioMixerSnapshot[] {defaultSnapshot, focusSnapshot};
		weights = new float[2];
	}

	void OnEnable() 
	{
		// It is started by name so that the string form of StopCoroutine in OnDisable can stop it.
		StartCoroutine ("UpdateAudioDistance");
	}

	void OnDisable() 
	{
		StopCoroutine ("UpdateAudioDistance");
	}

	void PlayerHidden() {
		playerHidden = true;
		duckFilter.enabled = true;

	}

	void PlayerVisible() {
		playerHidden = false;
		duckFilter.enabled = false;
	}

	IEnumerator UpdateAudioDistance() {
		while (true) {
		
			yield return new WaitForSeconds (updateDelay); 

			// The clamped curve output becomes the default snapshot's weight and its complement
			// the focus weight; for example, 0.3 gives default 0.3 and focus 0.7, reached over the
			// same delay.
			distanceFactor = Mathf.Clamp01(backgroundAttenuation.Evaluate(Vector3.Distance(focusSource.position, listener.position)));
			weights [0] = distanceFactor;
			weights [1] = 1 - distanceFactor;
			audioMixer.TransitionToSnapshots (snapshots, weights, updateDelay);
		}
	}	
}
