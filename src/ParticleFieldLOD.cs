using System;

/// <summary>
/// One level of a ParticleFieldLODGroup: the field shown from closestDistance outwards.
/// </summary>
[Serializable]
public class ParticleFieldLOD
{
    public PAParticleField particleField;
    public float closestDistance;
}
