// Stand-in for the RAIN AI perception sensors: a VisualSensor component senses the scene's aspects within its range.
using System.Collections.Generic;
using UnityEngine;
using RAIN.Entities;
using RAIN.Entities.Aspects;

namespace RAIN.Perception.Sensors
{
    public abstract class RAINSensor : MonoBehaviour
    {
        private Transform mountPoint;
        private readonly List<RAINAspect> matches = new List<RAINAspect>();

        public float Range { get; set; } = 10f;
        public Transform MountPoint { get { return mountPoint != null ? mountPoint : transform; } set { mountPoint = value; } }
        public List<RAINAspect> Matches { get { return matches; } }

        // Senses the scene again; the aspects found are kept in Matches. A name keeps only aspects of that name.
        public abstract List<RAINAspect> Sense(string aspectName = null);
    }

    public class VisualSensor : RAINSensor
    {
        public override List<RAINAspect> Sense(string aspectName = null)
        {
            Matches.Clear();
            Transform mount = MountPoint;
            Matrix4x4 sensorSpace = Matrix4x4.TRS(mount.position, mount.rotation, Vector3.one).inverse;
            float sqrRange = Range * Range;
            foreach (EntityRig rig in Object.FindObjectsOfType<EntityRig>())
            {
                if (!rig.isActiveAndEnabled) continue;
                foreach (RAINAspect aspect in rig.Entity.Aspects.ToArray())
                {
                    if (aspect == null) continue;
                    if (aspect.Entity == null) aspect.Entity = rig.Entity;
                    if (aspectName != null && aspect.AspectName != aspectName) continue;
                    if (TestVisibility(aspect, sqrRange, sensorSpace)) Matches.Add(aspect);
                }
            }
            return Matches;
        }

        // sensorSpace maps world points into the sensor's frame (origin at the mount point, unscaled).
        protected virtual bool TestVisibility(RAINAspect aAspect, float aSqrRange, Matrix4x4 aSensorSpace)
        {
            return aSensorSpace.MultiplyPoint3x4(aAspect.Position).sqrMagnitude <= aSqrRange;
        }
    }
}
