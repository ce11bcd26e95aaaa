/*
 * Keeps the bubble emitter at the blowing point, aimed at the end point as seen from a point
 * raised by Yoffset.
 */
using UnityEngine;

public class LiftingBagBubbles : MonoBehaviour {
    public float lenghtFactor = .5f;
    public Transform blowingPoint;
    public Transform endPoint;
    public ParticleSystem bubbles;
    public float Yoffset;

    private void Update () {
        var blowingPointPos = blowingPoint.position;
        blowingPointPos.y += Yoffset;
        var direction = endPoint.position - blowingPointPos;
        transform.position = blowingPoint.position;
        transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
        // Uses the squared length, so 4 units at factor .5 gives a speed of 8.
        bubbles.startSpeed = direction.sqrMagnitude * lenghtFactor;
    }
}
