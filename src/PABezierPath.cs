/*
 * Builds a chain of cubic Bézier curves from child control-point objects, each giving an anchor
 * and one or two handles, and answers position, direction and nearest-point queries along it.
 * SetControlPoints flattens the objects, plus any custom start, custom end or loop closure, into
 * controlPoints. It then sets curveCount and calls CalculatePathLength, which samples each curve
 * into a cumulative arc-length table. GetPositionAtPoint and GetDirectionAtPoint read that table
 * to turn a fraction of a curve's length into the Bézier parameter, so equal steps of t move
 * roughly equal distances. The table is derived from controlPoints and must be rebuilt after
 * anchors or handles move, or lookups use stale lengths.
 */
using PA;
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Runs its Unity callbacks in the editor too, so OnEnable renames control points while editing.
/// </summary>
[ExecuteInEditMode]
public class PABezierPath : PAPath
{
    /// <summary>
    /// For each curve, the cumulative fraction of that curve's length reached at each of
    /// numberOfSamplesPerCurve + 1 evenly spaced Bézier parameters: column 0 is 0 and the last
    /// column is about 1. SetControlPoints sizes it when the curve count changes.
    /// </summary>
    float[,] curveSampleLengths;
    /// <summary>
    /// Scratch row that CalculateCurveLength reuses for one curve's chord lengths before they are
    /// accumulated into curveSampleLengths.
    /// </summary>
    float[] mCurveSampleLengths;

    /// <summary>
    /// Scratch list that SetControlPoints fills before copying it into controlPoints; kept as a
    /// field so it is reused between rebuilds.
    /// </summary>
    List<Vector3> points;
    /// <summary>
    /// Scratch reference to the control-point component being read in SetControlPoints.
    /// </summary>
    private PABezierControlPoint controlPoint;
    /// <summary>
    /// Number of yellow debug line segments RenderBezier draws across the whole path.
    /// </summary>
    public int curveSections = 40;

    /// <summary>
    /// Chords per curve in the arc-length table; 30 gives 31 sample points at t = 0, 1/30 and so on
    /// up to 1.
    /// </summary>
    int numberOfSamplesPerCurve = 30;

    /// <summary>
    /// Pairs a whole-path fraction with the world position it maps to, so GetClosestPoint can sort
    /// samples by distance.
    /// </summary>
    struct SamplePosition
    {
        public float t;
        public Vector3 position;
        public SamplePosition(float t, Vector3 position)
        {
            this.t = t;
            this.position = position;
        }
    }

    /// <summary>
    /// Adds a child anchor named with its 1-based list count and places it one average spacing
    /// beyond the path end, along the direction from the second-last to the last flattened point.
    /// With fewer than two points it sits at this object's position. Example: flattened points at x
    /// = 0, 2 and 4 are 2 apart on average, so the new anchor goes to x = 6. The average includes
    /// handle points, because controlPoints holds handles as well as anchors.
    /// </summary>
    public override GameObject CreateControlPoint()
    {
        GameObject cNewWaypoint = new GameObject();
        cNewWaypoint.transform.parent = transform;
        // Either list may still be null here; both are created on first use.
        if (controlPointsObjects == null)
        {
            controlPointsObjects = new List<GameObject>();
        }
        if (controlPoints == null)
        {
            controlPoints = new List<Vector3>();
        }

        controlPointsObjects.Add(cNewWaypoint);
        cNewWaypoint.name = "BezierControlPoint_" + (controlPointsObjects.Count).ToString();

        cNewWaypoint.AddComponent<PABezierControlPoint>();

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
        // Flags the path as stale and calls UpdatePath right away, whereas the waypoint version
        // only sets the flag.
        pathNeedsUpdating = true;
        UpdatePath();
        return cNewWaypoint;
    }



    /// <summary>
    /// Puts an existing control-point object back into the slot given by the number after its name
    /// prefix; names without the prefix are left out. The slot must already exist in
    /// controlPointsObjects and the suffix must parse as an integer, or int.Parse or the list
    /// indexer throws.
    /// </summary>
    public GameObject CreateControlPoint(GameObject newControlPointGameObject)
    {

        if (newControlPointGameObject.name.Contains("BezierControlPoint_"))
        {
            int index = int.Parse(newControlPointGameObject.name.Replace("BezierControlPoint_", string.Empty));
            controlPointsObjects[index] = newControlPointGameObject;
        }
        return newControlPointGameObject;
    }


