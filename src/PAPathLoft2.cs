/*
 * Builds a loft mesh whose rings are shaped by curves: the shape is moved along the path, twisted
 * by the twist curve, scaled by the width curve and tinted from the color gradient before its
 * control points become vertices. The path and shape live in serialized fields whose setters
 * unregister Loft from the old object and call Setup. Setup registers Loft on both once both are
 * set, then finds or creates the mesh components.
 */
using PA;
using UnityEngine;

[ExecuteInEditMode]
public class PAPathLoft2 : MonoBehaviour {	
	
	[SerializeField][HideInInspector]
	private PAPath m_Path;
	
	[SerializeField][HideInInspector]
	private PAWaypointPath m_Shape;
	
	public int divisions;
	
	public float endPoint = 1;
	
	public float startPoint = 0;
	
	
	// generated vars
	private Vector3[] verts;
	private Vector2[] uvs;
	private Color[] colors;
	private int[] tris;
	private Mesh loftMesh;
	private MeshFilter meshFilter;
	
	
	// uv behaviour	
	public bool invertFaces;
	
	public enum UVMode {
		Normalized = 0,
		NormalizedCropped = 1,
		Face = 2,
		Aspect = 3
	}
	
	public UVMode uvMode = UVMode.Normalized;

	public bool normalizeUV = true;
	public bool xOrientatedUVs = false;
	
	// shape generator
	public AnimationCurve width = AnimationCurve.Linear(0, 1, 1, 1);
	public AnimationCurve twist = AnimationCurve.Linear(0, 0, 1, 360);
	public Gradient color;
	
	public PAPath path {
		get {
			return m_Path;
		} set {
			// Assigning the same object is ignored; assigning null unregisters from the old path
			// and leaves the field empty.
			if (m_Path!=value) {
				if (m_Path!=null) {
					m_Path.RemoveUpdateDelegate(Loft);
					m_Path = null;
				}
				
				if (value != null) {
					m_Path = value;
					Setup();	
				}
			}
		}
	}
	
	public PAWaypointPath shape {
		get {
			return m_Shape;
		} set {
			if (m_Shape!=value) {
				if (m_Shape!=null) {
					m_Shape.RemoveUpdateDelegate(Loft);
					m_Shape = null;
				}
				
				if (value != null) {
					m_Shape = value;
					Setup();	
				}
			}
		}
	}
	
	void Start () {
		Setup();
	}
	
	void OnEnable() {
		Setup();
	}

	/// <summary>
	/// Going through the setters with null unregisters Loft from both objects.
	/// </summary>
	void OnDestroy() {
		path = null;
		shape = null;
	}
	
	void Setup () {
		if (path && shape) {
			path.AddUpdateDelegate(Loft);
			shape.AddUpdateDelegate(Loft);	
		}
		FindRenderingComponents();
	}
	
	
	void FindRenderingComponents() {
		meshFilter = gameObject.GetComponent<MeshFilter>();
        
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        
        // Only this loft's own mesh is taken over; an asset mesh or a duplicate's mesh is left alone.
        if (loftMesh==null && meshFilter.sharedMesh!=null && meshFilter.sharedMesh.name==gameObject.name + "_Loft") {
            loftMesh = meshFilter.sharedMesh;
        }
        
        if (loftMesh == null) {
            loftMesh = new Mesh();
        }
	}
	
	void OnDrawGizmos() {}
	
