/*
 * Keeps an oxygen level from 0 to 100 that falls with each breath event, and shows it through
 * several outputs. These are a glass tint, steam drops, a screen fade, a bubble burst and a short
 * sound envelope. Listeners get the normalized level on each change. A level at or below zero
 * sends a Die message to this object.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class OxygenTank : MonoBehaviour
{
	const float MaxOxygenLevel = 100.0f;

	public delegate void OxygenTankDelegate(float val);
	public OxygenTankDelegate OnOxygenLevelChanged;

	public float OxygenLevel = MaxOxygenLevel;
	public BreathDetector breathDetector;
	public Material glassMaterial;
	public float OxygenIncomeFactor = 0.01f;
	public AnimationCurve steamPower;

	public PAParticleField drops;
	public Material dropsMaterial;
	public AnimationCurve dropsCount;

	public ParticleSystem bubbles;
	public float bubblesScale;
	public AudioSource bubblesSound;
	public ScreenFade screenFade;

	public float NormalizedOxygenLevel { get { return OxygenLevel / MaxOxygenLevel; } }

	float minOxygenLevel;

	/// <summary>
	/// Write-only; the 0..1 input is stored on the 0..100 scale as the clamp floor used in
	/// DecreaseTank.
	/// </summary>
	public float NormalizedMinOxygenLevel { set { minOxygenLevel = value * MaxOxygenLevel; } }

	public Color glassColor;

	IEnumerator Start()
	{
		// Waits until the end of the first frame, then pushes the full-tank state to listeners and
		// visuals without draining anything.
		yield return new WaitForEndOfFrame();
		DecreaseTank (0.0f, 0.0f);
	}
	
	void OnEnable()
	{
		if (breathDetector != null) {
			breathDetector.OnBreathDetected += DecreaseTank;
		}
	}

	void OnDisable()
	{
		if (breathDetector != null) {
			breathDetector.OnBreathDetected -= DecreaseTank;
		}
	}

	void DecreaseTank(float amount, float notused)
	{
		// Taken from the level before this breath drains it, and used only for the sound pitch.
		float power = steamPower.Evaluate(1 - NormalizedOxygenLevel);

		// The first update at Start drains nothing and blows no bubbles.
		if (amount > 0.0f) {
			EmitBubbles (amount);

			EmitSound (amount, power);
		}

		// For example, a breath amount of 2 with the default factor of 0.01 removes 0.02 of 100.
		// The floor is minOxygenLevel, so the level can only reach the Die check when that floor
		// is zero or lower.
		OxygenLevel = Mathf.Clamp(OxygenLevel - amount * OxygenIncomeFactor, minOxygenLevel, MaxOxygenLevel);

		if (OnOxygenLevelChanged != null) {
			OnOxygenLevelChanged(NormalizedOxygenLevel);
		}

		// Receives how much of the tank is used up, so an empty tank passes 1 into the steam
		// curves.
		UpdateGlass (1 - NormalizedOxygenLevel);


		if (OxygenLevel <= 0.0f)
			SendMessage ("Die", SendMessageOptions.DontRequireReceiver);
	}

	void UpdateGlass (float power)
	{
		float concentration = steamPower.Evaluate (power);
		// glass
		if (glassMaterial != null) {
			glassColor.a = concentration * 0.5f;
			glassMaterial.SetColor ("_Color", glassColor);
		}
		// Very low concentrations skip the screen fade call.
		if (concentration > 0.01f)
			screenFade.FadeAtProgress (concentration);
		// drops
		if (drops != null) {
			// Negative curve values are floored to zero, and the float is truncated to a whole
			// particle count.
			drops.particleCount = (int)Mathf.Max(0.0f, dropsCount.Evaluate(power));
		}
		// drops material
		if (dropsMaterial != null) {
			dropsMaterial.SetColor ("_Color", glassColor * concentration * 0.5f);
		}
	}

	void EmitBubbles(float level)
	{
		if (bubbles != null)
		{
			ParticleSystem.MainModule main = bubbles.main;
			// Amounts below 1 still give size-1 bubbles and amounts above 10 are capped, then the
			// size is scaled.
			main.startSize = Mathf.Clamp(level, 1.0f, 10.0f) * bubblesScale;
			bubbles.Play();
		}
	}

	Sequence soundSequence;
	public void EmitSound(float level, float pitchFactor)
	{
		if (bubblesSound == null)
			return;
		// For example, a level of 2 with a pitchFactor of 0.5 gives 0.2 + 0.4 = 0.6.
		float pitch = pitchFactor * 0.4f + 0.2f;
		bubblesSound.pitch = 0.1f * level + pitch;

		// Each breath kills the previous volume envelope, so quick breaths restart the 0.25 s rise
		// and 0.5 s fall instead of overlapping.
		if (soundSequence != null)
			soundSequence.Kill ();
		soundSequence = DOTween.Sequence ();
		soundSequence.Append (DOTween.To (() => bubblesSound.volume, x => bubblesSound.volume = x, 1.0f, 0.25f));
		soundSequence.Append ((DOTween.To (() => bubblesSound.volume, x => bubblesSound.volume = x, 0.0f, 0.5f))
			.SetEase (Ease.InBack));
		
	}

	public void Restart()
	{
		OxygenLevel = MaxOxygenLevel;
		if (OnOxygenLevelChanged != null) {
			OnOxygenLevelChanged(NormalizedOxygenLevel);
		}
		// Refreshes the glass, drops and fade for a full tank. Because the amount is zero, no
		// bubbles or sound are triggered.
		DecreaseTank (0.0f, 0.0f);
		if (soundSequence != null)
			soundSequence.Kill ();
		if (bubblesSound != null)
			bubblesSound.volume = 0.0f;
	}
}
