/*
 * Tints fog and camera backgrounds toward bloodColor while Bleed is set, weighted by how near the
 * player is and whether they face this object. Restart returns the fog to the weather manager's
 * color.
 */
using UnityEngine;

public class BloodyFog : MonoBehaviour {


    public WeatherManager weatherManager;
    public float maxDistance = 50f;
    public Color bloodColor;
    public Transform player;
    public float bleedingSpeed = 0.3f;

    private float bleedingFactor;
    public bool Bleed { get; set; }

    void Restart() {
        UpdateBloodColor(0);
        Bleed = false;
        bleedingFactor = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Eases toward 1 while bleeding and toward 0 otherwise, at a rate scaled by frame time.
        bleedingFactor = Mathf.Clamp01(Mathf.Lerp(bleedingFactor, Bleed ? 1 : 0, Time.deltaTime * bleedingSpeed));

        float distance = Vector3.Distance(player.position, transform.position);
        float distanceFactor = 1 - (Mathf.Clamp01(distance / maxDistance));

        // A player facing away (dot -1) at closeness 0.6 still gets -1 + 1.2 = 0.2, so nearby
        // blood shows regardless of heading.
        float directionFactor = Mathf.Clamp01(Vector3.Dot((transform.position - player.position).normalized, player.forward) + distanceFactor * 2f);

        UpdateBloodColor(distanceFactor * directionFactor * bleedingFactor);

    }

    private void UpdateBloodColor(float factor) {
        var newFogColor = Color.Lerp(weatherManager.actualFogColor, bloodColor, factor);
        // Only writes on change, mirroring the color into each weather camera's background.
        if (RenderSettings.fogColor != newFogColor) {
            RenderSettings.fogColor = newFogColor;
            foreach (var camera in weatherManager.cameras) {
                camera.backgroundColor = newFogColor;
            }
        }
    }
}
