/*
 * Drives a broken minisub light through DOTween sequences that tween one strength value. That
 * value controls the fishes' reflectivity, the light cone's strength and a buzz volume together.
 * At start the light loops through a flicker pattern and fish interest is zero. When a
 * Player-tagged collider enters, a switching sequence stutters the light on, holds it for onTime,
 * and stutters it off. The fish interest area is enlarged until the mode returns to flickering.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;


public class MinisubLight : MonoBehaviour
{
	public UnityEvent OnMinisubLightSwitchedOn;

	[Header("Fishes")]
	public PAParticleField fishes;
	public AspectInterest fishesInterest;
	[Header("Light")]
	public Material coneMaterial;
	[Header("Others")]
	public AudioSource audioBuzz;

	private float lightStrenght;
	public float InterestRange = 10.0f;
	public float minFishBright = 1.0f;
	public float maxFishBright = 3.0f;
	public float maxConeBright = 1.5f;
	public float onTime = 40.0f;
	public float LightStrenght
	{
		get { return lightStrenght; }
		// Every tween step goes through this setter, so all three outputs stay in step: at 0.5
		// with the defaults, the fish reflectivity is 2.0, the cone strength is 0.75 and the
		// volume is 0.5.
		set { lightStrenght = value;
			fishes.material.SetFloat ("_Reflective", Mathf.Lerp(minFishBright,maxFishBright, value));
			coneMaterial.SetFloat ("_ConeStrength", Mathf.Lerp(0.0f, maxConeBright, value));
			audioBuzz.volume = value;
		}
	}

	private Sequence flickeringSequence;
	private Sequence FlickeringSequence {
		get {
			// Created on first access and kept until KillFlicker clears it, so each Flickering
			// mode reuses one sequence.
			if (flickeringSequence == null) {
				flickeringSequence = DOTween.Sequence ();
				// Loops without end, and each pass lasts 4.6 seconds: two 0.1-second tweens, 2 s
				// of pause, a dimmer double blink with 0.5 s between blinks, then 1.5 s of pause.
				flickeringSequence.SetLoops (-1);
				flickeringSequence.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 1.0f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (2.0f)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (0.5f)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (1.5f);
			}
			return flickeringSequence;
		}
	}


	private Sequence switchingSequence;
	private Sequence SwitchingSequence {
		get {
			if (switchingSequence == null) {
				switchingSequence = DOTween.Sequence ();
				// With the default onTime of 40, the whole sequence lasts 41.5 seconds: 0.9 s of
				// stutter up to full, the hold, then 0.6 s of stutter down to zero.
				switchingSequence.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (0.2f)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (0.2f)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 1.0f, 0.1f))
				.AppendInterval (onTime)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f))
				.AppendInterval (0.2f)
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.5f, 0.1f))
				.Append (DOTween.To (() => LightStrenght, x => LightStrenght = x, 0.0f, 0.1f));
			}
			return switchingSequence;
		}
	}
	void KillFlicker()
	{
		// Only a playing sequence is killed and cleared, so a paused one is kept and reused by the
		// getter.
		if (flickeringSequence != null && flickeringSequence.IsPlaying()) {
			flickeringSequence.Kill ();
			flickeringSequence = null;
		}
	}

	void Start()
	{
		Restart ();
	}

	void Restart()
	{ 
		LightMode = BrokenLightMode.Flickering;
	}

	private BrokenLightMode lightMode;
	public BrokenLightMode LightMode
	{
		get { return lightMode; }
		set { lightMode = value;
			switch (lightMode) {
			case BrokenLightMode.Off:
				// The flicker is stopped so its tweens no longer write LightStrenght alongside the
				// new value.
				KillFlicker ();
				LightStrenght = 0.0f;
				fishesInterest.Size = 0.0f;
				break;
			case BrokenLightMode.On:
				KillFlicker ();
				LightStrenght = 1.0f;
				fishesInterest.Size = InterestRange;
				break;
			// Any mode other than Off or On plays the flicker loop, and fish interest stays at
			// zero.
			default:
				FlickeringSequence.Play ();
				fishesInterest.Size = 0.0f;
				break;
			}
		}
	}

	void SwitchOn()
	{
		if (OnMinisubLightSwitchedOn != null)
			OnMinisubLightSwitchedOn.Invoke ();
		// Setting On kills the flicker and gives full interest before the switching tweens take
		// over the strength.
		LightMode = BrokenLightMode.On;

		// The old switching sequence is killed and rebuilt, so re-entering the trigger restarts
		// the full on-hold-off timeline instead of stacking a second one.
		if (switchingSequence != null) {
			switchingSequence.Kill ();
			switchingSequence = null;
		}
		// When the sequence completes, the mode returns to Flickering. KillFlicker cleared the old
		// flicker, so this builds a new one.
		SwitchingSequence.OnComplete (() => LightMode = BrokenLightMode.Flickering);
		SwitchingSequence.Play ();
	}


	public void OnTriggerEnter (Collider col)
	{
		if (col.gameObject.CompareTag ("Player")) {
			SwitchOn ();
		}
	}
}
