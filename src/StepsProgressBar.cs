/*
 * Colors the child footprint Images so each one covers an equal slice of progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class StepsProgressBar : ProgressUpdater {

    Image[] footprints;

    public Color disabledColor;
    public Color enabledColor;

    void Awake () {

        footprints = GetComponentsInChildren<Image>();
		
	}
	
    protected override void UpdateProgress() {

        for(int i = 0; i < footprints.Length; i++) {

            // With four footprints, footprint 1 uses the slice 0.25 to 0.5; the clamped result
            // picks its color between disabledColor and enabledColor.
            footprints[i].color = Color.Lerp(disabledColor, enabledColor, Mathf.Clamp01(MathUtilities.TranslateValueUsingRange(progress, (float)i / footprints.Length, (float)(i + 1) / footprints.Length, 0.0f, 1.0f)));

        }

        base.UpdateProgress();

    }

}
