/*
 * Base for components that react to the weather manager's wind. Assigning Wind stores a scaled 3D
 * vector and runs the subclass's constant update, and every LateUpdate runs its dynamic update.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class WindEffect : MonoBehaviour
{
    public Vector3 wind;
    public float windFactor = 1f;

    public Vector2 Wind
    {
        set
        {
            // The 2D wind's y becomes world z, scaled by windFactor.
            wind = new Vector3(value.x, 0, value.y) * windFactor;
            UpdateConstantWind();
        }
    }

    public float WindDynamicFactor
    {
        // Swings between 0.2 and 1.0 over a period of about 12.6 s.
        get { return Mathf.Sin(Time.time * 0.5f) * 0.4f + 0.6f; }
    }

    void LateUpdate()
    {
        UpdateDynamicWind();
    }

    protected virtual void UpdateDynamicWind()
    {
    }

    protected virtual void UpdateConstantWind()
    {
    }
}
