using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace PA
{
	/// <summary>
	/// This is the base path class that defines the core functionality of a path object to which PAControlPoints can be attached.
	/// If this path needs updating (because it has been moved or an anchor moved), the path will generate a new line and curve length based off of its anchor placement.
	/// </summary>
	[ExecuteInEditMode]
	public class PAPath : MonoBehaviour 
	{

		/// <summary>
		/// Is the curve drawing function in Unity 3D or is the path displayed as a normal gizmo.
		/// </summary>
		public static bool use3DGizmos;

		#region Variables

		/// <summary>
		/// Is the curve being drawn in the inspector?
		/// </summary>
		private bool _bDrawCurve = true;

		/// <summary>
		/// The total number of curves that make up this path.
		/// </summary>
		private int _iCurveCount;
		
		/// <summary>
		/// The curve lengths required to make up each curve in the path.
		/// </summary>
		[SerializeField]
		public float[] curveLengths;
		
		/// <summary>
		/// The total length of the path.
		/// </summary>
		public float _fPathLength;

		/// <summary>
		/// Does this path loop upon itself.
		/// </summary>
		public bool _bLoopPath;
		
		/// <summary>
		/// References to the anchors that make up this path in order.
		/// </summary>
		[SerializeField]
		public List<GameObject> controlPointsObjects;
		
		/// <summary>
		/// The position of each anchor in the path.
		/// This is what the code uses for all its calculations.
		/// </summary>
		[SerializeField]
		public List<Vector3> controlPoints;
		
		/// <summary>
		/// Whether the path currently needs updating because the it or an anchor has moved.
		/// </summary>
		public bool pathNeedsUpdating;

		/// <summary>
		/// Specify a custom start control point for the path. 
		/// This control point must have been already added to the path but will be placed at the start of the path.
		/// </summary>
		public PAControlPoint customStartPoint;

		/// <summary>
		/// Specify a custom end control point for the path. 
		/// This control point must have been already added to the path but will be placed at the end of the path instead of at the start.
		/// </summary>
		public PAControlPoint customEndPoint;

		/// <summary>
		/// The name prefix for the control points in the scene.
		/// </summary>
		private string _sControlPointNamePrefix = "ControlPoint_";

		#endregion

		#region Delegate functionality

		/// <summary>
		/// The delegate function.
		/// </summary>
		private PathUpdateDelegate delegate_function;

		/// <summary>
		/// Update function delegate definition.
		/// </summary>
		public delegate void PathUpdateDelegate();

		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets a value indicating whether the editor should draw the curve with the Unity gizmo curve.
		/// </summary>
		/// <value><c>true</c> if draw curve; otherwise, <c>false</c>.</value>
		public bool drawCurve
		{
			get
			{
				return _bDrawCurve;
			}
			set
			{
				_bDrawCurve = value;
			}
		}

		/// <summary>
		/// Gets or sets the curve count of the path.
		/// This will also initialize the required number of elements in the curve lengths variable.
		/// </summary>
		/// <value>The curve count.</value>
		public int curveCount
		{
			get
			{
				return _iCurveCount;
			}
			set
			{
				if(value != _iCurveCount)
				{
					_iCurveCount = value;
					// Changing the count discards all stored lengths, and setting the same count
					// keeps them.
					curveLengths = new float[_iCurveCount];
				}
			}
		}

		/// <summary>
		/// Gets the length of the path in world units.
		/// </summary>
		/// <value>The length of the path.</value>
		public float pathLength
		{
			get
			{
				return _fPathLength;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="PAPath"/> loop.
		/// Setting this value will immediately update the path to the looped or unlooped version.
		/// </summary>
		/// <value><c>true</c> if loop; otherwise, <c>false</c>.</value>
		public bool loopPath
		{
			get
			{
				return _bLoopPath;
			}
			set
			{
				if(value != _bLoopPath)
				{
					_bLoopPath = value;	
					pathNeedsUpdating = true;
					// Rebuilds immediately so callers see the looped or unlooped shape without
					// waiting for Update.
					UpdatePath();
				}
			}
		}

		/// <summary>
		/// Gets or sets the control point name prefix.
		/// </summary>
		/// <value>The control point name.</value>
		public string controlPointNamePrefix
		{
			get
			{
				return _sControlPointNamePrefix;
			}
			set
			{
				_sControlPointNamePrefix = value;
			}
		}

		#endregion

		#region public Functions

		/// <summary>
		/// Adds an update delegate.
		/// Thisdelegate is invoked when the path updates
		/// </summary>
		/// <param name="f">F.</param>
		public void AddUpdateDelegate(PathUpdateDelegate f)
		{
			if(f != null)
			{
				// Removing before adding keeps a handler from being registered twice.
				delegate_function -= f;
				delegate_function += f;
			}
		}

		/// <summary>
		/// Removes an update delegate.
		/// </summary>
		/// <param name="f">F.</param>
		public void RemoveUpdateDelegate(PathUpdateDelegate f)
		{
			if(f != null)
			{
				delegate_function -= f;
			}
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			if(Application.isPlaying)
			{
				// At runtime the curve is not drawn each frame.
				drawCurve = false;
			}
			
			pathNeedsUpdating = true;			
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{
			if(pathNeedsUpdating)
			{
				UpdatePath();
			}
			if(drawCurve)
			{
				//Run the drawing function each update call
				RenderBezier();
			}
		}

		/// <summary>
		/// Updates the path based off of the positions of the anchors.
		/// In a sense, this reverts the path back to what it really is and negates any strange animation offsets.
		/// </summary>
		public void UpdatePath()
		{
			// Control points are refreshed before the flag is cleared and delegates are run, so
			// listeners see the new shape.
			SetControlPoints();
			pathNeedsUpdating = false;
			//If there is a delegate set, invoke it
			if(delegate_function != null)
			{
				delegate_function();
			}
		}

	    /// <summary>
	    /// Adds a 3D gizmo icon to the path.
	    /// </summary>
	    private void OnDrawGizmos()
	    {
	        Gizmos.DrawIcon(transform.position, "PAPath/PathGizmo", use3DGizmos);
	    }
		
		/// <summary>
		/// Empty function that can be overridden in an extended class
		/// </summary>
		public virtual void RenderBezier()
		{
			
		}
		
		/// <summary>
		/// Calculates the path point at the specified t, with its up direction banked by the given bank value.
		/// </summary>
		/// <returns>The path point.</returns>
		/// <param name="t">T.</param>
		/// <param name="bankValue">Bank value.</param>
		public virtual PAPathPoint CalculatePathPoint(float t, float bankValue)
		{

			PAPathPoint result = CalculatePathPoint(t);

			//Find banking points that are banking amount away from bankT
			float bankPointA, bankPointB = 0.0f;

			//Correctly handle looped and non looped paths
			if(_bLoopPath)
			{
				// On a looped path the banking samples wrap around the ends. For example, t 0.95
				// with bank 0.1 samples 0.85 and 0.05.
				bankPointA = Mathf.Repeat(t - bankValue, 1.0f);
				bankPointB = Mathf.Repeat(t + bankValue,1.0f);
			}
			//Clamp at the first and last points
			else
			{
				bankPointA = Mathf.Clamp01(t - bankValue);
				bankPointB = Mathf.Clamp01(t + bankValue);
			}


			float bankIndexA = GetCurveIndex(bankPointA);
			float bankIndexB = GetCurveIndex(bankPointB);
			
			// The up vector points from the position toward the midpoint of the two samples, so
			// curvature tilts it toward the inside of the bend.
			Vector3 bankOffset = Vector3.Lerp(GetPositionAtPoint((int)bankIndexB, bankIndexB % 1.0f), GetPositionAtPoint((int)bankIndexA, bankIndexA % 1.0f), 0.5f);
			
			result.upDirection = bankOffset - result.position;

			return result;
		}

		/// <summary>
		/// Calculates the path point based on the specified t.
		/// </summary>
		/// Optionally force an update before calculating the curve. This is useful in editors when the travel function is in a late update and its
		/// position is changed externally before it gets a chance to update internally.
		/// <param name="t">The path position.</param>
		/// <param name="forceUpdate">If set to <c>true</c> force update.</param>
		public PAPathPoint CalculatePathPoint(float t, bool forceUpdate)
		{
			if(forceUpdate)
			{
				UpdatePath();
			}

			return CalculatePathPoint(t);
		}

		/// <summary>
		/// Calculates the path position at the specified normalized point.
		/// </summary>
		/// <returns>The path point.</returns>
		/// <param name="t">the t value normalized between 0.0f and 1.0f pertaining to the position on the path.</param>
		public virtual PAPathPoint CalculatePathPoint(float t)
		{
			PAPathPoint result;

			result = new PAPathPoint();
			// The integer part picks the curve and the fractional part is the position within that
			// curve.
			float curveIndex = GetCurveIndex(t);
			result.position = GetPositionAtPoint((int)curveIndex, curveIndex % 1.0f);
			result.direction = GetDirectionAtPoint((int)curveIndex, curveIndex % 1.0f);

			return result;
		}
		
		/// <summary>
		/// Gets the curve index given a normalized position between 0.0f to 1.0f and the remainder left within that spline as a normalized
		/// value (between 0.0f and 1.0f)
		/// </summary>
		/// <returns>The curve index.</returns>
		public virtual float GetCurveIndex(float t)
		{
			if(curveLengths != null && curveLengths.Length > 0)
			{						
				float curveLength = curveLengths[0];
				float totalLengthCounted = 0.0f;
				
				int curveIndex = 0;
				
				bool foundStartingPoint = false;
				
				// Walks the curve lengths until the running total passes t times the path length.
				// For example, lengths 2 and 3 with t 0.5 gives 2.5, which is curve 1 at 0.5 and
				// returns 1.1667.
				while(!foundStartingPoint && curveIndex < curveCount)
				{
					curveLength = curveLengths[curveIndex];
					if( (totalLengthCounted + curveLength) > pathLength * t)
					{
						foundStartingPoint = true;
					}
					else
					{
						totalLengthCounted+=curveLength;
						curveIndex++;
					}
				}

				float lengthRemainder = (pathLength * t - totalLengthCounted);
				float normalizedRemainingLength = lengthRemainder / curveLength;
				
				//If we are on the last course, it will always flow from 0 -> 1 so we need some special case code here
				if(curveIndex >= curveCount)
				{
					curveIndex -=1;
					normalizedRemainingLength = 1.0f;
					
				}
				
				return curveIndex + normalizedRemainingLength;
			}
			
			// With no curve lengths, the result is the start of curve 0.
			return 0.0f;
		}
		
		/// <summary>
		/// Creates an anchor object and adds it to the path. This is what is called by a path when the number
		/// of anchors changes. This will likely only be overridden in the editor path creator, generally speaking for runtime paths
		/// this wont be implemented. 
		/// </summary>
		/// <returns>The anchor.</returns>
		public virtual GameObject CreateControlPoint()
		{
			return null;
		}
		
		/// <summary>
		/// Inserts a control point after after that curve's start.
		/// </summary>
		/// <param name="after">After.</param>
		public virtual GameObject InsertControlPoint(int after)
		{
			Vector3 pos = GetPositionAtPoint(after, 0.5f);
			Vector3 dir = GetDirectionAtPoint(after, 0.5f);

			GameObject control = CreateControlPoint();
			control.transform.position = pos;
			control.transform.LookAt(pos + dir, Vector3.up);

			// CreateControlPoint may already append the object, so it is removed first and then
			// placed right after the curve's start.
			controlPointsObjects.Remove(control);
			controlPointsObjects.Insert(after + 1, control);

			pathNeedsUpdating = true;

			return control;
		}
		
		/// <summary>
		/// Cleans and renames the anchor objects incase anchors have been deleted or the paths constructed this way.
		/// </summary>
		public virtual void CleanAndRenameControlPointObjects()
		{			
			if(controlPointsObjects == null)
			{
				return;
			}
			
			//Remove any null entries from the list
			int i = 0;
			// Nulls are removed before renaming, so the names run from prefix0 with no gaps.
			controlPointsObjects.RemoveAll(aO => aO == null);
			foreach(GameObject aO in controlPointsObjects)
			{
				aO.name = _sControlPointNamePrefix+i;
				i++;
			}
			
			pathNeedsUpdating = true;
		}
		
		/// <summary>
		/// Removes all anchor objects from the path.
		/// </summary>
		public void ClearControlPoints()
		{
			//Basic loop to ensure that we delete all objects
			for(int i=0,count=controlPointsObjects.Count; controlPointsObjects.Count > 0 && i<=count ; i++)
			{
				DestroyImmediate(controlPointsObjects[0]);
			}
		}
		
		/// <summary>
		/// Converts a world space path position to a normalized acceptable value.
		/// </summary>
		/// <param name="worldPosition">World position.</param>
		public virtual float WorldPathPositionToNormalizedPathPosition(float worldPosition)
		{
			// Dividing by a path length of zero gives infinity or NaN.
			return worldPosition / pathLength;
		}

		/// <summary>
		/// Negotiate a normalized position to world space position.
		/// </summary>
		/// <param name="normalizedPosition">Normalized position.</param>
		public virtual float NormalizedPathPositionToWorldPathPosition(float normalizedPosition)
		{
			return normalizedPosition * pathLength;
		}

		/// <summary>
		/// Sets the control points based off the position of the control points objects.
		/// </summary>
		public virtual void SetControlPoints()
		{

		}
		
		/// <summary>
		/// Gets the closest Path Point from the given world position.
		/// </summary>
		/// <returns>The closest world point.</returns>
		/// <param name="toWorldPosition">To world position.</param>
		public virtual PAPathPoint GetClosestPoint(Vector3 toWorldPosition)
		{
			return new PAPathPoint();
		}
		
		/// <summary>
		/// Gets the drawing points.
		/// </summary>
		/// <returns>The drawing points.</returns>
		public PAPathPoint[] GetDrawingPoints()
		{
			return null;
		}
		
		/// <summary>
		/// Re-calculates the path length.
		/// </summary>
		/// <returns>The path length.</returns>
		public virtual float CalculatePathLength()
		{
			return 0.0f;
		}
		
		/// <summary>
		/// Gets the position at point.
		/// </summary>
		/// <returns>The at point.</returns>
		/// <param name="curveIndex">Curve index.</param>
		/// <param name="t">T.</param>
		public virtual Vector3 GetPositionAtPoint(int curveIndex, float t)
		{
			return Vector3.zero;
		}

		/// <summary>
		/// Gets the direction at point.
		/// </summary>
		/// <returns>The at point.</returns>
		/// <param name="curveIndex">Curve index.</param>
		/// <param name="t">T.</param>
		public virtual Vector3 GetDirectionAtPoint(int curveIndex, float t)
		{
			return Vector3.forward;
		}

		#endregion

		#region Static functions

		/// <summary>
		/// Gets the path with handle. Only used with PAControlPoint.cs class.
		/// </summary>
		/// <returns>The path with handle.</returns>
		/// <param name="point">Point.</param>
		public static PAPath GetPathWithHandle(PAControlPoint point)
		{
			// Returns the first path whose object list contains the point, or null if none does.
			PAPath[] paths = FindObjectsOfType(typeof (PAPath)) as PAPath[];
			
			foreach(PAPath path in paths)
			{
				if(path.controlPointsObjects.Contains(point.gameObject))
				{
					return path;
				}
			}
			
			return null;
		}


		#endregion

		#region Structures

		/// <summary>
		/// Curve Index and Normalized remaining length used in the path itself.
		/// </summary>
		public struct CurveIndexAndRemainder
		{
			public int curveIndex;
			public float normalizedRemainingLength;
		}

		/// <summary>
		/// A representation of a path point on the path.
		/// Holds a position direction and a up direction.
		/// </summary>
		public struct PAPathPoint
		{
			/// <summary>
			/// The position.
			/// </summary>
			public Vector3 position;
			/// <summary>
			/// The direction.
			/// </summary>
			public Vector3 direction;
			/// <summary>
			/// The up direction.
			/// </summary>
			public Vector3 upDirection;
		}

		#endregion
	}
}
