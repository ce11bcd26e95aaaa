// Stand-in for the RAIN AI entities and aspects: an EntityRig component holds an Entity whose aspects sensors can find.
using System.Collections.Generic;
using UnityEngine;

namespace RAIN.Entities
{
    public class Entity
    {
        private readonly List<RAIN.Entities.Aspects.RAINAspect> aspects = new List<RAIN.Entities.Aspects.RAINAspect>();
        private GameObject form;
        internal EntityRig rig;

        public string EntityName { get; set; }
        public List<RAIN.Entities.Aspects.RAINAspect> Aspects { get { return aspects; } }
        public GameObject Form
        {
            get { return form != null ? form : (rig != null ? rig.gameObject : null); }
            set { form = value; }
        }

        public void AddAspect(RAIN.Entities.Aspects.RAINAspect aspect)
        {
            aspect.Entity = this;
            aspects.Add(aspect);
        }
    }

    public class EntityRig : MonoBehaviour
    {
        private readonly Entity entity = new Entity();

        public EntityRig() { entity.rig = this; }

        public Entity Entity { get { return entity; } }

        private void Awake()
        {
            if (string.IsNullOrEmpty(entity.EntityName)) entity.EntityName = gameObject.name;
        }
    }
}

namespace RAIN.Entities.Aspects
{
    public class RAINAspect
    {
        private Transform mountPoint;

        public RAINAspect() { }
        public RAINAspect(string aspectName) { AspectName = aspectName; }

        public string AspectName { get; set; } = "";
        public Color AspectColor { get; set; } = Color.green;
        public float VisualSize { get; set; } = 1f;
        public bool ShowVisual { get; set; } = true;
        public RAIN.Entities.Entity Entity { get; set; }

        // Where the aspect sits: its mount point, else its entity's form.
        public Transform MountPoint
        {
            get
            {
                if (mountPoint != null) return mountPoint;
                GameObject form = Entity != null ? Entity.Form : null;
                return form != null ? form.transform : null;
            }
            set { mountPoint = value; }
        }

        public Vector3 Position
        {
            get
            {
                Transform t = MountPoint;
                return t != null ? t.position : Vector3.zero;
            }
        }
    }
}