    /// <summary>
    /// Renames the child control points with the Bézier prefix each time the component is enabled,
    /// in the editor as well as in play.
    /// </summary>
    void OnEnable()
    {
        CleanAndRenameControlPointObjects();
    }

    /// <summary>
    /// Rebuilds controlPointsObjects from the PABezierControlPoint components under this object. It
    /// orders them by the number in each name rather than by hierarchy order, then rebuilds the
    /// path.
    /// </summary>
    public void RegainLostControlPoints()
    {
        controlPointsObjects.Clear();
        controlPoints.Clear();
        // One slot more than there are components, so both 0-based and 1-based suffixes up to the
        // component count have a place.
        for (int i = 0; i <= GetComponentsInChildren<PABezierControlPoint>().Length;i++ )
        {
            controlPointsObjects.Add(null);
        }
        foreach (PABezierControlPoint cp in GetComponentsInChildren<PABezierControlPoint>())
        {
            CreateControlPoint(cp.gameObject);
        }
        // The slot no suffix filled (0 for 1-based names, the last for 0-based ones) is dropped.
        controlPointsObjects.RemoveAll(aO => aO == null);
        pathNeedsUpdating = true;
        UpdatePath();
    }

    /// <summary>
    /// Sets the prefix before the base call so the shared renaming uses the Bézier name.
    /// </summary>
    public override void CleanAndRenameControlPointObjects()
    {
        controlPointNamePrefix = "BezierControlPoint_";
        base.CleanAndRenameControlPointObjects();
    }

    /// <summary>
    /// Measures one curve by summing straight chords between numberOfSamplesPerCurve + 1 points at
    /// evenly spaced Bézier parameters. It then stores the running fraction of that total at each
    /// sample in curveSampleLengths. Example with 2 samples: chords 3 and 1 give length 4, shares
    /// 0, 0.75 and 0.25, and the row 0, 0.75, 1. Indices at or above curveCount log a warning and
    /// return 0.
    /// </summary>
    float CalculateCurveLength(int curveIndex)
    {
        if (curveIndex >= curveCount)
        {
            Debug.LogWarning("Length Curve Index Out Of Range");
            return 0;
        }
        float totalLength = 0;

        // Uses the raw parameter rather than GetPositionAtPoint, because the table being built
        // here is what GetPositionAtPoint reads.
        Vector3 position1 = GetPositionAtT(curveIndex, 0);
        if (mCurveSampleLengths == null)
        {
            mCurveSampleLengths = new float[numberOfSamplesPerCurve + 1];
        }
        mCurveSampleLengths[0] = 0;
        for (int curveSection = 1; curveSection < numberOfSamplesPerCurve + 1; curveSection++)
        {
            Vector3 position2 = GetPositionAtT(curveIndex, (float)curveSection / numberOfSamplesPerCurve);
            float distance = Vector3.Distance(position2, position1);
            totalLength += distance;
            mCurveSampleLengths[curveSection] = distance;

            position1 = position2;
        }
        // Turns each chord into its share of the curve's length, so the running sum below ends at
        // 1.
        for (int sample = 0; sample <= numberOfSamplesPerCurve; sample++)
        {
            mCurveSampleLengths[sample] /= totalLength;
        }
        float cumiliativeLength = 0;
        for (int sample = 0; sample < mCurveSampleLengths.Length; sample++)
        {
            cumiliativeLength += mCurveSampleLengths[sample];
            curveSampleLengths[curveIndex, sample] = cumiliativeLength;
        }
        return totalLength;
    }

    /// <summary>
    /// Recomputes every curve's length and table row. When no custom start point is set, it also
    /// stores on the anchor that starts each curve the path distance at which that curve begins.
    /// Example: curve lengths 3 and 5 give anchors 0 and 3 and a total of 8.
    /// </summary>
    public override float CalculatePathLength()
    {
        float pathLength = 0;

        if (curveLengths == null || curveLengths.Length != curveCount)
        {
            curveLengths = new float[curveCount];
        }

        // Only allocated when missing; SetControlPoints reallocates it when the curve count
        // changes.
        if (curveSampleLengths == null)
        {
            curveSampleLengths = new float[curveCount, numberOfSamplesPerCurve + 1];
        }

        for (int curveIndex = 0; curveIndex < curveCount; curveIndex++)
        {
            curveLengths[curveIndex] = CalculateCurveLength(curveIndex);
        }

        for (int curveIndex = 0; curveIndex < curveLengths.Length; curveIndex++)
        {
            if (!customStartPoint)
            {
                controlPointsObjects[curveIndex].GetComponent<PABezierControlPoint>().position = pathLength;
            }
            pathLength += curveLengths[curveIndex];
        }
        return pathLength;
    }

