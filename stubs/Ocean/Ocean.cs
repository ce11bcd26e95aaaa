// Stand-in for the Ocean water renderer: a scene singleton whose surface height is a simple travelling wave around its y.
using UnityEngine;

public class Ocean : MonoBehaviour
{
    public static Ocean Singleton;

    public float waveHeight = 0.5f;
    public float waveLength = 32f;
    public float waveSpeed = 1f;

    private void Awake() { Singleton = this; }
    private void OnDestroy() { if (Singleton == this) Singleton = null; }

    // Surface height at a world point (x, z) at the current time.
    public float GetWaterHeightAtLocation2(float x, float z)
    {
        float k = 2f * Mathf.PI / Mathf.Max(0.001f, waveLength);
        float phase = Time.time * waveSpeed;
        return transform.position.y + waveHeight * 0.5f * (Mathf.Sin(k * x + phase) + Mathf.Cos(k * z + 0.7f * phase));
    }
}
