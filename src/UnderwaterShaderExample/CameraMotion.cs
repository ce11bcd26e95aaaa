/*
 * Each frame moves the target along a small oscillating path at local z 5 and turns this object to
 * face it, so the view sways slowly.
 */
using UnityEngine;

namespace UnderwaterShaderExample
{
    // for demostration only:
    // constantly change the direction
    // the camera is looking at

    public class CameraMotion : MonoBehaviour 
    {
        public Transform target;
        private Vector3 _targetPosition;
        public float drift = 1f;
        
        void Start () 
        {
            _targetPosition = new Vector3(0, 0, 5);
        }
        
        void Update () 
        {
            // Different rates for sine and cosine keep the path from closing quickly; with drift 1
            // each axis stays within ±0.25.
            _targetPosition.x = Mathf.Sin(Time.time * 0.15f) * 0.25f*drift;
            _targetPosition.y = Mathf.Cos(Time.time * 0.25f) * 0.25f*drift;
        
            target.localPosition = _targetPosition;
            
            transform.LookAt(target);
        }
    }
}
