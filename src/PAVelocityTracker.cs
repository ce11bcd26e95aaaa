using UnityEngine;

public class PAVelocityTracker : MonoBehaviour
{

    public float velocity = 0;

    private Vector3 storedPosition;
    private Vector3 nowPosition;
    private Vector3 deltaPosition;

    private Transform cachedTransform;


    void Awake()
    {
        cachedTransform = transform;
        storedPosition = cachedTransform.position;
        nowPosition = cachedTransform.position;
    }

    void LateUpdate()
    {
        nowPosition = cachedTransform.position;
        deltaPosition = nowPosition - storedPosition;
        // Speed in units per second over the last frame; sampled in LateUpdate so movement from
        // Update is included. A paused frame (no time passed) keeps the last speed.
        if (Time.deltaTime > 0)
            velocity = deltaPosition.magnitude / Time.deltaTime;
        storedPosition = cachedTransform.position;
    }

}
