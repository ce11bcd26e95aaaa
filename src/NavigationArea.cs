using System;

using UnityEngine;


[ExecuteInEditMode]
public class NavigationArea : Navigatable {
	// Interesting points configuration (circle radio)
	public float minRadious;
	public float maxRadious;
	public float verticalOffset;

	// Origin of the area
	private Vector3 defaultPlace;
	private Vector3 Origin {
		get {
			// Height is dropped so all angle and radius maths happens on the XZ plane.
			return new Vector3 (transform.position.x, 0, transform.position.z);
		}
	}

	// automatically puts a new position in the gameobject transform
	public override Vector3 InterestingPoint {
		get {
			return transform.position;
		}
		set {
			transform.position = value;
		}
	}
	public override bool IsInDefaultPlace {
		get {
			// Unity compares vectors with a small tolerance. Before Start runs, defaultPlace is
			// zero.
			return (this.InterestingPoint == this.defaultPlace);
		}
	}

	void Start () {
		defaultPlace = transform.position;
	}
		
	public override Vector3 GetNextPosition (Vector3 previousPoint, InterestInPlace interestLevel) {
		switch (interestLevel) {
		case InterestInPlace.Low:
			return GetNextPosition (previousPoint);
		case InterestInPlace.Medium:
			// Medium interest swings 80–120° around the origin, and high interest 150–210°,
			// roughly to the opposite side, both at minRadious.
			return GetPositionAwayFrom (previousPoint, UnityEngine.Random.Range (80f, 120f), minRadious);
		case InterestInPlace.High:
			return GetPositionAwayFrom (previousPoint, UnityEngine.Random.Range (150f, 210f), minRadious);
		default:
			return GetNextPosition (previousPoint);
		}
	}

	public override Vector3 GetUnoccludedPositionFrom (Vector3 previousPoint) {
		return GetPositionAwayFrom (previousPoint, UnityEngine.Random.Range (90f, 270f), UnityEngine.Random.Range(minRadious, maxRadious));
	}

	public override void ResetNavigation () {
		this.InterestingPoint = this.defaultPlace;
	}

	/* Retrieves a position in the circumference */
	private Vector3 GetNextPosition (Vector3 previousPoint) {
		previousPoint.y = 0;
		float distanceToCenter = Vector3.Distance (Origin, previousPoint);
		// A radius change is limited to 20% of the ring width. With min 2, max 12 and distance 7,
		// the new radius is picked from 5–9.
		float maxDeviatingDistance = (maxRadious - minRadious) * 0.2f;
		float minimumRadious = Mathf.Clamp (distanceToCenter - maxDeviatingDistance, minRadious, maxRadious);
		float maximumRadious = Mathf.Clamp (distanceToCenter + maxDeviatingDistance, minRadious, maxRadious);
		float next = UnityEngine.Random.Range(minimumRadious, maximumRadious);
		// Low interest only advances 30–50° around the ring.
		return GetPositionAwayFrom (previousPoint, UnityEngine.Random.Range (30f, 50f), next);
	}

	// Return a position in the circumference for a specific angle
	private Vector3 GetPositionAwayFrom (Vector3 previousPoint, float angle, float distanceToCenter) {
		// Multiplying by (1,0,1) zeroes the height.
		previousPoint.Scale(Vector3.down + Vector3.one);
		Vector3 origin = Origin;
		// Rotate the vector around the angle of preference but at the new distance
		Vector3 diffVector = ((previousPoint - origin));
		Quaternion rotation = Quaternion.Euler (0, angle, 0);
		Vector3 xzDestination = rotation * diffVector;

		// If previousPoint is at the origin, diffVector is zero, normalized stays zero, and the
		// destination is the origin itself.
		xzDestination = xzDestination.normalized * distanceToCenter;

		// Added original offset (from the center of the area, on the XZ plane) plus the height of the area, and check collisions
		Vector3 destination = xzDestination + origin;
		cachedDestination = this.CalculateConstrainedDestination(destination);
		return cachedDestination;
	}

	private Vector3 CalculateConstrainedDestination (Vector3 destination) {
		// tries to find a valid destination
		Vector3 goal = destination;

		// goes high enough to be above the max height
		Vector3 fixedMaxHeight = goal;
		// The ray starts at height 100, so ground above that is not found.
		fixedMaxHeight.y = 100;

		RaycastHit hit;
		if (Physics.Raycast (fixedMaxHeight, Vector3.down, out hit, Mathf.Infinity, ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer ("Culler"))))) {
			// the point is over a navigable place
			if (hit.collider.gameObject.layer == LayerMask.NameToLayer ("Unnavigable")) {
				goal = PointAwaySeaweed (hit.collider, goal);
			} else {
				goal.y = hit.point.y;
			}
		}

		// goal can't go lower than the NavigationArea, neither
		goal.y = Mathf.Max(transform.position.y, goal.y + verticalOffset);
		return goal;
	}

	private Vector3 PointAwaySeaweed (Collider seaweed, Vector3 internalHitPoint) {
		// representation only
		Vector3 center = seaweed.bounds.center; center.y = internalHitPoint.y;

		// scaling the size of the corner so we can ignore the height parameters of the collision
		Vector3 colliderSize = seaweed.bounds.size; colliderSize.y = 0;


		// Pushes out by the XZ size's length (a 2x3 box gives 3.61 units). ClosestPointOnBounds then
		// pulls it back to the box edge facing the goal.
		Vector3 projectedPush = center + (internalHitPoint - center).normalized * colliderSize.magnitude;


		Vector3 colliderPoint = seaweed.ClosestPointOnBounds (projectedPush);
		Vector3 raycastStart = colliderPoint; raycastStart.y = 100;
		RaycastHit navigableHit;
		// Ignores Unnavigable so the ray reaches the ground under the box. On a miss the height is
		// left unchanged.
		if (Physics.Raycast (raycastStart, Vector3.down, out navigableHit, Mathf.Infinity, ~(1 << LayerMask.NameToLayer ("Unnavigable")))) {
			colliderPoint.y = navigableHit.point.y;
		}
		return colliderPoint;
	}
}
