/*
 * Starts both interest areas inactive at their sizes. WhaleDyingPoint turns on the blood area and
 * blinks the wound area, on for woundOffOnTime.y and off for woundOffOnTime.x seconds, until
 * Restart or disabling stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class WhaleAttrackShark : MonoBehaviour {
	public AspectInterest aspectItem;
	public AspectInterest woundItem;
	public Vector2 woundOffOnTime;
	public float bloodRange = 150f;
	public float woundRange = 2f;

	void Start() {
		aspectItem.Active = false;
		aspectItem.Size = bloodRange;

		woundItem.Active = false;
		woundItem.Size = woundRange;
	}

	void OnDisable() {
		StopCoroutine("WoundHighlight");
	}

	void Restart() {
		aspectItem.Active = false;
		StopCoroutine("WoundHighlight");
		woundItem.Active = false;
	}

	void WhaleDyingPoint() {
		aspectItem.Active = true;
		// Stopping first keeps repeated calls from running two blink loops at once.
		StopCoroutine("WoundHighlight");
		StartCoroutine("WoundHighlight");
	}

	IEnumerator WoundHighlight() {
		while(true) {
			woundItem.Active = true;
			yield return new WaitForSeconds(woundOffOnTime.y);
			woundItem.Active = false;
			yield return new WaitForSeconds(woundOffOnTime.x);
		}
	}
}
