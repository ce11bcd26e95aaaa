/*
 * Drives zones along the path of the TravelAlongPath on this object. Awake caches the traveller's
 * speed, bank and x angle as a baseline and subscribes UpdateValues to its position-change event.
 * On each call, every event whose zone (startDistance wrapped into the path length, spanning
 * transitionDistance) holds the current distance eases the chosen values from the baseline toward
 * the event's targets, and may turn toward a target and broadcast a message. Passing the zone's
 * end snaps to the targets and makes them the new baseline, so the next zone eases from there.
 */
using UnityEngine;
using PA;

public class TravelAlongPathEvents : MonoBehaviour
{
    private TravelAlongPath tap;
    public PAPath affectingPath;

    //Store original speed, bank and angle for future reference
    private float storedSpeed, storedBanking, storedAngle, previousDist;

    private bool firstZoneEntry = false;
    [SerializeField]
    public TAPEvent[] events;
    Color[] colors = { Color.red, Color.green, Color.blue };

    [System.Serializable]
    public class TAPEvent
    {
        /// <summary>
        /// Distances are in world units along the path, not normalized values.
        /// </summary>
        public float startDistance, transitionDistance = 0.01f, speed = 1, bankValue;
        public float angle;
        public bool messageSent = false;
        public Transform lookAtTarget;
        public bool modifySpeed, modifyBankValue, modifyXOrientation, modifyLookAt, constantLookAt, invertLookAt;
        public string BroadcastMessage;
    }

    void Awake()
    {
        tap = GetComponent<TravelAlongPath>();
        // Without a TravelAlongPath there is nothing to read or drive, so the component disables
        // itself before subscribing.
        if (tap == null)
        {
            this.enabled = false;
            return;
        }

        if (affectingPath == null)
            affectingPath = tap.path;

        storedBanking = tap.bankValue;
        storedSpeed = tap.speed;
        storedAngle = tap.selfXAngle;

        // Kept between calls so UpdateValues can tell that the traveller passed a zone's end since
        // the last position change.
        previousDist = tap.positionOnPath;

        //Hook into the TravelAlongPath OnPositionChange event
        tap.onPositionChange += UpdateValues;
    }

    void OnDrawGizmos()
    {
        tap = GetComponent<TravelAlongPath>();
        //Don't draw the gizmos if the functionality is looking at a path that this object isn't using
        if (tap == null || tap.path == null || events == null || tap.path != affectingPath)
            return;

        for (int e = 0; e < events.Length; e++)
        {
            // Colours cycle per event index: with three colours, event 3 is drawn red again.
            int col = (int)Mathf.Repeat(e, colors.Length);
            Gizmos.color = colors[col];
            // startDistance is wrapped, then divided to get the normalized t: with pathLength 10,
            // startDistance 12 becomes 2, then t = 0.2.
            Vector3 start = tap.path.CalculatePathPoint(Mathf.Repeat(events[e].startDistance, tap.path.pathLength) / tap.path.pathLength).position;
            Vector3 end = tap.path.CalculatePathPoint(
                Mathf.Repeat(events[e].startDistance + events[e].transitionDistance, tap.path.pathLength) / tap.path.pathLength).position;

            Gizmos.DrawWireSphere(start, 0.3f);
            Gizmos.DrawWireSphere(end, 0.1f);
        }
    }

    //Event handler for TravelAlongPath
    void UpdateValues()
    {
        //Don't do anything if this object isn't using the path that this behaviour
        //is looking at
        if(tap.path != affectingPath)
            return;

        //Get the current distance along the path
        float currentDist = tap.positionOnPath;

        //Iterate through every event and update values accordingly
        foreach (TAPEvent currentEvent in events)
        {
            // Both bounds are strict, so a distance exactly on a zone edge counts as outside it.
            if(currentDist > Mathf.Repeat(currentEvent.startDistance, tap.path.pathLength) 
                && currentDist < Mathf.Repeat(currentEvent.startDistance, tap.path.pathLength) + currentEvent.transitionDistance)
            {
                //Send a message when we enter this event's zone
                if (!currentEvent.messageSent && currentEvent.BroadcastMessage != null)
                {
                    // The flag is set before broadcasting, so the message goes out once per pass
                    // and is re-armed only when the zone's end is crossed.
                    currentEvent.messageSent = true;
                    gameObject.BroadcastMessage(currentEvent.BroadcastMessage, SendMessageOptions.DontRequireReceiver);
                }

                //Calculate how far through the block we are and interpolate
                float progress = (currentDist - Mathf.Repeat(currentEvent.startDistance, tap.path.pathLength)) / currentEvent.transitionDistance;

                // progress runs 0..1 across the zone: start 2, transition 1, distance 2.5 gives
                // 0.5, which eases to the midpoint of baseline and target.
                if (currentEvent.modifySpeed)
                    tap.speed = EaseInOutCubic(storedSpeed, currentEvent.speed, progress);

                if (currentEvent.modifyBankValue)
                    tap.bankValue = EaseInOutCubic(storedBanking, currentEvent.bankValue, progress);

                if (currentEvent.modifyXOrientation)
                    tap.selfXAngle = EaseInOutCubic(storedAngle, currentEvent.angle, progress);

                // The lerp starts from the current rotation on every call; constantLookAt uses
                // factor 1 and turns fully to the target, invertLookAt eases back out as progress
                // grows.
                if (currentEvent.modifyLookAt && currentEvent.lookAtTarget)
                    tap.transform.rotation = Quaternion.Lerp(tap.transform.rotation,
                        Quaternion.LookRotation(currentEvent.lookAtTarget.position - tap.transform.position, currentEvent.lookAtTarget.up),
                        EaseInOutCubic(0, 1, currentEvent.constantLookAt ? 1 : currentEvent.invertLookAt ? 1 - progress : progress));
            }
            else
                if(previousDist < Mathf.Repeat(currentEvent.startDistance, tap.path.pathLength) + currentEvent.transitionDistance
                    && currentDist > Mathf.Repeat(currentEvent.startDistance, tap.path.pathLength) + currentEvent.transitionDistance)
                {

                    // Reached only when previousDist was before the zone's end and the current
                    // distance is past it.
                    currentEvent.messageSent = false;

                    if (currentEvent.modifySpeed)
                    {
                        tap.speed = currentEvent.speed;
                        storedSpeed = currentEvent.speed;
                    }

                    if (currentEvent.modifyBankValue)
                    {
                        tap.bankValue = currentEvent.bankValue;
                        storedBanking = currentEvent.bankValue;
                    }

                    if (currentEvent.modifyXOrientation)
                    {
                        tap.selfXAngle = currentEvent.angle;
                        storedAngle = currentEvent.angle;
                    }
                }
        }

        previousDist = currentDist;
    }

    /// <summary>
    /// Cubic ease over a 0..1 time: from 0 to 10, time 0.25 gives 0.625 and time 0.75 gives 9.375,
    /// slow at both ends.
    /// </summary>
    private float EaseInOutCubic(float startValue, float endValue, float time)
    {
        time = time * 2;
        if (time < 1) return (endValue - startValue) / 2 * time * time * time + startValue;
        time = time - 2;
        return (endValue - startValue) / 2 * (time * time * time + 2) + startValue;
    }
}