    /// <summary>
    /// Finds the path point nearest a world position in two passes. The first takes 21 samples at
    /// whole-path fractions n/20; the second takes 21 more between the fractions of the two nearest
    /// first-pass samples. The second pass returns the sample just before distance first rises; if
    /// it never rises, the nearest second-pass sample wins.
    /// </summary>
    public override PAPath.PAPathPoint GetClosestPoint(Vector3 toWorldPosition)
    {
        int numOfChecks = 20;
        List<SamplePosition> positionsAndT = new List<SamplePosition>();
        for (int n = 0; n <= numOfChecks; n++)
        {
            float t = ((float)n / numOfChecks);
            // The whole part of GetCurveIndex's result is used as the curve index and the
            // fractional part as the position within that curve.
            float cI = GetCurveIndex(t);
            Vector3 cp = GetPositionAtPoint((int)cI, cI % 1);
            positionsAndT.Add(new SamplePosition(t, cp));
        }
        positionsAndT.Sort(delegate (SamplePosition x, SamplePosition y)
        {
            return Vector3.Distance(x.position, toWorldPosition).CompareTo(Vector3.Distance(y.position, toWorldPosition));
        });

        float fLBound = positionsAndT[0].t;
        float fHBound = positionsAndT[1].t;
        for (int n = 0; n <= numOfChecks; n++)
        {
            // Maps n/20 onto the span between the two bounds, overwriting the first-pass entries
            // in place.
            float t = ((float)n / numOfChecks) * (fHBound - fLBound) + fLBound;
            float cI = GetCurveIndex(t);
            Vector3 cp2 = GetPositionAtPoint((int)cI, cI % 1);
            positionsAndT[n] = new SamplePosition(t, cp2);
            if (n > 0)
            {
                float dist = Vector3.Distance(positionsAndT[n - 1].position, toWorldPosition);
                float dist2 = Vector3.Distance(cp2, toWorldPosition);
                if (dist < dist2)
                {
                    // The sample before the rise is the nearest one.
                    return CalculatePathPoint(positionsAndT[n - 1].t);
                }
            }
        }

        // All 21 entries now hold second-pass samples, so sorting again picks the nearest of them.
        positionsAndT.Sort(delegate (SamplePosition x, SamplePosition y)
        {
            return Vector3.Distance(x.position, toWorldPosition).CompareTo(Vector3.Distance(y.position, toWorldPosition));
        });

        return CalculatePathPoint(positionsAndT[0].t);
    }

    /// <summary>
    /// Evaluates curve curveIndex at the raw Bézier parameter t, using the four points that start
    /// at index 3 × curveIndex. Returns zero for fewer than four points or an index outside 0 to
    /// curveCount.
    /// </summary>
    Vector3 GetPositionAtT(int curveIndex, float t)
    {
        if (controlPoints.Count < 4 || curveIndex < 0 || curveIndex > curveCount)
        {
            return Vector3.zero;
        }

        // Curves share end anchors, so each curve starts where the one before it ends: curve 1
        // uses points 3 to 6.
        int p = curveIndex * 3;
        Vector3 p0 = controlPoints[p];
        Vector3 p1 = controlPoints[p + 1];
        Vector3 p2 = controlPoints[p + 2];
        Vector3 p3 = controlPoints[p + 3];
        return CalculateBezierPoint(t, p0, p1, p2, p3);
    }

