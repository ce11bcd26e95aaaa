/*
 * While Follow is set, places this object offsetFront along the target's forward after all Update
 * calls have run. It either keeps its own height or adds offsetHeight to the target's height.
 * Start and Restart both switch following on.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour {

    public Transform target;
    public float offsetHeight;
    public float offsetFront;
    public bool freezeY;
    public bool Follow { get; set; }

    void LateUpdate()
    {
        if (Follow)
        {
            var position = target.position + offsetFront*target.forward;
            if (freezeY)
                position.y = transform.position.y;
            else
                position.y += offsetHeight;

            transform.position = position;
        }
    }

    // Use this for initialization
    void Start () {
        Restart();
    }

    void Restart() {
         Follow = true; 
    }
}
