using UnityEngine;
using System.Linq;

namespace PA
{
	/// <summary>
	/// Holds the data for a Bezier handle part of the bezier control point
	/// </summary>
	[ExecuteInEditMode]
	public class PABezierControlPoint : PAControlPoint 
	{
		/// <summary>
		/// The handle 1 position.
		/// Handle 1 is the incoming curve point.
		/// </summary>
		[SerializeField]
		private Vector3 m_Handle1Position = Vector3.zero;

		/// <summary>
		/// The handle 2 position.
		/// Handle 2 is the outgoing curve point.
		/// </summary>
		[SerializeField]
		private Vector3 m_Handle2Position = Vector3.zero;

		/// <summary>
		/// Are the incoming and outgoing handles the same length together.
		/// </summary>
		public bool equalLengthHandles = true;

		/// <summary>
		/// Are the handles independant of one another.
		/// </summary>
		public bool broken = false;

		/// <summary>
		/// Debug purposes only, tells where the point is on a bezier curve from 0..1
		/// </summary>
		public float position;

		/// <summary>
		/// Gets or sets the handle1 position. Setting this will also force the path to rebuild.
		/// </summary>
		/// <value>The handle1 position.</value>
		public Vector3 handle1Position
		{
			get
			{
				return m_Handle1Position;
			}
			set
			{
				// Setting one handle also updates the other, and the rebuild only happens when a
				// path is found.
				UpdateHandle1Position(value);

				if(path)
				{
					path.UpdatePath();
				}
			}
		}

		/// <summary>
		/// Gets or sets the handle2 position. Setting this will also force the path to rebuild.
		/// </summary>
		/// <value>The handle2 position.</value>
		public Vector3 handle2Position
		{ 
			get
			{
				return m_Handle2Position;
			}
			set
			{
				UpdateHandle2Position(value);

				if(path)
				{
					path.UpdatePath();
				}
			}
		}


		public override void Awake ()
		{
			base.Awake ();

			float defaultLength = 1.0f;

			//If its potentially a bezier path default the length of the handles to match up the points
			//This is to get a baseline and increase path drawing responsiveness
			if(path)
			{
				if(path.controlPointsObjects.Count > 2)
				{
					// Handles default to a quarter of the average curve length. For example, a
					// path of length 12 with 4 curves gives handles 0.75 long.
					defaultLength = path.pathLength/path.curveCount;
				}

				// Only zero-length handles are seeded, so handles loaded from serialized data are
				// kept.
				if(handle2Position.magnitude == 0)
				{
					handle2Position = defaultLength * transform.forward * 0.25f;
				}

				if(handle1Position.magnitude == 0)
				{
					handle1Position = defaultLength * transform.forward * -0.25f;
				}
			}
		}

		public override void ForceUpdate ()
		{
			base.ForceUpdate ();
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.DrawLine(cachedTransform.position, cachedTransform.TransformPoint(handle1Position));
			Gizmos.DrawLine(cachedTransform.position, cachedTransform.TransformPoint(handle2Position));

		}

		private void UpdateHandle1Position(Vector3 val)
		{
			m_Handle1Position = val;

			if(!broken)
			{
				float length2 = m_Handle2Position.magnitude;
				float length1 = m_Handle1Position.magnitude;

				// Keeps the other handle's length while mirroring its direction; a zero-length
				// handle 1 has no direction, so handle 2 is kept as it is.
				float ratio = length2 / length1;

				if(equalLengthHandles)
				{
					ratio = 1.0f;
				}
				else if(length1 == 0)
				{
					return;
				}


				// Points opposite to handle 1 so the curve passes smoothly through the anchor.
				Vector3 outVector = m_Handle1Position * -1.0f * ratio;
			
				m_Handle2Position = outVector;
			}
		}

		private void UpdateHandle2Position(Vector3 val)
		{
			m_Handle2Position = val;

			if(!broken)
			{
				float length2 = m_Handle2Position.magnitude;
				float length1 = m_Handle1Position.magnitude;
				
				// Same mirroring from handle 2; a zero-length handle 2 leaves handle 1 as it is.
				float ratio = length1 / length2;
				
				if(equalLengthHandles)
				{
					ratio = 1.0f;
				}
				else if(length2 == 0)
				{
					return;
				}
				
				
				Vector3 outVector = m_Handle2Position * -1.0f * ratio;

				m_Handle1Position = outVector;
			}
		}
	}
}
