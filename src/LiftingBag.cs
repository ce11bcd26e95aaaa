/*
 * Runs a lifting bag the diver fills by breathing from their oxygen tank. When a Player-tagged
 * collider enters the trigger, the bag unparents, becomes visible and its constant force turns on.
 * Each frame, while the diver faces the bag and it is not full, the diver's tank is attached: its
 * bubbles and breath events are redirected here and its income factor is swapped. Breaths then
 * raise Air, which drives the bag shader and the lift force. At full air the missile's spring
 * joint is removed and the tank detached. A game restart puts the bag back in its initial state.
 */
using UnityEngine;
using UnityEngine.Events;

public class LiftingBag : MonoBehaviour {

	public UnityEvent OnTankAttachedEvent;
	public UnityEvent OnTankDettachedEvent;

	public float inflateFactor = 1.0f;
	public float dettachingLevel = 0.01f;
	public Material bagMaterial;
	public Transform bagTransform;
	public Transform missileTransform;
	public Vector3 maxForce = new Vector3(3.0f, 50.0f, 0.0f);
	public ParticleSystem inflatingBubbles;
	public BlinkingLight blinkingLight;
	public ConstantForce forceGenerator;

	Vector3 originalPosition;
	ParticleSystem originalBubbles;
	Transform originalParent;
	/// <summary>
	/// Target range for mapping the tank's oxygen level; the mapped value is the blend factor used
	/// in Inflate.
	/// </summary>
	float[] cushionRange = new float[] {0.0f, 1.0f};
	float air;
	public float Air
	{ get { return air; }
	  set
		{ 
			// Clamped to 0..1, and UpdateAir only runs when the value changes, so re-setting the
			// same value costs nothing.
			value = Mathf.Clamp01(value);
			if (air != value) {
				air = value;
				UpdateAir (air);
			}
		}
	}

	Diver diver;
	void Start()
	{
		GameManager.Instance.OnRestart += RestartBag;
		originalParent = transform.parent;
		forceGenerator.enabled = false;
		originalPosition = transform.position;
		EnableBag (false);
		EnableJoint (true);
		// Called directly because the Air setter skips unchanged values, so the initial zero would
		// never reach the material or the force otherwise.
		UpdateAir (air);
	}
	void OnDestroy()
	{
		GameManager.Instance.OnRestart -= RestartBag;
	}
	OxygenTank savedTank;

