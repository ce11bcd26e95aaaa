using System;

using RAIN.Entities;
using RAIN.Entities.Aspects;
using RAIN.Util;

using UnityEngine;


// Add the RAIN Entity component to the object (if not present)
[RequireComponent(typeof(EntityRig))]
public class AspectInterest : MonoBehaviour
{
	// read-only property that returns the RAIN Aspect
	public RAINAspect Aspect {get; private set;}
	// read-only property that returns the name of the aspect
	public string Name {get; private set;}

	// specify whether can be eaten or not
	public bool canBeEaten;

	// interest attributes
	public float maxInterest = 3.0f;
	[Range(-1.0f, 1.0f)]
	[SerializeField]
	private float restartEasinessDecreaseFactor;
	[Range(-1.0f, 1.0f)]
	[SerializeField]
	private float restartEasinessIncreaseFactor;
	[Range(0.0f, 1.0f)]
	public float interestDecreaseRate = 0.33f;
	[Range(0.0f, 1.0f)]
	public float interestIncreaseRate = 0.066f;
	[Range(0.0f, 1.0f)]
	public float highInterestFactor = 0.8f;

	// Updating interest
	public float IncreaseInterest (float Interest) {
		// Each call adds maxInterest*interestIncreaseRate, capped at maxInterest. With the
		// defaults that is 3.0*0.066 = 0.198, so about 16 calls take interest from zero to full.
		Interest = Mathf.Min (maxInterest, Interest + (maxInterest*interestIncreaseRate));
		if (Aspect != null) {
			// Colour runs from green at zero interest to red at maxInterest.
			Aspect.AspectColor = Color.Lerp (Color.green, Color.red, Interest / maxInterest);
		}
		return Interest;
	}
	public float DecreaseInterest (float Interest) {
		// Each call removes 3.0*0.33 = 0.99 with the defaults, floored at zero, so interest falls
		// about five times faster than it rises.
		Interest = Mathf.Max (0.0f, Interest - (maxInterest*interestDecreaseRate));
		if (Aspect != null) {
			Aspect.AspectColor = Color.Lerp (Color.green, Color.red, Interest / maxInterest);
		}
		return Interest;
	}
	public bool IsVeryInteresting (float Interest) {
		// Strictly greater: with the defaults, only interest above 2.4 of 3.0 counts.
		return (Interest / maxInterest > highInterestFactor);
	}

	// VisualSize setter
	public float Size {
		set { 
			if (Aspect != null)
				Aspect.VisualSize = value;					
		}	
	}


	// Whether the aspect is currently active or not
	public bool Active {
		get {
			if (Aspect != null) {
				return (Aspect.ShowVisual && Aspect.VisualSize > 0.0f);
			}
			return false;
		}
		set {
			if (Aspect != null) {
				Aspect.ShowVisual = value;
			}
		}
	}

	// Lower thresholds next time around
	private void Restart() {
		// The factors may be negative, so the rates can move either way, but they stay within
		// 0..1.
		interestDecreaseRate = Mathf.Clamp01(interestDecreaseRate + restartEasinessDecreaseFactor);
		interestIncreaseRate = Mathf.Clamp01(interestIncreaseRate + restartEasinessIncreaseFactor);
	}

	// Use this for initialization
	void Start () {
		// Only the first aspect of the entity is used. Until this runs, Aspect is null, so colour
		// and size updates are skipped and Active reports false.
		Aspect = gameObject.GetComponent<EntityRig> ().Entity.Aspects[0];
		Name = Aspect.AspectName;
	}
}
