/*
 * Sets the player controller's windFactor from how strong the wind is and whether the object faces
 * with or against it.
 */
using UnityEngine;

[RequireComponent(typeof(Pedometer))]
public class WindEffectPedometer : WindEffect
{
    PlayerController controller;

	// Use this for initialization
	void Start () {
        controller = GetComponent<PlayerController>();
        if (controller == null)
        {
            Debug.LogError("OVRPlayerController required WindEffectPedometer");
            this.enabled = false;
        }
	}

    protected override void UpdateDynamicWind()
    {
        if (controller != null)
        {
            //Is swimming against the current
            float swimDirectionFactor = Vector3.Dot(wind.normalized, this.transform.forward.normalized) * .5f + .5f;

            float windStrength = wind.sqrMagnitude * WindDynamicFactor;

            // At full strength the factor runs from 0.5 against the wind to 1.5 with it; at zero
            // strength it stays 1.
            controller.windFactor = Mathf.Lerp(Mathf.Lerp(1, .5f, windStrength), Mathf.Lerp(1, 1.5f, windStrength), swimDirectionFactor);
        }
    }
}
