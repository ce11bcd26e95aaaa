/*
 * Resamples originalPath into newWaypointPath as waypoints spaced about distanceBetweenPoints
 * apart in a straight line. Setting BuildNewBezierCurve runs one rebuild on the next Update, in
 * the editor as well, and then clears the flag.
 */
using PA;
using UnityEngine;

[ExecuteInEditMode]
public class PAWaypointRebuilder : MonoBehaviour {

    public float distanceBetweenPoints = 5;

    public PAPath originalPath;
    public PAWaypointPath newWaypointPath;

    public bool BuildNewBezierCurve;

    GameObject newCP;

    /// <summary>
    /// From each start fraction t, steps ahead 0.001 of the path at a time until the straight
    /// distance reaches distanceBetweenPoints or 100 steps pass, places a waypoint there and
    /// continues from it. The step cap limits each jump to 0.1 of the path, and the outer cap
    /// allows at most 400 waypoints after the first.
    /// </summary>
    void RebuildCurve()
    {
        newWaypointPath.ClearControlPoints();
        float t = 0;
        Vector3 firstPosition = originalPath.CalculatePathPoint(0).position;
        newCP = newWaypointPath.CreateControlPoint();
        newCP.transform.position = originalPath.CalculatePathPoint(0).position;
        int phase = 0;
        float distance;
        float lastt;

        for (int curveCounter = 0; (t < 1 && curveCounter < 20 * 20); t += lastt, curveCounter++)
        {
            distance = 0;
            lastt = 0;
            float tStep = 0.001f;

            firstPosition = originalPath.CalculatePathPoint(t).position;

            for (int n = 0; (distance < distanceBetweenPoints && lastt < 1 && n < 10 * 10); n++)
            {
                lastt += tStep;
                distance = Vector3.Distance(firstPosition, originalPath.CalculatePathPoint(lastt + t).position);
                Debug.Log("Comp " + t + " t " + lastt + " dist " + distance);

            }


            if (phase == 0)
            {
                newCP = newWaypointPath.CreateControlPoint();
                newCP.transform.position = originalPath.CalculatePathPoint(lastt + t).position;
                phase = 0;
            }

        }
        newWaypointPath.pathNeedsUpdating = true;
    }

    void Update()
    {
        if (BuildNewBezierCurve)
        {
            RebuildCurve();
            BuildNewBezierCurve = false;
        }
    }
}
