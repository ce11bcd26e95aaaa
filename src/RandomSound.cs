using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomSound : MonoBehaviour 
{
	public List<AudioClip> clips;
	public float minPitch = 0.5f;
	public float maxPitch = 1.5f;
	public float minVolume = 0.5f;
	public float maxVolume = 1f;
	public float pitchFactor = 1f;
	public float volumeFactor = 1f;
	public int minDelay;
	public int maxDelay = 3;

	private AudioSource audioPlayer;
	private bool playing;
	private float lastPlayingTime;
	private float waitingTime;

	void OnEnable()
	{
		// Disabling here does not stop the rest of this method, so playing is still set true;
		// Update will not run while disabled.
		if(clips == null || clips.Count == 0) this.enabled = false;

		audioPlayer = GetComponent<AudioSource>();


		playing = true;

		lastPlayingTime = Time.time;
		waitingTime = 0;
	}
	void OnDisable()
	{
		playing = false;
	}
	// Update is called once per frame
	void Update () 
	{
		if (!playing)
			return;
		if (Time.time - lastPlayingTime > waitingTime)
		{
			float clipLength = PlayRandomSound();
			// The wait counts from when this clip started, so it covers the clip's estimated
			// length plus an integer pause from minDelay to maxDelay seconds, both included.
			waitingTime = clipLength + Random.Range(minDelay, maxDelay + 1);
			lastPlayingTime = Time.time;
		}
	}

	//Plays a random sound at a random pitch and volume
	private float PlayRandomSound()
	{
		//Random sound
		int randomSound = Random.Range(0,clips.Count);

		//Volume
		audioPlayer.volume = Random.Range(minVolume,maxVolume) * volumeFactor;

		//Randomize pitch
		audioPlayer.pitch = Random.Range(minPitch,maxPitch) * pitchFactor;
		//Play sound effect
		audioPlayer.PlayOneShot(clips[randomSound]);

		return clipLenght(clips[randomSound], audioPlayer.pitch);
	}
	
	private float clipLenght(AudioClip clip, float pitch)
	{
		// Rough length estimate, not exact playback time: pitch 1.5 gives 0.5 * length + 1, pitch
		// 0.5 gives 1.5 * length + 1. Pitch at or above 2 leaves only the fixed one second.
		return (2-pitch) * clip.length + 1;
	}
}
// RequireComponent adds the Audioplayer automatically to your sound manager.
// This prevents a null exception error