    /// <summary>
    /// Evaluates curve curveIndex at t, read as a fraction of that curve's length, by using
    /// curveSampleLengths to find the matching Bézier parameter. If the table is missing,
    /// SetControlPoints builds it first.
    /// </summary>
    public override Vector3 GetPositionAtPoint(int curveIndex, float t)
    {
        if (controlPoints.Count < 4 || curveIndex < 0 || curveIndex > curveCount)
        {
            return Vector3.zero;
        }

        if (curveSampleLengths == null)
        {
            SetControlPoints();
        }

        int p = curveIndex * 3;

        float time = t;
        // The ends map to themselves, so the table is only searched for interior values.
        if ((t != 0) && (t != 1))
        {
            float sampleStep = 1.0f / (numberOfSamplesPerCurve);

            //get nearest samples
            float tSample = 0;
            int nearestSample = 0;

            // Walks to the first sample whose cumulative fraction reaches t. If none does, the
            // last sample is used with tSample = t, so alpha becomes 1 and time becomes 1.
            while (tSample < t)
            {
                nearestSample++;
                if (nearestSample > numberOfSamplesPerCurve)
                {
                    nearestSample = numberOfSamplesPerCurve;
                    tSample = t;
                    break;
                }
                tSample = curveSampleLengths[curveIndex, nearestSample];
            }

            float lastSample = 0;
            if (nearestSample > 0)
            {
                lastSample = curveSampleLengths[curveIndex, nearestSample - 1];
            }
            float alpha = (t - lastSample) / (tSample - lastSample);

            // Interpolates between the parameters of the two bracketing samples. Example:
            // fractions 0.48 and 0.52 at samples 14 and 15 with t = 0.5 give alpha 0.5 and time
            // 14.5/30, about 0.483.
            time = Mathf.Lerp((nearestSample - 1) * sampleStep, nearestSample * sampleStep, alpha);
        }

        // With the point count SetControlPoints produces (3 × curveCount + 1), a curveIndex equal
        // to curveCount puts p on the final point, which is returned as the path end.
        if (p == controlPoints.Count - 1)
        {
            return controlPoints[p];
        }

        Vector3 p0 = controlPoints[p];
        Vector3 p1 = controlPoints[p + 1];
        Vector3 p2 = controlPoints[p + 2];
        Vector3 p3 = controlPoints[p + 3];
        return CalculateBezierPoint(time, p0, p1, p2, p3);
    }

