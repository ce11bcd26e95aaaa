/*
 * Adds nothing to PAControlPoint; PAWaypointPath attaches it to each new waypoint.
 */
using PA;
using UnityEngine;

public class PAWaypointControlPoint : PAControlPoint
{
}
