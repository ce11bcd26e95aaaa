/*
 * Turns the player's steps and breaths into a short-lived noise area on one AspectInterest, and
 * toggles a body one when the player moves in or out of hiding zones. Each step or breath sets the
 * noise size and restarts a single timer coroutine. When the timer runs out, the size goes back to
 * zero. Hiding also broadcasts the player's visibility through the GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class NoiseGenerator : MonoBehaviour 
{
	public Pedometer pedometer;
	public BreathDetector breathDetector;
	public AspectInterest noiseEntity;
	public AspectInterest bodyEntity;

	public float noiseDecaySeconds = 0.5f;
	public float noiseBreathSizeFactor = 4.0f;
	public float noiseStepSizeFactor = 4.0f;

	void Start () 
	{
		noiseEntity.Size = 0.0f;
		if (pedometer != null)
		{
			pedometer.OnStep += StepNoise;
		}
		else
		{
			Debug.LogError("No pedometer attached to NoiseGenerator");
		}

		if (breathDetector != null)
		{
			breathDetector.OnBreathDetected += BreathNoise;
		}
		else
		{
			Debug.LogError("No breathDetector attached to NoiseGenerator");
		}


	}

	private void StepNoise(PeakInformation step)
	{
		// A square root softens strong steps. For example, a strength of 4 gives 2 × 4 = 8 with
		// the default factor.
		noiseEntity.Size = Mathf.Pow(step.strenght, 0.5f) * noiseStepSizeFactor;
		// Stopping before restarting leaves only one timer, so the noise lasts noiseDecaySeconds
		// after the most recent step or breath.
		StopCoroutine("CancelNoise");
		StartCoroutine("CancelNoise");
	}

	private void BreathNoise(float breathLevel, float notused)
	{
		noiseEntity.Size = breathLevel * noiseBreathSizeFactor;
		StopCoroutine("CancelNoise");
		StartCoroutine("CancelNoise");
	}

	private IEnumerator CancelNoise()
	{
		yield return new WaitForSeconds(noiseDecaySeconds);
		noiseEntity.Size = 0.0f;

	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("HiddingZone"))
		{
			bodyEntity.Active = false;
			GameManager.Instance.BroadcastPlayerIsHidden();
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("HiddingZone"))
		{
			bodyEntity.Active = true;
			GameManager.Instance.BroadcastPlayerIsVisible();
		}
	}
}
