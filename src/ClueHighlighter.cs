/*
 * Flashes a material property when the player first enters this trigger, while a chime plays. A
 * DOTween sequence drives a float or color to its target over 10% of the chime clip's length. It
 * then returns the property to the value read in Start over the remaining 90%. Later entries are
 * ignored until Restart re-arms the trigger.
 */
using UnityEngine;
using DG.Tweening;

public class ClueHighlighter : MonoBehaviour {

	public Material material;
	public string materialPropertyName = "_Brightness";

	public bool useColor;
	public float targetValue;
	public Color targetColor;

	private float originalValue;
	private Color originalColor;

	private float highlightDuration;

	private AudioSource chime;

	private bool canTrigger;

	private Sequence seq;
	// Use this for initialization
	void Start () {
		chime = GetComponent<AudioSource>();
		if(useColor) {
			originalColor = material.GetColor(materialPropertyName);
		} else {
			originalValue = material.GetFloat(materialPropertyName);
		}

		// Timing comes from the AudioSource clip, so the object needs an AudioSource with a clip
		// assigned.
		highlightDuration = chime.clip.length;
		canTrigger = true;
	}

	void Restart() {
		canTrigger = true;
	}

	void PlayHighLight() {
		if(seq != null) {
			// Killing the running sequence keeps two tweens from writing the same property at
			// once.
			seq.Kill();
		}
		seq = DOTween.Sequence();
		if(useColor) {
			seq.Append(DOTween.To(()=> material.GetColor(materialPropertyName), x=> material.SetColor(materialPropertyName, x), targetColor, highlightDuration*0.1f))
				.Append(DOTween.To(()=> material.GetColor(materialPropertyName), x=> material.SetColor(materialPropertyName, x), originalColor, highlightDuration*0.9f));
		} else {
			seq.Append(DOTween.To(()=> material.GetFloat(materialPropertyName), x=> material.SetFloat(materialPropertyName, x), targetValue, highlightDuration*0.1f))
				.Append(DOTween.To(()=> material.GetFloat(materialPropertyName), x=> material.SetFloat(materialPropertyName, x), originalValue, highlightDuration*0.9f));
		}

		seq.Play();
		chime.Play();
	}

    private void OnTriggerEnter(Collider col) {
        if (col.CompareTag("Player") && canTrigger) {
			PlayHighLight();
			canTrigger = false;
        }
    }
}
