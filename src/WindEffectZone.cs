/*
 * Drives a WindZone on the same object. Each frame its main strength follows the squared wind
 * magnitude times the pulsing factor. When the wind is set, turbulence and pulses are cleared and
 * the zone turns to face the wind.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WindEffectZone : WindEffect {


    private WindZone windzone;


	// Use this for initialization
	void Start () {
        windzone = GetComponent<WindZone>();
        if (windzone == null) this.enabled = false;
	}

    protected override void UpdateDynamicWind()
    {
        if (windzone != null)
        {
            // Uses the squared magnitude, so a wind of 0.5 gives at most 0.25.
            windzone.windMain = wind.sqrMagnitude * WindDynamicFactor;
        }
    }

    protected override void UpdateConstantWind()
    {
        if (windzone != null)
        {
            windzone.windTurbulence = windzone.windPulseFrequency = windzone.windPulseMagnitude = 0;

            // Yaw measured from +z; wind along +x gives 90°.
            float angle = Mathf.Atan2( wind.normalized.x, wind.normalized.z);
            windzone.transform.eulerAngles = new Vector3(0, angle * Mathf.Rad2Deg, 0);
        }
    }
}
