using UnityEngine;

namespace PA
{
	/// <summary>
	/// This is an optional feature.
	/// A path imposter is used to imitate a path in the provided "mimicPath" and handle alterations to that path. 
	/// At this point, imposters can only handle two things, reversing the path and offsetting the vectors in some way relative to the original path.
	/// An example of why this would be useful is when you have a repetitive sequence in a path, like a figure eight. You want one piece of game play to be the exact shape but you dont want to redrawn it.
	/// </summary>
	public class PAPathImposter : PAPath
	{
		public PAPath mimicPath;
		public bool reverse = true;

		public override PAPathPoint CalculatePathPoint(float t, float bankValue)
		{
			// Reversal maps t to 1 - t, so the imposter walks the mimicked path from end to start,
			// and negates the direction to face that way.
			PAPathPoint point = mimicPath.CalculatePathPoint(reverse?1.0f-t:t, bankValue);
			point.direction *= reverse?-1:1;
			return point;
		}

		public override PAPathPoint CalculatePathPoint(float t)
		{
			PAPathPoint point = mimicPath.CalculatePathPoint(reverse?1.0f-t:t);
			point.direction *= reverse?-1:1;
			return point;
		}

		// The imposter has no points of its own: its length, read by travellers, is the mimicked path's.
		public override void SetControlPoints()
		{
			_fPathLength = mimicPath.pathLength;
		}

		public override float GetCurveIndex(float t)
		{
			return mimicPath.GetCurveIndex(reverse?1.0f-t:t);
		}

		public override Vector3 GetPositionAtPoint (int curveIndex, float t)
		{
			// Only the position within the curve is flipped and the curve index is passed through
			// as given, so callers must supply the mimicked path's index.
			return mimicPath.GetPositionAtPoint(curveIndex, reverse?1.0f-t:t);
		}

		public override Vector3 GetDirectionAtPoint (int curveIndex, float t)
		{
			// The tangent is negated when reversed, so the direction still faces the imposter's
			// travel.
			return mimicPath.GetDirectionAtPoint(curveIndex, reverse?1.0f-t:t) * (reverse?-1:1);
		}

		public override float WorldPathPositionToNormalizedPathPosition(float worldPosition)
		{
			// Length conversions need no reversal, since a reversed path has the same length.
			return mimicPath.WorldPathPositionToNormalizedPathPosition(worldPosition);
		}

		/// <summary>
		/// Negotiate a normalized position to world space position.
		/// </summary>
		/// <param name="normalizedPosition">Normalized position.</param>
		public override float NormalizedPathPositionToWorldPathPosition(float normalizedPosition)
		{
			return mimicPath.NormalizedPathPositionToWorldPathPosition(normalizedPosition);
		}

	

	}
}
