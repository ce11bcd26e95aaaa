/*
 * Moves the inherited path object forward each step by speed times the frame time, either clamped
 * at the path end or wrapping when loop is set, and raises onReachedEnd as the position crosses
 * the end.
 */
using UnityEngine;

namespace PA
{
	[ExecuteInEditMode]
	public class TravelAlongPath : ObjectOnPath
	{
	    public float speed = 1;
	    private bool playing = true;
		public bool fixedUpdate = true;
        public bool loop;

        [HideInInspector]
        public float selfXAngle;

        public delegate void VoidDelegate();

        public VoidDelegate onReachedEnd;

	    void FixedUpdate()
	    {
	        if (!fixedUpdate) return;
	        UpdatePosition();
	    }

		void Update() {
			if (fixedUpdate) return;
			UpdatePosition();
		}

		public void UpdatePosition() {
			if (!playing) return;
            // The end counts as reached only on the step that crosses normalized 1, so it fires
            // once per crossing rather than every frame at the end.
            if (path.WorldPathPositionToNormalizedPathPosition(positionOnPath) < 1
                && path.WorldPathPositionToNormalizedPathPosition(positionOnPath + speed * Time.deltaTime) > 1)
            {
                OnReachedEnd();
            }

            if (!loop)
		        positionOnPath += Mathf.Min(speed * Time.deltaTime, path.pathLength);
            else
		        positionOnPath = Mathf.Repeat(positionOnPath + speed * (fixedUpdate ?  Time.fixedDeltaTime : Time.deltaTime), path.pathLength);

		    if (orientToPath && selfXAngle != 0)
		    {
		        transform.Rotate(Vector3.right, selfXAngle, Space.Self);
		    }
		}

		public void Play() {
			positionOnPath = 0;
			playing = true;	
		}

        public void Stop()
        {
            playing = false;
        }

	    /// <summary>
	    /// Stop runs before the callback, so a handler can call Play to restart without being
	    /// stopped again afterwards.
	    /// </summary>
	    void OnReachedEnd()
	    {
	        if (!loop)
	        {
	            Stop();
	        }
            if (onReachedEnd != null)
            {
                onReachedEnd();
            }
	    }
	}
}
