/*
 * A Navigatable built from an ordered list of control points. An interest point and an interest
 * rate select a subset of points around the point closest to the interest. The next destination is
 * picked from that subset, either at random or by stepping along it, looping or ping-ponging.
 * Changing either the interest point or the rate rebuilds the subset immediately.
 * ExecuteInEditMode lets CreateControlPoint add points in the editor, each placed one unit to the
 * right of the last.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NavigationPath:Navigatable{

    public List <Transform> controlPoints;
    public NavigationLoopMode loopMode;
    public List <Transform> interestingControlPoints;

    public float lowInterestFactor = 1;
    public float mediumInterestFactor = 0.7f;
    public float highInterestFactor = 0.4f;

    private Vector3 interestingPoint;
    private int direction = 1;
    private Vector3 defaultPlace;

    private float interestRate = 1;


    /// <summary>
    /// Rebuilds the subset using the current interest point whenever the rate actually changes.
    /// </summary>
    private float InterestRate{
        get{ return interestRate; }
        set{ if (interestRate != value) {
                interestRate = value;
                interestingControlPoints = CalculateInterestingControlPoints(InterestingPoint,value);
            }
        }
    }

    public override Vector3 InterestingPoint
    {
        get{ return interestingPoint; }
        set{ if (interestingPoint != value) {
                interestingPoint = value;
                interestingControlPoints = CalculateInterestingControlPoints(value,interestRate);
            }
        }
    }

    /// <summary>
    /// True once ResetNavigation has put the interest back at the first control point.
    /// </summary>
    public override bool IsInDefaultPlace{
        get{ return InterestingPoint == defaultPlace; }
    }

    /// <summary>
    /// Setting the rate rebuilds the subset around the old point, and setting the point rebuilds it
    /// again. The final line rebuilds unconditionally, covering the case where neither value
    /// changed.
    /// </summary>
    public override void ResetNavigation(){
        InterestRate = InterestingRateForLevel(InterestInPlace.Low);
        InterestingPoint = defaultPlace;
        direction = 1;
        interestingControlPoints = CalculateInterestingControlPoints(InterestingPoint,InterestRate);
    }

    void Start(){
        // Requires at least one control point.
        defaultPlace = controlPoints[0].position;
        ResetNavigation(); 
    }

    public override Vector3 GetNextPosition(Vector3 previousPoint, InterestInPlace interestLevel){
        // Higher interest keeps fewer points. With 10 points, High (0.4) keeps 4, Medium (0.7)
        // keeps 7 and Low (1) keeps all 10.
        InterestRate = InterestingRateForLevel(interestLevel);
        if (loopMode == NavigationLoopMode.Random)
            cachedDestination = GetRandomPosition(previousPoint, interestingControlPoints);
        else
            cachedDestination = GetLoopedPositionFrom(previousPoint, loopMode == NavigationLoopMode.PingPong, interestingControlPoints);
        return cachedDestination;
    }

    private float InterestingRateForLevel(InterestInPlace level){
        switch (level) {
            case InterestInPlace.High: return highInterestFactor;
            case InterestInPlace.Medium: return mediumInterestFactor;
            case InterestInPlace.Low: return lowInterestFactor;
        }
        return lowInterestFactor;
    }

    public override Vector3 GetUnoccludedPositionFrom(Vector3 previousPoint)
    {
        // Mathf.Repeat wraps the index. With 8 points and the closest at index 6, the opposite
        // point is (6 + 4) mod 8 = 2.
        var oppositeIndex = (int)Mathf.Repeat(ClosestIndexToPosition(previousPoint,
                    controlPoints) + controlPoints.Count / 2,
                controlPoints.Count);
        return controlPoints[oppositeIndex].position;
    }

    private Vector3 GetRandomPosition(Vector3 previousPoint, List<Transform> points){
        // The integer Random.Range excludes its maximum, so any index in the subset can be picked.
        return points[Random.Range(0,points.Count)].position;
    }

    private Vector3 GetLoopedPositionFrom (Vector3 previousPoint, bool pingpong, List <Transform> points){
        int closestPositionIndex = ClosestIndexToPosition(previousPoint, points);
        // The subset point closest to the previous position counts as the current one. The next is
        // one ahead, or in ping-pong one step in the current direction, wrapped.
        int nextPositionIndex =(int) Mathf.Repeat (closestPositionIndex + (pingpong?direction:1), points.Count);

        // Direction flips on reaching an end, so the next call heads back. With 4 points, going +1
        // from index 2 gives 3 and sets direction to -1, so the next call returns index 2.
        if ((nextPositionIndex == 0 && direction == -1) ||
            (nextPositionIndex == points.Count - 1 && direction == 1))
            direction *= -1;

        return points [nextPositionIndex].position;
    }

    private List<Transform> CalculateInterestingControlPoints(Vector3 interestingPoint,float percentageOfPoints){
        // For example, 10 points at a rate of 0.7 keeps 7.
        int total = Mathf.RoundToInt(controlPoints.Count * Mathf.Clamp01(percentageOfPoints));
        List <Transform> calculated = new List<Transform> (total);
        int pivotIndex = ClosestIndexToPosition (interestingPoint, controlPoints);

        if (loopMode == NavigationLoopMode.PingPong) {
            // Ping-pong keeps a contiguous window around the pivot. If the window runs below zero,
            // the excess is added to the top, and then both ends are clamped. With 10 points,
            // total 4 and pivot 0: min -2, max 4, clamped min 0, giving indices 0..4. An even
            // total yields total+1 points.
            int minIndex = (pivotIndex - total / 2);
            int maxIndex = (pivotIndex + total / 2) + (minIndex < 0? - minIndex: 0);
            minIndex = (Mathf.Clamp(minIndex - (maxIndex >= controlPoints.Count ? maxIndex%(controlPoints.Count-1) : 0), 0, controlPoints.Count -1));
            maxIndex = (Mathf.Clamp(maxIndex , 0, controlPoints.Count -1));


            for(int i = minIndex ; i <= maxIndex ; ++i ){
                calculated.Add(controlPoints[i]);
            }
        
        } else {
            // Other modes take total/2 points from the pivot on and total/2 points before it,
            // wrapping around the ends. An odd total loses one point.
            for (int i = 0; i < (total / 2); ++i){
                calculated.Add(controlPoints [(int)Mathf.Repeat (pivotIndex + i, controlPoints.Count)]);
            }
            for (int i = -(total / 2); i < 0; ++i){
                calculated.Add(controlPoints [(int)Mathf.Repeat (pivotIndex + i, controlPoints.Count)]);
            }
        }
        return calculated;
    }
    
    /// <summary>
    /// Returns the first of equally near points; an empty list returns 0.
    /// </summary>
    private int ClosestIndexToPosition (Vector3 position, List <Transform> points){
        int index = 0;
        float shortestDistance = float.PositiveInfinity;

        for (int i = 0; i < points.Count; ++i) {            
            float distance = Vector3.Distance (points [i].position, position);
            if (distance < shortestDistance) {
                shortestDistance = distance;
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// Editor helper that adds a child transform as a new control point at the end of the list,
    /// creating the list if needed.
    /// </summary>
    public void CreateControlPoint(){
        GameObject controlPoint = new GameObject();
        controlPoint.transform.parent = transform;
        if (controlPoints == null)
            controlPoints = new List<Transform>();
        else if(controlPoints.Count > 0){
            controlPoint.transform.position = controlPoints[controlPoints.Count - 1].position + Vector3.right;
        }
        controlPoints.Add(controlPoint.transform);
        controlPoint.name = "tControlPoint_" + (controlPoints.Count).ToString();
    }
}