	float airOffset;
	float savedIncomeFactor;
	void RestartBag()
	{
		// Reparenting comes first because EnableBag(false) only shows or hides and never restores
		// the parent that EnableBag(true) cleared.
		transform.parent = originalParent;
		transform.position = originalPosition;
		// Detaching here restores the tank's bubbles, breath handler and income factor before the
		// bag is emptied.
		if (savedTank != null)
			AttachOxygenTank (savedTank, false);
		
		forceGenerator.enabled = false;
		Air = 0.0f;
		EnableBag (false);
		EnableJoint (true);
	}
	void Update()
	{
		if (diver != null) {
			// Both vectors are flattened to the horizontal plane and their dot product is remapped
			// from -1..1 to 0..1, so the threshold of 0.8 means a dot product above 0.6.
			float alignment = Vector3.Dot(
				Vector3.ProjectOnPlane(diver.transform.forward, Vector3.up),
				Vector3.ProjectOnPlane(bagTransform.position - diver.transform.position, Vector3.up).normalized
				) * 0.5f + 0.5f;
			bool facingBag = alignment > 0.8f;
			if ((Air < 1) && facingBag) {
				// Runs every frame; repeated attach calls do nothing because the bubbles guard in
				// AttachOxygenTank already matches after the first call.
				AttachOxygenTank (diver.GetComponentInChildren<OxygenTank> (), true);
			} else {
				AttachOxygenTank (diver.GetComponentInChildren<OxygenTank> (), false);
			}
		}
	}
	void UpdateAir(float air)
	{
		bagMaterial.SetFloat("_Air", air);
		// The force never drops below 20% of maxForce. For example, with the default (3, 50, 0)
		// and Air 0.5, the force is (1.8, 30, 0).
		forceGenerator.force = Vector3.Lerp (maxForce * 0.2f,maxForce, air);
	}
	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player")) {
			EnableBag (true);
			forceGenerator.enabled = true;
			diver = other.GetComponentInChildren<Diver>();
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("Player")) {
			// Detaching on exit keeps the tank from staying hooked to the bag after the diver
			// swims away.
			AttachOxygenTank (other.GetComponentInChildren<OxygenTank> (), false);
			diver = null;
		}
	}
	void AttachOxygenTank(OxygenTank oxygenTank, bool attach)
	{
		if (oxygenTank != null) {
			if (attach) {
				// Works as an already-attached check: only the first attach swaps the bubbles, so
				// the breath handler is subscribed once.
				if (oxygenTank.bubbles != inflatingBubbles) {
					originalBubbles = oxygenTank.bubbles;
					originalBubbles.Stop ();
					oxygenTank.bubbles = inflatingBubbles;
					savedTank = oxygenTank;
					oxygenTank.breathDetector.OnBreathDetected += Inflate;
					airOffset = Air;
					// The window is the oxygen drop needed to fill the remaining air. For example,
					// at level 0.8 with Air 0.5 and the default dettachingLevel of 0.01, the range
					// is [0.795, 0.8].
					tankRange = new float[] { oxygenTank.NormalizedOxygenLevel - dettachingLevel * (1.0f - Air), oxygenTank.NormalizedOxygenLevel};
					savedIncomeFactor = oxygenTank.OxygenIncomeFactor;
					// While the tank is attached, each breath drains oxygen at inflateFactor
					// instead of the tank's own rate. The old rate is restored on detach.
					oxygenTank.OxygenIncomeFactor = inflateFactor;
					if (OnTankAttachedEvent != null)
						OnTankAttachedEvent.Invoke ();
				}
			} else {
				// Only the tank saved by the attach branch is restored, so detach calls for any
				// other tank, or with nothing attached, do nothing.
				if (oxygenTank == savedTank && savedTank != null) {
					inflatingBubbles.Stop ();
					oxygenTank.bubbles = originalBubbles;
					savedTank.breathDetector.OnBreathDetected -= Inflate;
					savedTank.OxygenIncomeFactor = savedIncomeFactor;
					savedTank = null;
					if (OnTankDettachedEvent != null)
						OnTankDettachedEvent.Invoke ();
				}
			}
		}
	}
	float[] tankRange;
	void Inflate(float amount, float notused)
	{
		if (savedTank != null) {
			// Mathf.Lerp clamps its blend factor, so a mapped value of 1 keeps the air level from
			// attach time, and 0 or below gives a full bag.
			Air = Mathf.Lerp (1.0f, airOffset , MathUtilities.TranslateValueUsingRange (savedTank.NormalizedOxygenLevel, tankRange, cushionRange));
			if (Air >= 1.0f) {
				// Once full, the spring joint on the missile is removed and the tank is released,
				// so Update's Air < 1 check stops any reattaching.
				EnableJoint (false);
				AttachOxygenTank (savedTank, false);
			}
		}
	}
	void EnableBag(bool enable)
	{
		if (enable)
			transform.parent = null;
		blinkingLight.Blink (enable);
		// Collects every child renderer on each call, so renderers added later are also shown or
		// hidden.
		Renderer[] renderers = bagTransform.GetComponentsInChildren<Renderer> ();
		foreach (Renderer renderer in renderers) {
			renderer.enabled = enable;
		}
	}
	void EnableJoint(bool enable)
	{
		SpringJoint springJoint = missileTransform.GetComponent<SpringJoint>();
		// Adds a joint only when none exists and destroys one only when present, so repeated calls
		// with the same flag do nothing.
		if (enable && springJoint == null)
		{
			springJoint = missileTransform.gameObject.AddComponent<SpringJoint>();
			springJoint.spring = 80.0f;
		}
		else if (!enable && springJoint != null)
		{
			Destroy(springJoint);
		}
	}
}
