/*
 * Records a transform's local position and rotation at FramesPerSecond into fixed buffers. When
 * Return is pressed, it turns the samples into seven animation curves and hands them to the
 * PhysicsToAnimationTool on Parent. Start sizes the buffers from MaximumNumberOfPoints, so that
 * value and Parent must be set before Start; LateUpdate fills the buffers, and Update stops
 * recording and exports once. CurrentRoot holds this object's slash-separated path, built from its
 * parent's CurrentRoot and used as the curve path.
 */
using UnityEngine;

namespace PAT
{
    public class PTAScript : MonoBehaviour
    {

        [HideInInspector]
        public Transform Parent;
        [HideInInspector]
        public Vector3[] Positions;
        [HideInInspector]
        public Quaternion[] Rotations;
        [HideInInspector]
        public float[] Times;
        /// <summary>
        /// Samples per second; LateUpdate waits 1 / FramesPerSecond between samples.
        /// </summary>
        [HideInInspector]
        public float FramesPerSecond;
        /// <summary>
        /// Buffer capacity; recording stops once this many samples are taken.
        /// </summary>
        [HideInInspector]
        public int MaximumNumberOfPoints;

        /// <summary>
        /// Set after the one export, so later Return presses do nothing.
        /// </summary>
        private bool AnimationsDone;
        /// <summary>
        /// Cleared when the buffer fills or Return is pressed; nothing sets it again, so recording
        /// never resumes.
        /// </summary>
        private bool CanRender = true;
        /// <summary>
        /// Time the next sample is due; it starts at 0, so the first LateUpdate samples at once.
        /// </summary>
        private float NextTime;
        /// <summary>
        /// Next buffer slot; after recording it is also the number of samples taken.
        /// </summary>
        private int CurrentVectorPosition;
        private float InitialTime;

        [HideInInspector]
        public string CurrentRoot;

        void Awake()
        {


            // Sample times are stored relative to this moment.
            InitialTime = Time.time;
        }

        void Start()
        {
            // The buffers are replaced here, so any arrays assigned to them before Start are
            // discarded.
            Positions = new Vector3[MaximumNumberOfPoints];
            Rotations = new Quaternion[MaximumNumberOfPoints];
            Times = new float[MaximumNumberOfPoints];

            if (transform.parent != null)
            {
                // Only a parent that carries the tool or another recorder gives this object a root
                // path; otherwise CurrentRoot keeps its default.
                if (transform.parent.gameObject.GetComponent<PhysicsToAnimationTool>() || transform.parent.gameObject.GetComponent<PTAScript>())
                {
                    string CurrentParentRoot = string.Empty;

                    if (transform.parent.gameObject.GetComponent<PTAScript>())
                    {
                        CurrentParentRoot = transform.parent.gameObject.GetComponent<PTAScript>().CurrentRoot;
                    }
                    else if (transform.parent.gameObject.GetComponent<PhysicsToAnimationTool>())
                    {
                        CurrentParentRoot = transform.parent.gameObject.GetComponent<PhysicsToAnimationTool>().CurrentRoot;
                    }

                    // Under a parent with an empty root the path is just this name; otherwise the
                    // name is appended, so a parent root of Arm and a name of Hand give Arm/Hand.
                    if (CurrentParentRoot == string.Empty)
                    {
                        CurrentRoot = CurrentParentRoot + this.name;
                    }
                    else
                    {
                        CurrentRoot = CurrentParentRoot + "/" + this.name;
                    }
                }
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {

                // Recording ends for good at the first Return, whether or not the buffer is full.
                CanRender = false;

                if (!AnimationsDone)
                {
                    MakeAnimations(this.gameObject);
                }
            }
        }

        void LateUpdate()
        {
            if (NextTime < Time.time && CanRender == true)
            {
                // Example: at 30 frames per second the next sample is due about 0.033 s later;
                // samples can land later still, since they are taken only in LateUpdate.
                NextTime = Time.time + (1 / FramesPerSecond);

                Positions[CurrentVectorPosition] = transform.localPosition;
                Rotations[CurrentVectorPosition] = transform.localRotation;
                Times[CurrentVectorPosition] = (Time.time - InitialTime);

                // Recording stops once the buffer fills; the count then covers the last slot too.
                CurrentVectorPosition++;
                if (CurrentVectorPosition == MaximumNumberOfPoints)
                {
                    CanRender = false;
                }
            }
        }

        /// <summary>
        /// Builds one curve per local position axis and one per quaternion component from the
        /// recorded samples, smooths the interior tangents and registers the curves on the tool
        /// under CurrentRoot.
        /// </summary>
        void MakeAnimations(GameObject CurrentObject)
        {

            AnimationClip ActualAnimationClip = new AnimationClip();
            ActualAnimationClip.name = CurrentObject.name;

            // One key per sample taken; unused slots would become keys at time 0.
            Keyframe[] Key1 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key2 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key3 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key4 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key5 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key6 = new Keyframe[CurrentVectorPosition];
            Keyframe[] Key7 = new Keyframe[CurrentVectorPosition];

            for (int i = 0; i < CurrentVectorPosition; i++)
            {
                Key1[i] = new Keyframe(Times[i], Positions[i].x);
                Key2[i] = new Keyframe(Times[i], Positions[i].y);
                Key3[i] = new Keyframe(Times[i], Positions[i].z);
                Key4[i] = new Keyframe(Times[i], Rotations[i].x);
                Key5[i] = new Keyframe(Times[i], Rotations[i].y);
                Key6[i] = new Keyframe(Times[i], Rotations[i].z);
                Key7[i] = new Keyframe(Times[i], Rotations[i].w);
            }

            AnimationCurve Anim1 = new AnimationCurve(Key1);
            AnimationCurve Anim2 = new AnimationCurve(Key2);
            AnimationCurve Anim3 = new AnimationCurve(Key3);
            AnimationCurve Anim4 = new AnimationCurve(Key4);
            AnimationCurve Anim5 = new AnimationCurve(Key5);
            AnimationCurve Anim6 = new AnimationCurve(Key6);
            AnimationCurve Anim7 = new AnimationCurve(Key7);

            // Skips the first and last keys; SmoothTangents with a weight of 0 makes each interior
            // key's in and out tangents even.
            for (int i = 1; i < CurrentVectorPosition - 1; i++)
            {
                Anim1.SmoothTangents(i, 0);
                Anim2.SmoothTangents(i, 0);
                Anim3.SmoothTangents(i, 0);
                Anim4.SmoothTangents(i, 0);
                Anim5.SmoothTangents(i, 0);
                Anim6.SmoothTangents(i, 0);
                Anim7.SmoothTangents(i, 0);
            }

            PhysicsToAnimationTool CurrentTool = Parent.GetComponent<PhysicsToAnimationTool>();

            CurrentTool.AddAnimation(CurrentRoot, "localPosition.x", Anim1);
            CurrentTool.AddAnimation(CurrentRoot, "localPosition.y", Anim2);
            CurrentTool.AddAnimation(CurrentRoot, "localPosition.z", Anim3);
            // Rotation is keyed as raw quaternion components x, y, z and w, not as Euler angles.
            CurrentTool.AddAnimation(CurrentRoot, "localRotation.x", Anim4);
            CurrentTool.AddAnimation(CurrentRoot, "localRotation.y", Anim5);
            CurrentTool.AddAnimation(CurrentRoot, "localRotation.z", Anim6);
            CurrentTool.AddAnimation(CurrentRoot, "localRotation.w", Anim7);

            // Counts this object as exported on the tool.
            CurrentTool.CurrentNumberObjects++;

            AnimationsDone = true;
        }
    }
}