	public void Loft() {
		if (!shape || !path) {
			return;
		}
		
		// Without a filter, Setup finds or creates one before the mesh is assigned to it.
		if (!meshFilter) {
			Setup();
		}
		
		// setup general vars
		int requiredDivisions = Mathf.Max(2, divisions+2); // the actual points generated always have 2 more divisions to aid with computation
		
		// With 4 control points and divisions 3, requiredDivisions is 5 and 20 vertices are
		// needed; divisions below 0 still give 2 rings.
		int verts_count = (shape.controlPoints.Count) * (requiredDivisions);
		
		// regenerate arrays if necesary
		if (verts==null || verts.Length!=verts_count) {
			verts = new Vector3[verts_count];
			uvs = new Vector2[verts_count];
		
			colors = new Color[verts_count];
				
			// Each adjacent ring pair needs 6 indices per adjacent control-point pair, plus the
			// control-point count times 6 when the shape loops; 4 points and 5 rings give 3 * 6 *
			// 4 = 72.
			tris = new int[ (shape.controlPoints.Count-1) * 6 * (requiredDivisions-1) + (shape.loopPath?shape.controlPoints.Count*6:0) ];
		}
		
		// save current shape transform
		Vector3 shapePosition = shape.transform.position;
        Quaternion shapeRotation = shape.transform.rotation;
		Vector3 shapeScale = shape.transform.localScale;
		
		// cycle throug shape generator
		for (int i = 0; i<requiredDivisions; i++) {
			// t runs from startPoint to endPoint inclusive; with 5 rings over 0 to 1 it takes 0,
			// 0.25, 0.5, 0.75 and 1.
			float t = (float)i/(requiredDivisions-1)*(endPoint-startPoint) + startPoint;
			
			// The twist curve is in degrees, so the default curve ending at 360 makes one full turn.
			float twistVal = twist.Evaluate(t);
			
			// generate one point			
            PAPath.PAPathPoint point = path.CalculatePathPoint(t);
            shape.transform.position = point.position;
			
            // A zero direction gives no valid look rotation, so the rotation left from the
            // previous ring is kept.
            if (point.direction!=Vector3.zero)
            	shape.transform.rotation = Quaternion.LookRotation(point.direction, Vector3.up);
			
			// rotate aroung point.direction
			shape.transform.Rotate(Vector3.forward, twistVal, Space.Self);
			
			// scale it
			shape.transform.localScale = shapeScale*width.Evaluate(t);
			
			// color it
			Color newColor = color.Evaluate(t);
            // uv restarts each ring; uv.x then accumulates the shape's length fraction per control
            // point, and in Face mode uv.y stays 0.
            Vector2 uv = new Vector2(0, 0);

            for (int z = 0; z < shape.controlPoints.Count; z++)
            {
				int pointIndex = (i*shape.controlPoints.Count)+z;
				
                // On a looped shape the last control point takes the first one's position, so the
                // ring closes on a duplicate vertex that carries its own uv.x.
                Vector3 vpoint = shape.controlPointsObjects[z==(shape.controlPoints.Count-1) && shape.loopPath?0:z].transform.position;
                
                if (pointIndex >= verts.Length) {
                    Debug.Log(pointIndex+" "+verts.Length);
                }
				verts[pointIndex] = path.transform.InverseTransformPoint(vpoint);

                // generate uvs aswell
                if (z > 0)
                {
                    uv.x += shape.curveLengths[z - 1] / shape.pathLength;
                }

                if (uvMode == UVMode.Normalized) {
                    uv.y = t;
                } else if (uvMode == UVMode.NormalizedCropped) {
					// Divides by count minus 1, as t does, so the last ring ends at 1.
					uv.y = (float)i/(requiredDivisions-1);
				} else if (uvMode == UVMode.Aspect) {
					// Aspect scales v by path distance over the shape's length: path length 20, 5
					// rings and shape length 2 give 2 at ring 1.
					uv.y = (i*(path.pathLength/requiredDivisions))/shape.pathLength;
				}
				
				// should we inverse the UVs?
				if (!xOrientatedUVs) {
					uvs[pointIndex] = uv;
				} else {
					uvs[pointIndex].x = uv.y;
					uvs[pointIndex].y = uv.x;
				}
                colors[pointIndex] = newColor;
            }
        }
		
		// restore shape
		shape.transform.position = shapePosition;
        shape.transform.rotation = shapeRotation;   
		shape.transform.localScale = shapeScale;
    
		// generate triangles
		int betweenDivision = 0;
		
			// With 4 control points, division 0 and controlPoint 0, the default triangles are (1,
			// 0, 4) and (4, 5, 1); invertFaces swaps the first two of each, giving (0, 1, 4) and
			// (5, 4, 1).
			for (int division = 0; division<requiredDivisions-1; division++) {
				for (int controlPoint = 0; controlPoint<shape.controlPoints.Count-1; controlPoint++) {
					tris[betweenDivision+(invertFaces?0:1)] = division*shape.controlPoints.Count+controlPoint;
					tris[betweenDivision+(invertFaces?1:0)] = division*shape.controlPoints.Count+controlPoint+1;
					tris[betweenDivision+2] = division*shape.controlPoints.Count+controlPoint+shape.controlPoints.Count;

					tris[betweenDivision+(invertFaces?4:3)] = division*shape.controlPoints.Count+controlPoint+shape.controlPoints.Count;
					tris[betweenDivision+(invertFaces?3:4)] = division*shape.controlPoints.Count+controlPoint+shape.controlPoints.Count+1;
					tris[betweenDivision+5] = division*shape.controlPoints.Count+controlPoint+1;
					
					betweenDivision+=6;
				}
			}
		
		// Clearing first drops the old triangles, so assigning a smaller vertex array is accepted.
		loftMesh.Clear();
        loftMesh.vertices = verts;
        loftMesh.colors = colors;
        loftMesh.uv = uvs;
        loftMesh.triangles = tris;
    
        loftMesh.RecalculateNormals();
        
        // FindRenderingComponents recognizes the mesh by this name on later runs.
        loftMesh.name = gameObject.name + "_Loft";                          
        
        meshFilter = GetComponent<MeshFilter>();
        meshFilter.sharedMesh = loftMesh;
	}
}
