using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Follows the path the Seeker returns: walks its waypoints at speed, turning toward the current
/// one at turningSpeed, and calls OnTargetReached once per path when the end is within
/// endReachedDistance.
/// </summary>
[RequireComponent(typeof(Seeker))]
public class CustomPathAI : MonoBehaviour
{
    public float speed = 3;
    public float turningSpeed = 1.5f;
    public float endReachedDistance = 0.6f;
    public float pickNextWaypointDist = 0.6f;

    protected Transform tr;
    protected Seeker seeker;
    protected Path path;
    protected int currentWaypointIndex;
    protected bool targetReached;

    protected virtual void Awake()
    {
        // Set in Awake, because other scripts may plan a path (or change the seeker) before Start.
        tr = transform;
        seeker = GetComponent<Seeker>();
    }

    protected virtual void Start()
    {
    }

    public void SearchPath(Vector3 target)
    {
        seeker.StartPath(tr.position, target, OnPathComplete);
    }

    protected virtual void OnPathComplete(Path p)
    {
        path = p;
        currentWaypointIndex = 0;
        targetReached = false;
    }

    public virtual void OnTargetReached()
    {
    }

    public virtual Vector3 GetFeetPosition()
    {
        return tr.position;
    }

    void Update()
    {
        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0 || targetReached)
        {
            return;
        }

        List<Vector3> waypoints = path.vectorPath;
        Vector3 position = GetFeetPosition();
        float pickSqr = pickNextWaypointDist * pickNextWaypointDist;

        while (currentWaypointIndex < waypoints.Count - 1 && (waypoints[currentWaypointIndex] - position).sqrMagnitude <= pickSqr)
        {
            currentWaypointIndex++;
        }

        bool lastWaypoint = currentWaypointIndex == waypoints.Count - 1;
        if (lastWaypoint && (waypoints[currentWaypointIndex] - position).magnitude <= endReachedDistance)
        {
            targetReached = true;
            OnTargetReached();
            return;
        }

        Vector3 targetDirection = waypoints[currentWaypointIndex] - position;
        // The step never overshoots the waypoint it heads for.
        Vector3 direction = Vector3.ClampMagnitude(targetDirection, speed * Time.deltaTime);
        UpdatePosition(direction, targetDirection);
    }

    protected virtual void UpdatePosition(Vector3 direction, Vector3 targetDirection)
    {
        tr.position += direction;

        if (targetDirection.sqrMagnitude > 0.0001f)
        {
            Quaternion lookRotation = Quaternion.LookRotation(targetDirection);
            tr.rotation = Quaternion.Slerp(tr.rotation, lookRotation, turningSpeed * Time.deltaTime);
        }
    }
}
