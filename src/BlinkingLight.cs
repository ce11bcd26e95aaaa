/*
 * Pulses the alpha of the material's _TintColor between 0 and 1 with an endless yoyo tween and
 * plays the sound on every other half-cycle. Blink(false) kills the tween and leaves the material
 * transparent.
 */
using UnityEngine;
using DG.Tweening;

public class BlinkingLight : MonoBehaviour {

	AudioSource sound;
	Material mat;
	Color enabledColor;
	Color disabledColor;
	Tweener tween;

	public float beepingTime = 1f;

	void Awake() {
		sound = GetComponent<AudioSource>();
		// The material is the shared one, so every renderer using it blinks along with this one.
		mat = GetComponent<Renderer>().sharedMaterial;
		enabledColor = mat.GetColor("_TintColor");
		enabledColor.a = 1f;
		disabledColor = enabledColor;
		disabledColor.a = 0f;
		Blink(false);
	}

	public void Blink(bool blink) {
		if (blink && tween == null) {
			var step = 0;
			tween = DOTween.To(()=> mat.GetColor("_TintColor"), x=> mat.SetColor("_TintColor", x), enabledColor, beepingTime)
			.SetLoops(-1, LoopType.Yoyo)
			.OnStepComplete(()=>{
				if ((step++)%2 == 0) {
					sound.Play();
				}
			});
		}

		if (!blink) {
			if (tween != null) {
				tween.Kill();
				tween = null;
			}
			mat.SetColor("_TintColor", disabledColor);
		}
	}

	void OnDisable() {
		Blink(false);
	}
}
