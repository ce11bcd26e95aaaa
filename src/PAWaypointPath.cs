/*
 * Builds a path of straight segments through its child waypoint objects and answers position,
 * direction and length queries on it. SetControlPoints copies the waypoints' world positions into
 * controlPoints, repeating the first at the end when looping. It sets one curve per segment, then
 * sums their lengths. Positions interpolate linearly within a segment, while directions blend from
 * the current segment's heading toward the next one's.
 */
using PA;
using UnityEngine;
using System.Collections.Generic;

public class PAWaypointPath : PAPath
{

    /// <summary>
    /// Sets the name prefix that the base renaming uses.
    /// </summary>
    void Awake()
    {
        controlPointNamePrefix = "WaypointControlPoint_";
    }

    /// <summary>
    /// Places the new waypoint as the Bézier path does, one average spacing beyond the last point
    /// along the last segment. It expects both lists to exist already, and it only flags the path
    /// as stale without calling UpdatePath.
    /// </summary>
    public override GameObject CreateControlPoint()
    {
        GameObject cNewWaypoint;
        cNewWaypoint = new GameObject();
        cNewWaypoint.transform.parent = transform;

        controlPointsObjects.Add(cNewWaypoint);
        // Names use the new list count, so they are 1-based.
        cNewWaypoint.name = "WaypointControlPoint_" + (controlPointsObjects.Count).ToString();

        
        cNewWaypoint.AddComponent<PAWaypointControlPoint>();

        //sets the waypoints to be a fixed distance from the ones next to it
        if (controlPoints.Count > 1)
        {
            float totalDistance = 0;
            for (int point = 1; point < controlPoints.Count; point++)
            {
                totalDistance += Vector3.Distance(controlPoints[point - 1], controlPoints[point]);
            }
            totalDistance /= (controlPoints.Count - 1);
            cNewWaypoint.transform.position = controlPoints[controlPoints.Count - 1] + (controlPoints[controlPoints.Count - 1] - controlPoints[controlPoints.Count - 2]).normalized * totalDistance;
        }
        else
        {
            cNewWaypoint.transform.position = transform.position;
        }


        pathNeedsUpdating = true;
        return cNewWaypoint;
    }

    public override void CleanAndRenameControlPointObjects()
    {
        controlPointNamePrefix = "WaypointControlPoint_";
        base.CleanAndRenameControlPointObjects();
    }


    public override void SetControlPoints()
    {
        controlPoints.Clear();
        List<Vector3> points = new List<Vector3>();

        for (int i = 0; i < controlPointsObjects.Count; i++)
        {
            points.Add(controlPointsObjects[i].transform.position);
        }

        if (loopPath)
        {
            points.Add(controlPointsObjects[0].transform.position);
        }

        controlPoints.AddRange(points);

        // N waypoints give N - 1 segments, or N when looping; with no waypoints this is -1, which
        // CalculatePathLength treats as empty.
        curveCount = controlPoints.Count - 1;

        _fPathLength = CalculatePathLength();
    }

    /// <summary>
    /// Draws each segment as a debug line after the base rendering; it does nothing until
    /// controlPoints exists.
    /// </summary>
    public override void RenderBezier()
    {
        base.RenderBezier();

        if (controlPoints == null)
        {
            return;
        }
        for (int i = 1; i < controlPoints.Count; i++)
        {
            Debug.DrawLine(controlPoints[i - 1], controlPoints[i]);
        }
    }

    /// <summary>
    /// t runs linearly from one waypoint to the next, so straight segments need no arc-length
    /// table.
    /// </summary>
    public override Vector3 GetPositionAtPoint(int curveIndex, float t)
    {
        if (controlPoints.Count < 2 || curveIndex < 0 || curveIndex > curveCount)
        {
            return Vector3.zero;
        }

        int p = curveIndex;
        // curveIndex equal to curveCount is the end of the path: the last point.
        if (p == controlPoints.Count - 1) return controlPoints[p];
        Vector3 p0 = controlPoints[p];
        Vector3 p1 = controlPoints[p+1];
        return Vector3.Lerp(p0, p1, t);
    }

    /// <summary>
    /// Blends the normalized heading of segment curveIndex into that of the following segment as t
    /// goes from 0 to 1.
    /// </summary>
    public override Vector3 GetDirectionAtPoint(int curveIndex, float t)
    {
        if (controlPoints.Count < 2 || curveIndex < 0 || curveIndex > curveCount)
        {
            return Vector3.zero;
        }

        int p = curveIndex;
        // curveIndex equal to curveCount is the end of the path: the last segment's direction.
        if (p == controlPoints.Count - 1) return (controlPoints[p] - controlPoints[p - 1]).normalized;
        Vector3 p0 = controlPoints[p];
        Vector3 p1 = controlPoints[p];
        Vector3 p2 = controlPoints[p];
        Vector3 p3 = controlPoints[p];

        if ((p - 1) >= 0)
        {
            p0 = controlPoints[p - 1];
        }
        if (controlPoints.Count > (p + 1))
        {
            // p3 defaults to one more segment length on, so the last segment keeps its own
            // direction up to its end.
            p2 = controlPoints[p + 1];
            p3 = p2 + (p2 - p1);
        }
        if (controlPoints.Count > (p + 2))
        {
            p3 = controlPoints[p + 2];
        }

        return GetDerivitive(t, p0, p1, p2, p3);
    }

    /// <summary>
    /// Example: segments along +x and then +z at t = 0.5 blend to (0.5, 0, 0.5), which normalizes
    /// to about (0.707, 0, 0.707).
    /// </summary>
    public Vector3 GetDerivitive(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 normalizedDirPrev = (p2-p1);
        Vector3 normalizedDirNext = (p3-p2);

        return Vector3.Lerp(normalizedDirPrev.normalized, normalizedDirNext.normalized, t).normalized;
    }

    /// <summary>
    /// Sums the straight segment lengths, caching each one in curveLengths; returns 0 when there
    /// are no segments.
    /// </summary>
    public override float CalculatePathLength()
    {
        float pathLength = 0;

        if (curveCount <= 0)
        {
            return pathLength;
        }

        curveLengths = new float[curveCount];

        for (int i = 0; i < curveCount; i++)
        {
            curveLengths[i] = CalculateCurveLength(i, 1);
        }

        foreach (float cS in curveLengths)
        {
            pathLength += cS;
        }
        return pathLength;
    }

    /// <summary>
    /// A segment's length is the straight distance between its two end points.
    /// </summary>
    public float CalculateCurveLength(int curveIndex, int accuracy)
    {
        if (curveIndex >= curveCount)
        {
            Debug.LogWarning("Length Curve Index Out Of Range");
            return 0;
        }

        Vector3 p1 = controlPoints[curveIndex];
        Vector3 p2 = controlPoints[curveIndex + 1];

        return Vector3.Distance(p1, p2);
    }
}
