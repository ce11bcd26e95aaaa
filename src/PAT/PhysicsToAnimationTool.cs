using UnityEngine;

namespace PAT
{
    /// <summary>
    /// Sits on the recording root; every PTAScript below it adds its curves here, all into one clip.
    /// CurrentRoot is the root's own path, empty, so children bind as "Child" or "Child/Grandchild".
    /// </summary>
    public class PhysicsToAnimationTool : MonoBehaviour
    {
        [HideInInspector]
        public string CurrentRoot = string.Empty;
        [HideInInspector]
        public int CurrentNumberObjects;
        public float FramesPerSecond = 30;
        public int MaximumNumberOfPoints = 1000;

        public AnimationClip Clip { get; private set; }

        // Starts the recording: every object below the root gets a PTAScript that reports back here.
        void Start()
        {
            foreach (Transform child in GetComponentsInChildren<Transform>())
            {
                if (child == transform) continue;
                PTAScript recorder = child.gameObject.AddComponent<PTAScript>();
                recorder.Parent = transform;
                recorder.FramesPerSecond = FramesPerSecond;
                recorder.MaximumNumberOfPoints = MaximumNumberOfPoints;
            }
        }

        public void AddAnimation(string path, string property, AnimationCurve curve)
        {
            if (Clip == null)
            {
                Clip = new AnimationClip();
                Clip.name = this.name;
                // Runtime SetCurve needs a legacy clip.
                Clip.legacy = true;
            }
            Clip.SetCurve(path, typeof(Transform), property, curve);
        }
    }
}
