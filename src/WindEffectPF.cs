/*
 * Feeds wind into a PAParticleField's force. Moving particles get the pulsing wind plus extraForce
 * each frame, while static particles get only a tiny scaled copy when the wind is set. savedWind
 * keeps the last force so it can be applied again when the component is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WindEffectPF : WindEffect
{
    public bool staticParticle;
    public Vector3 extraForce;

    private PAParticleField windField;
    /// <summary>
    /// The force written on enable before any wind has arrived.
    /// </summary>
    private Vector3 savedWind = new Vector3(0,0,0.00001f);

    void Awake()
    {
        windField = GetComponent<PAParticleField>();
        // Without a field the component is disabled; OnEnable skips the field if it is enabled again.
        if (windField == null) this.enabled = false;
    }

    protected override void UpdateDynamicWind()
    {
        if (!staticParticle && windField != null)
        {
            savedWind = wind * WindDynamicFactor + extraForce;
            windField.force = savedWind;
        }
    }

    protected override void UpdateConstantWind()
    {
        if (staticParticle && windField != null)
        {
            // Scaled down so static particles barely drift; a wind of (1,0,0) gives a force of
            // 0.0001 along x.
            savedWind = wind * 0.0001f;
            windField.force = savedWind;
        }
    }

    void OnEnable()
    {
        if (windField != null) windField.force = savedWind;
    }
}
