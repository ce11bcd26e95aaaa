using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-tag footstep settings that are copied into StepNoise when committed.
/// </summary>
[Serializable]
public class StepNoiseMaterial {
	public string tagName;
	public AudioClip clip;
	public float pitchFactor;
	public float volumeFactor;
	public float acceleration = 0.1f;

	/// <summary>
	/// Counts overlapping entries, so the material stays active until every Entered has had its
	/// Exited.
	/// </summary>
	private int counter;

	public bool isActive {
		get {
			return counter > 0;
		}
	}

	public void Entered() {
		counter++;
	}

	public void Exited() {
		// Clamped at zero so an extra Exited cannot push the count negative and delay later
		// activation.
		counter = Mathf.Max(counter-1, 0);
	}
}

/// <summary>
/// StepNoise behaviuor
/// </summary>
public class StepNoise : MonoBehaviour {
	public Pedometer pedometer;

	public float pitchFactor = 0.01f;
	public float volumeFactor = 0.01f;

	public AudioSource stepAudio;
	public AudioClip stepClip;

	public StepNoiseMaterial stepMaterial;

	private ParticleSystem dirtParticles;

	/// <summary>
	/// On Enable add listenner to Pedometer event
	/// </summary>
	void OnEnable() {
		if (pedometer != null) {
			// Subscribed here and removed in OnDisable, so a disabled component gets no steps.
			pedometer.OnStep += PlayStep;
		} else {
			Debug.LogError("No pedometer attached to the StepNoise");
		}
	}
	
	/// <summary>
	/// On Disable remove listenner to Pedometer event
	/// </summary>
	void OnDisable() {
		if (pedometer != null) {
			pedometer.OnStep -= PlayStep;
		}
	}

	/// <summary>
	/// Initializes the particle system reference
	/// </summary>
	void Start() {
		dirtParticles = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Processe callback once the Pedometer detects a peak
	/// </summary>
	/// <param name="stepData">Peak information</param>
	void PlayStep(PeakInformation stepData) {
		StartCoroutine(PlayDelayedStep(stepData));
	}

	/// <summary>
	/// A pending material is applied before this step's sound, so the new clip starts on this step.
	/// </summary>
	IEnumerator PlayDelayedStep(PeakInformation stepData) {
		// If we have a pending transition in the sound
		if (stepMaterial != null && stepMaterial.volumeFactor != 0f) {
			// Wait for the fade out in volume
			stepAudio.volume = 0f;
			yield return null;
			// Muted for two frames before Stop so the switch is not heard mid-clip.
			yield return null; // 2nd null, One for the volume assignation, the second one for the audiosource assignation in deffered enviroment (OpenGLCore)

			// Assign the material settings
			stepAudio.Stop();
			commitStepMaterial(stepMaterial);
			// Cleared so the material is committed once; later steps use the copied fields.
			stepMaterial = null;
		}

		// Apply the paramenters
		stepAudio.volume = stepData.strenght * volumeFactor;
		// Pitch target runs from pitchFactor at duration 0 down to half of it at duration 1.
		stepAudio.pitch = MathUtilities.TranslateValueUsingRange(stepData.duration, new float[2]{0f, 1f}, new float[2]{pitchFactor, pitchFactor*0.5f});

		// Trigger sound
		stepAudio.PlayOneShot(stepClip);
	}

	/// <summary>
	/// Assigns the parameters of the material
	/// </summary>
	/// <param name="stepMaterial">Step material.</param>
	void commitStepMaterial(StepNoiseMaterial stepMaterial) {
		if (stepMaterial != null) {
			stepClip = stepMaterial.clip;
			pitchFactor = stepMaterial.pitchFactor;
			volumeFactor = stepMaterial.volumeFactor;
		}
	}
}
