// Stand-in for the PA Particle Field renderer: keeps the field's settings; UpdateParticleField rebuilds (here: clears the dirty mask).
using System;
using UnityEngine;

[Flags]
public enum MeshFlags
{
    None = 0,
    Count = 1,
    Color = 2,
    Speed = 4,
    Surface = 8,
    Size = 16,
    Spin = 32,
    All = Count | Color | Speed | Surface | Size | Spin,
}

/// <summary>
/// Only stores settings: nothing is simulated or drawn, unlike the real component, which renders
/// the particle field from them.
/// </summary>
public class PAParticleField : MonoBehaviour
{
    public enum EdgeMode { None, Fade, Shrink }
    public enum ParticleShape { Sprite, Mesh }
    public enum SimulationSpace { Local, World }
    public enum TextureType { Simple, SpriteSheet }
    public enum TurbulenceType { None, Simplex, Curl }

    public Material material;
    public int particleCount = 1000;
    public Vector3 force;
    public float alpha = 1f;
    public Vector3 boundsSize = Vector3.one;
    public Color color = Color.white;
    public float colorVariation;
    public bool customBounds;
    public bool customFacingDirection;
    public bool customUpDirection;
    public float cutOff = 0.5f;
    public EdgeMode edgeMode;
    public float edgeThreshold;
    public Transform exclusionAnchorOverride;
    public Vector3 facingDirection = Vector3.forward;
    public Vector3 fieldSize = Vector3.one;
    public float framerate = 30f;
    public float minimumSize;
    public float minimumSpeed;
    public float minSpinSpeed;
    public float nearFadeDistance;
    public float nearFadeOffset;
    public float particleSize = 0.1f;
    public Vector2 pivotOffset;
    public int seed;
    public ParticleShape shape;
    public SimulationSpace simulationSpace;
    public float softness;
    public bool softParticles;
    public float speed = 1f;
    public float speedMask;
    public float speedScaleMultiplier = 1f;
    public bool spin;
    public float spinSpeed;
    public int spriteColumns = 1;
    public int spriteRows = 1;
    public bool stretchedBillboard;
    public Texture texture;
    public TextureType textureType;
    public float turbulenceAmplitude;
    public float turbulenceFrequency;
    public Vector3 turbulenceOffsetSpeed;
    public TurbulenceType turbulenceType;
    public Vector3 upDirection = Vector3.up;
    public bool useExclusionZones;
    [HideInInspector]
    public MeshFlags meshIsDirtyMask;

    public void UpdateParticleField() { meshIsDirtyMask = MeshFlags.None; }
}