    /// <summary>
    /// Cubic Bernstein blend of the four points: at t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8,
    /// and t = 0 or 1 returns p0 or p3.
    /// </summary>
    Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // formula for cubic order bezier curves
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0; //first term
        p += 3 * uu * t * p1; //second term
        p += 3 * u * tt * p2; //third term 
        p += ttt * p3; //fourth term
        return p;
    }

    /// <summary>
    /// Uses the same length-fraction lookup as GetPositionAtPoint but returns the curve's
    /// derivative, which is not normalized. The path end returns the last curve's derivative at t =
    /// 1. Unlike GetPositionAtPoint it does not build a missing table, so SetControlPoints must
    /// have run before interior t values are asked for.
    /// </summary>
    public override Vector3 GetDirectionAtPoint(int curveIndex, float t)
    {
        if (controlPoints.Count < 4 || curveIndex < 0 || curveIndex > curveCount)
        {
            return Vector3.zero;
        }

        int p = curveIndex * 3;

        float time = t;
        if ((t != 0) && (t != 1))
        {

            float sampleStep = 1.0f / (numberOfSamplesPerCurve);

            //get nearest samples
            float tSample = 0;
            int nearestSample = 0;

            while (tSample < t)
            {
                nearestSample++;
                if (nearestSample > numberOfSamplesPerCurve)
                {
                    nearestSample = numberOfSamplesPerCurve;
                    tSample = t;
                    break;
                }
                tSample = curveSampleLengths[curveIndex, nearestSample];
            }

            float lastSample = 0;
            if (nearestSample > 0)
            {
                lastSample = curveSampleLengths[curveIndex, nearestSample - 1];
            }
            float alpha = (t - lastSample) / (tSample - lastSample);

            time = Mathf.Lerp((nearestSample - 1) * sampleStep, nearestSample * sampleStep, alpha);
          }

        if (p == controlPoints.Count - 1)
        {
            return GetDerivitive(1, controlPoints[controlPoints.Count - 4], controlPoints[controlPoints.Count - 3], controlPoints[controlPoints.Count - 2], controlPoints[controlPoints.Count - 1]);
        }



        Vector3 p0 = controlPoints[p];
        Vector3 p1 = controlPoints[p + 1];
        Vector3 p2 = controlPoints[p + 2];
        Vector3 p3 = controlPoints[p + 3];

        return GetDerivitive(time, p0, p1, p2, p3);
    }

    /// <summary>
    /// Exact first derivative of the cubic Bézier, expanded; it equals 3(1-t)²(p1-p0) +
    /// 6(1-t)t(p2-p1) + 3t²(p3-p2). At t = 0 it is 3(p1 - p0) and at t = 1 it is 3(p3 - p2), so its
    /// length grows with handle distance.
    /// </summary>
    public virtual Vector3 GetDerivitive(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 p = p0 * (-1 + t) * (-1 + t);
        p += t * (-2 * p2 + 3 * p2 * t - p3 * t);
        p += p1 * (-1 + 4 * t - 3 * t * t);
        p *= -3;

        return p;
    }

    /// <summary>
    /// Calls the base rendering, then draws curveSections yellow segments between path points at
    /// evenly spaced whole-path fractions; the default of 40 places points at 0, 0.025 and so on up
    /// to 1.
    /// </summary>
    public override
    void RenderBezier()
    {

        base.RenderBezier();

        for (int n = 0; n < curveSections; n++)
        {
            Debug.DrawLine(CalculatePathPoint(((float)n / curveSections)).position, CalculatePathPoint(((float)(n + 1) / curveSections)).position, Color.yellow);
        }
    }

    /// <summary>
    /// Flattens anchors and handles into controlPoints in path order. First come the first anchor
    /// and its outgoing handle; each middle anchor adds its incoming handle, itself and its
    /// outgoing handle; the last adds its incoming handle and itself. N anchors give 3N - 2 points
    /// and N - 1 curves, so 3 anchors give 7 points and 2 curves. Handle positions are local to
    /// each anchor and are converted with TransformPoint.
    /// </summary>
    public override void SetControlPoints()
    {
        if (controlPoints == null)
        {
            controlPoints = new List<Vector3>();
        }

        controlPoints.Clear();
        if (points == null)
        {
            points = new List<Vector3>();
        }
        points.Clear();

        // With a custom start point, the other path's anchors up to and including that point are
        // prepended, so this path continues from it. This path's first anchor then also
        // contributes its incoming handle.
        if (customStartPoint != null)
        {
            for (int i = 0; ((i < customStartPoint.path.controlPointsObjects.Count) && (i <= customStartPoint.path.controlPointsObjects.IndexOf(customStartPoint.gameObject))); i++)
            {
                controlPoint = customStartPoint.path.controlPointsObjects[i].GetComponent<PABezierControlPoint>();

                if (i == 0)
                {
                    points.Add(controlPoint.cachedTransform.position);
                    points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle2Position));
                }
                else
                {
                    points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle1Position));
                    points.Add(controlPoint.cachedTransform.position);
                    points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle2Position));
                }
            }
        }
        for (int i = 0; i < controlPointsObjects.Count; i++)
        {
            controlPoint = controlPointsObjects[i].GetComponent<PABezierControlPoint>();

            if ((i == 0) && (customStartPoint == null))
            {
                points.Add(controlPoint.cachedTransform.position);
                points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle2Position));
            }
            else if ((i == controlPointsObjects.Count - 1) && (customEndPoint == null))
            {
                points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle1Position));
                points.Add(controlPoint.cachedTransform.position);
            }
            else
            {
                points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle1Position));
                points.Add(controlPoint.cachedTransform.position);
                points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle2Position));
            }
        }
        // A custom end point adds its incoming handle and its anchor, ending the last curve on it.
        if (customEndPoint != null)
        {
            controlPoint = customEndPoint.GetComponent<PABezierControlPoint>();
            points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle1Position));
            points.Add(controlPoint.cachedTransform.position);
        }

        // Looping adds one closing curve from the last anchor's outgoing handle, the first
        // anchor's incoming handle and the first anchor again, so N anchors give N curves.
        if (_bLoopPath && customStartPoint == null && customEndPoint == null && controlPointsObjects.Count > 0)
        {
            controlPoint = controlPointsObjects[controlPointsObjects.Count - 1].GetComponent<PABezierControlPoint>();
            points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle2Position));
            controlPoint = controlPointsObjects[0].GetComponent<PABezierControlPoint>();
            points.Add(controlPoint.cachedTransform.TransformPoint(controlPoint.handle1Position));
            points.Add(controlPoint.cachedTransform.position);
        }
        controlPoints.AddRange(points);

        // Integer division drops any leftover points that do not complete a curve.
        int curves = (controlPoints.Count - 1) / 3;

        // The table is reallocated only when the curve count changes; CalculatePathLength below
        // refills every row either way.
        if (curves != curveCount)
        {
            curveCount = curves;
            curveSampleLengths = new float[curveCount, numberOfSamplesPerCurve + 1];
        }

        _fPathLength = CalculatePathLength();
    }
}
