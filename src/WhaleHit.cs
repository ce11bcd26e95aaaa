/*
 * Switches the whale between unhurt and hit states. A trigger contact with an object tagged Weapon
 * attaches its harpoon and sets Hit, whose setter runs ReceiveHit only on a real change. A hit
 * starts blood, a scream, half volume and pitch on the sampled sounds and the alternate path, and
 * clearing it undoes these. A separate WhaleDyingPoint step makes child colliders solid, sets the
 * dead animator flag and tints the fog.
 */
using PA;
using UnityEngine;

public class WhaleHit : MonoBehaviour {
	public AudioSource audioSource;
	public RandomSound soundSampler;
	public Animator animator;
	public ParticleSystem blood;
	public PAPath landingPath;
	public PAPath wanderingPath;
	public BezierPathSwapper pathSwapper;
	public Transform bodyRoot;

	public BloodyFog fogTinter;
	
	private bool _hit = false;
	public bool Hit
	{
		get
		{
			return _hit;
		}
		set
		{
			if (_hit != value)
			{
				_hit = value;
				ReceiveHit(value);
			}
		}
	}
	// Use this for initialization
	void Start () 
	{
		// The setter is bypassed because Hit already reads false and would skip the unhurt setup.
		_hit = false;
		ReceiveHit(false);
	}
	void OnTriggerEnter(Collider collider)
	{
		if (collider.CompareTag("Weapon"))
		{
			AttachHarpoon(collider.GetComponent<Harpoon>());
			Hit = true;
		}
	}
	void Restart()
	{
		Hit = false;
	}
	public void ReceiveHit(bool receive)
	{
		if (receive)
		{
			SetBloodEmission(5);
			blood.Play();
			WhaleScream();
			soundSampler.volumeFactor = soundSampler.pitchFactor = 0.5f;
			pathSwapper.SwapPath(true);
		}
		else
		{
			blood.Stop();
			EnableSubColliders(false);
			soundSampler.volumeFactor = soundSampler.pitchFactor = 1.0f;
			animator.SetBool("dead", false);
			pathSwapper.SwapPath(false);
		}
	}
	void SetBloodEmission(int emissionRate)
	{
		ParticleSystem.EmissionModule emitter = blood.emission;
		ParticleSystem.MinMaxCurve rate = emitter.rate;
		// Only the upper bound of the rate curve changes: 5 on a hit, 3 at the dying point.
		rate.constantMax = emissionRate;
		emitter.rate = rate;
	}
	void WhaleScream()
	{
		audioSource.pitch = 1.4f;
		audioSource.PlayOneShot(audioSource.clip);
	}
	void EnableSubColliders(bool enable)
	{
		foreach(Collider c in bodyRoot.GetComponentsInChildren<Collider>())
		{
			// Disabling turns the colliders into triggers, and enabling makes them solid.
			c.isTrigger = !enable;
		}
	}
	void WhaleDyingPoint()
	{
		EnableSubColliders(true);
		animator.SetBool("dead", true);
		fogTinter.Bleed = true;
		SetBloodEmission(3);
	}
	
	void AttachHarpoon(Harpoon harpoon)
	{
		// After this call the blood emitter is placed at the harpoon's position and takes the
		// harpoon's parent.
		harpoon.AttachRecursive(bodyRoot);
		
		blood.transform.position = harpoon.transform.position;
		blood.transform.parent = harpoon.transform.parent;
		
	}
}
