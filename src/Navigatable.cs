/*
 * Abstract base for navigation targets: callers read or move InterestingPoint, ask for next or
 * unoccluded positions from a previous point, and reset navigation.
 */
using UnityEngine;


public abstract class Navigatable : MonoBehaviour {
	// Destination composition primitives
	public Vector3 cachedDestination;

	public abstract Vector3 InterestingPoint {get; set;}
	
	/// <summary>
	/// Implementations may also store the chosen point in cachedDestination.
	/// </summary>
	public abstract Vector3 GetNextPosition (Vector3 previousPoint, InterestInPlace interestLevel);
	public abstract Vector3 GetUnoccludedPositionFrom (Vector3 previousPoint);
	public abstract void ResetNavigation ();
	public abstract bool IsInDefaultPlace {get;}
}
