/*
 * Scrolls credits past a falling diver. Start slows the diver's fall to startingVelocity, and
 * LateUpdate waits until the diver sinks below creditsEndY. It then speeds the fall toward -0.07
 * over one second and hides the credits and logo five seconds later. Restart repeats this with a
 * random tip, uses tipsEndY as the new end height and places the credits in front of the diver.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class CreditsSequence : MonoBehaviour {


	public PlayerController diver;
	public float creditsEndY;
	public float tipsEndY;
	public Canvas credits;
	public RandomTips tips;
	public GameObject logo;

	public float startingVelocity = -0.01f;
	
	bool doSequence = false;

	Vector3 pivotPoint;

	void Awake(){
		tips.tipOnStart = false;
	}

	void Start () {
		if (diver != null){
			pivotPoint = diver.transform.position;
			pivotPoint.y = this.transform.position.y;

			diver.terminalVelocity = startingVelocity;
			doSequence = true;
		}
	}

	void Restart(){
		diver.terminalVelocity = startingVelocity;
		doSequence = true;
		credits.enabled = true;
		tips.RandomTip();

		creditsEndY = tipsEndY;
		RepositionCredits();
	}

	void LateUpdate () {
		if (doSequence && diver != null) {
			if (diver.transform.position.y < creditsEndY) {
				// Cleared first so the coroutine starts only once per run.
				doSequence = false;
				StartCoroutine(skipCredits());
			}
		}
	}

	IEnumerator skipCredits(){
		DOTween.To(()=> diver.terminalVelocity, x => diver.terminalVelocity = x, -0.07f, 1f);
		yield return new WaitForSeconds(5f);
		credits.enabled = false;
		logo.SetActive(false);
	}

	void RepositionCredits()
	{
		RectTransform t = this.transform as RectTransform;
		t.rotation = diver.transform.rotation;
		float distance = Vector3.Distance(this.transform.position, pivotPoint);
		t.position = pivotPoint + diver.transform.forward * distance;
	}
}
