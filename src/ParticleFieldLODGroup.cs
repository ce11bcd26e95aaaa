using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class ParticleFieldLODGroup : MonoBehaviour
{
    public List<ParticleFieldLOD> lodLevels;
    public bool forceUpdate;

    private Transform mainCameraT;
    // -2 until a LOD is chosen, since -1 (none suited) is a result the setter must apply.
    private int activeLOD = -2;

    private int ActiveLOD
    {
        get { return activeLOD; }
        set
        {
            if (activeLOD != value)
            {
                activeLOD = value;
                for (int i = 0; i < lodLevels.Count; i++)
                {
                    lodLevels[i].particleField.gameObject.SetActive(i == value);
                }
            }
        }
    }

    private void Awake()
    {
        lodLevels.Sort((x, y) => x.closestDistance.CompareTo(y.closestDistance));
    }

    private void Update()
    {
        if (Application.isPlaying) UpdateLOD();
        else UpdateLODProperties();
    }

    private void UpdateLOD()
    {
        // Find main camera transform
        if (mainCameraT == null) mainCameraT = Camera.main.transform;

        Vector3 cameraPos = mainCameraT.position;
        float cameraDistance = Vector3.Distance(this.transform.position, cameraPos);

        // Find the highest LOD suited for the distance, if none then all are deactivated
        ActiveLOD = lodLevels.FindLastIndex(lod => cameraDistance >= lod.closestDistance);
    }

    private void UpdateLODProperties()
    {
        if(forceUpdate)
        {
            forceUpdate = false;
            lodLevels.Sort((x, y) => x.closestDistance.CompareTo(y.closestDistance));
            for (int i = 1; i < lodLevels.Count; i++)
            {
                CopyParticleFieldProperties(lodLevels[0].particleField, lodLevels[i].particleField);
            }
            activeLOD = -2;
        }
    }

    private void CopyParticleFieldProperties(PAParticleField master, PAParticleField clone)
    {
        clone.transform.position = master.transform.position;
        clone.transform.rotation = master.transform.rotation;
        clone.alpha = master.alpha;
        clone.boundsSize = master.boundsSize;
        clone.color = master.color;
        clone.colorVariation = master.colorVariation;
        clone.customBounds = master.customBounds;
        clone.customFacingDirection = master.customFacingDirection;
        clone.customUpDirection = master.customUpDirection;
        clone.cutOff = master.cutOff;
        clone.edgeMode = master.edgeMode;
        clone.edgeThreshold = master.edgeThreshold;
        clone.exclusionAnchorOverride = master.exclusionAnchorOverride;
        clone.facingDirection = master.facingDirection;
        clone.fieldSize = master.fieldSize;
        clone.force = master.force;
        clone.framerate = master.framerate;
        clone.minimumSize = master.minimumSize;
        clone.minimumSpeed = master.minimumSpeed;
        clone.minSpinSpeed = master.minSpinSpeed;
        clone.nearFadeDistance = master.nearFadeDistance;
        clone.nearFadeOffset = master.nearFadeOffset;
        clone.particleCount = master.particleCount;
        clone.particleSize = master.particleSize;
        clone.pivotOffset = master.pivotOffset;
        clone.seed = master.seed;
        clone.shape = master.shape;
        clone.simulationSpace = master.simulationSpace;
        clone.softness = master.softness;
        clone.softParticles = master.softParticles;
        clone.speed = master.speed;
        clone.speedMask = master.speedMask;
        clone.speedScaleMultiplier = master.speedScaleMultiplier;
        clone.spin = master.spin;
        clone.spinSpeed = master.spinSpeed;
        clone.spriteColumns = master.spriteColumns;
        clone.spriteRows = master.spriteRows;
        clone.stretchedBillboard = master.stretchedBillboard;
        clone.texture = master.texture;
        clone.textureType = master.textureType;
        clone.turbulenceAmplitude = master.turbulenceAmplitude;
        clone.turbulenceFrequency = master.turbulenceFrequency;
        clone.turbulenceOffsetSpeed = master.turbulenceOffsetSpeed;
        clone.turbulenceType = master.turbulenceType;
        clone.upDirection = master.upDirection;
        clone.useExclusionZones = master.useExclusionZones;

        clone.meshIsDirtyMask |= MeshFlags.Count | MeshFlags.Color | MeshFlags.Speed | MeshFlags.Surface;

        clone.UpdateParticleField();
    }
}
