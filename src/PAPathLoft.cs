/*
 * Builds a mesh by sweeping the control points of a waypoint shape along a path. Loft moves the
 * shape's transform to evenly spaced samples between startPoint and endPoint and reads each
 * control point's world position into a ring of vertices. It then stitches consecutive rings into
 * quads and hands the mesh to this object's MeshFilter. The shape transform is borrowed during the
 * sweep and restored afterwards. Rebuilds come from Update, when the window or the loft flag
 * changes or either path reports it needs updating, and from the update delegates registered on
 * both paths.
 */
using PA;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PAPathLoft : MonoBehaviour
{
    public PAWaypointPath loftShape;
    public PAPath loftingPath;
    
    // end point around the lofting path
    public float endPoint = 1;
    
    // start point around the lofting path
    public float startPoint=0;
        
    // number of points in the mesh
    public int numberOfPoints = 10;
    
    // if this is on, the faces will be twisted
    public bool invertFaces;
    
    private Mesh resultMesh;    
    private MeshFilter meshFilter;
    
    private float mEndPoint = 1;
    private float mStartPioint = 0;
    
    public bool useNormalizedUVCoords=true;
    public bool useXOrientedUVs=true;

    public bool useBanking = false;

    public float bankValue;
        
    // this is not recommended because the mesh will be re-generated every frame if used
    // better, add this script as a component in editor and disable updates.
    // NOT OPTIMIZED!
    public bool loft;
    
    // used to register for updates
    // NOT OPTIMIZED!
    public bool registerForUpdates;
    
    private Vector3[] verts;
    
    private Vector2[] uvs;
    
    public bool displayVerticesOnCurve;
        
    public bool displayUVCoords;

    public bool freezeMesh;

    public float minAngle;
    
    
    // needs to be used in combination with queueUpdate, because this is
    // the only way to detect changes in a polyline component.
    bool loftNeedsUpdating {
        // Reading this property has side effects: it stores the current window and clears loft, so
        // it reports true once per change.
        get {
            if (mEndPoint == endPoint && mStartPioint == startPoint && loft==false) {
                return false;
            }
            mEndPoint = endPoint;
            mStartPioint = startPoint;
            loft = false;
            return true;
        }
    }

    void Update()
    {
        // loftNeedsUpdating is tested first so its cached window is refreshed on every call, even
        // when a path also reports a change.
        if (loftNeedsUpdating || ((loftShape && loftShape.pathNeedsUpdating) || (loftingPath && loftingPath.pathNeedsUpdating)) ) {
            loft = false;
            Loft(loftShape, loftingPath, startPoint, endPoint, bankValue, true);
        }
        
        // registerForUpdates acts as a one-shot switch: it is cleared before the delegates are
        // added.
        if (registerForUpdates) {
            registerForUpdates = false;
            SetupDelegates();
        }    
    }
    
    bool SetupDelegates() {
        if (loftShape != null && loftingPath != null) {
            loftShape.AddUpdateDelegate(Loft);
            loftingPath.AddUpdateDelegate(Loft);
            return true;
        }
        return false;
    }
    
    void RemoveDelegates() {
        if (loftShape != null && loftingPath != null) {
            loftShape.RemoveUpdateDelegate(Loft);
            loftingPath.RemoveUpdateDelegate(Loft);
        }
    }
    
    void OnDrawGizmos()
    {
        if (verts != null) {
            if (displayVerticesOnCurve) {
                foreach (Vector3 v in verts) {
                    Gizmos.DrawWireSphere(v, 0.005f);
                }
            }
        }
        
        if (uvs!=null) {
            if (displayUVCoords) {
                foreach (Vector2 uv in uvs) {
                    // Points at u = 0 are drawn again at u = 1, marking the seam on both sides of
                    // the unit square drawn below.
                    if (uv.x==0)
                        Gizmos.DrawWireSphere(new Vector3(uv.x+1, uv.y, 0), 0.005f);
                    Gizmos.DrawWireSphere(new Vector3(uv.x, uv.y, 0), 0.005f);
                }
                
                Gizmos.DrawWireCube(new Vector3(0.5f, 0.5f, 0), new Vector3(1,1,0));
            }
        }
    }
    
    void FindRenderingComponents() {
        meshFilter = gameObject.GetComponent<MeshFilter>();
        
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        
        // Only this loft's own mesh is taken over; an asset mesh or a duplicate's mesh is left alone.
        if (resultMesh==null && meshFilter.sharedMesh!=null && meshFilter.sharedMesh.name==gameObject.name + "_Loft") {
            resultMesh = meshFilter.sharedMesh;
        }
        
        if (resultMesh == null) {
            // A fresh mesh is created only when none is held and the filter's mesh is not one this
            // loft named.
            resultMesh = new Mesh();
        }
    }
    
    public void Loft()
    {
        Loft(loftShape, loftingPath, startPoint, endPoint, bankValue, true);
    }
    
    private void Loft(PAWaypointPath shape, PAPath path, float startPoint, float endPoint, float bankValue, bool generateTangents) {
        // numberOfPoints is written back to this saved value on both exits of the method.
        int oldNumberOfPoints = numberOfPoints;
        // No shape or path, no curves, a frozen mesh or fewer than 2 points leaves the old mesh
        // untouched.
        if (!shape || !path || shape.curveCount==0 || path.curveCount==0 || freezeMesh || numberOfPoints<2) {
            numberOfPoints = oldNumberOfPoints;
            return;
        }
        
        FindRenderingComponents();
        
        SetupDelegates();
    
        Vector3 shapePosition = shape.transform.position;
        Quaternion shapeRotation = shape.transform.rotation;
        
        resultMesh.Clear();
        
        // One ring of shape.controlPointsObjects.Count vertices is kept per sample, and samples
        // run from 0 to numberOfPoints inclusive; 4 control points and 10 points need 44 slots.
        // The arrays are reallocated only when that size changes.
        if (verts==null || verts.Length!=(shape.controlPointsObjects.Count*(numberOfPoints+1))) {
            verts = new Vector3[shape.controlPointsObjects.Count*(numberOfPoints+1)];
            uvs = new Vector2[shape.controlPointsObjects.Count*(numberOfPoints+1)];
        }
        
        // add top faces
        int vertexindex = -1;
        int lastIndex = 0;
        for (int x =0; x<=numberOfPoints; x++) {
            // generate one point
            PAPath.PAPathPoint point = path.CalculatePathPoint(((float)x/numberOfPoints)*(endPoint-startPoint)+startPoint, bankValue);
            shape.transform.position = point.position;
            
            if (useBanking == false) {
                shape.transform.rotation = Quaternion.LookRotation(point.direction, path.transform.up);
            } else {
                // With banking, the up vector is halfway between the path's up axis and the
                // point's own up direction.
                shape.transform.rotation = Quaternion.LookRotation(point.direction, Vector3.Lerp(path.transform.up, point.upDirection, 0.5F));
            }
            
            bool acceptedAngle = true;
            
            // Interior samples are dropped when the angle between (next - last accepted) and (next
            // - current) is below minAngle, so nearly straight stretches get fewer rings; the
            // first and last samples are always kept.
            if (x!=0 && x!=numberOfPoints && minAngle>0) {
                // calculate the control angle
                PAPath.PAPathPoint lastpoint = path.CalculatePathPoint((((float)lastIndex)/numberOfPoints)*(endPoint-startPoint)+startPoint, bankValue);
                PAPath.PAPathPoint nextpoint = path.CalculatePathPoint((((float)x+1)/numberOfPoints)*(endPoint-startPoint)+startPoint, bankValue);
                
                float ang = Mathf.Abs(Vector3.Angle(nextpoint.position-lastpoint.position, nextpoint.position-point.position));
                if (ang<minAngle) {
                    acceptedAngle = false;
                } else {
                    lastIndex = x;
                }
            }
            
            if (acceptedAngle) {
                // vertexindex counts accepted rings, so after the loop it is the index of the last
                // ring written.
                vertexindex++;
                
                float uvy = 0;
                for (int z=0; z<shape.controlPointsObjects.Count; z++) {
                    // Vertices are stored in the path's local space, so the mesh lines up when
                    // this object's transform matches the path's.
                    verts[shape.controlPointsObjects.Count*vertexindex+z] = path.transform.InverseTransformPoint(shape.controlPointsObjects[z].transform.position);

                    if (z>0) {
                        // uvy is the shape's running length fraction: curve lengths 1, 2 and 1
                        // with a pathLength of 4 give 0, 0.25, 0.75 and 1.
                        uvy+=shape.curveLengths[z-1]/shape.pathLength;
                    }
                    
                    if (useNormalizedUVCoords) {
                        // Normalized coordinates use the path parameter itself, so v spans
                        // startPoint to endPoint; otherwise v runs from 0 to 1 across the window.
                        uvs[shape.controlPointsObjects.Count*vertexindex+z] = new Vector2(uvy, ((float)x/numberOfPoints)*(endPoint-startPoint)+startPoint);
                    } else {
                        uvs[shape.controlPointsObjects.Count*vertexindex+z] = new Vector2(uvy, (float)x/numberOfPoints);
                    }       
                    
                    // Swaps u and v so the path direction runs along the texture's x axis.
                    if (useXOrientedUVs) {
                        Vector2 newuv = uvs[shape.controlPointsObjects.Count*vertexindex+z];
                        newuv = new Vector2(newuv.y, newuv.x);
                        uvs[shape.controlPointsObjects.Count*vertexindex+z] = newuv;
                    }
                }
            }
        }
            
        // The shape's own placement is restored so the sweep leaves it where it was.
        shape.transform.position = shapePosition;
        shape.transform.rotation = shapeRotation;   
        
        // generate triangles
        int u = shape.controlPointsObjects.Count;
        List<int> triangles = new List<int>();
        // Each pair of consecutive accepted rings y and y + 1 gets one quad per adjacent
        // control-point pair. With u = 4, y = 0 and x = 0, the default triangles are (4, 1, 0) and
        // (5, 1, 4), and invertFaces reverses their winding by swapping the outer indices.
        for (int y = 0; y<vertexindex; y++) {
            for (int x=0; x<u - 1; x++)
            {
                // top faces      
                int[] indexes = new int[3];
                
                indexes[0] = y*u+ x;
                indexes[1] = y*u+1+x;
                indexes[2] = y*u+u+x;
                triangles.Add(indexes[invertFaces?0:2]);        
                triangles.Add(indexes[1]);
                triangles.Add(indexes[invertFaces?2:0]);
                
                indexes[0] = y*u+u+x;
                indexes[1] = y*u+1+x;
                indexes[2] = y*u+u+1+x;
                triangles.Add(indexes[invertFaces?0:2]);        
                triangles.Add(indexes[1]);
                triangles.Add(indexes[invertFaces?2:0]);        
            }
            
            // A looped shape also gets a quad joining its last control point to its first, closing
            // the tube around the seam.
            if (shape.loopPath && y<vertexindex) {
                int[] indexes = new int[3];
                
                indexes[0] = y*u;
                indexes[1] = y*u+u-1;
                indexes[2] = y*u+u;
                
                triangles.Add(indexes[invertFaces?2:0]); 
                triangles.Add(indexes[1]);
                triangles.Add(indexes[invertFaces?0:2]);
                
                indexes[0] = y*u+u+u-1;
                indexes[1] = y*u+u;
                indexes[2] = y*u+u-1;
                triangles.Add(indexes[invertFaces?2:0]); 
                triangles.Add(indexes[1]);
                triangles.Add(indexes[invertFaces?0:2]);
            }
        }

        // strip unused verts
        List<Vector3> v = new List<Vector3>(verts);
        v.RemoveRange(verts.Length-vertexindex, vertexindex);   
        
        List<Vector2> yv = new List<Vector2>(uvs);
        yv.RemoveRange(uvs.Length-vertexindex, vertexindex);
    
        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        resultMesh.vertices = verts;
        resultMesh.uv = uvs;
        resultMesh.triangles = triangles.ToArray();
    
        resultMesh.RecalculateNormals();

        List<Vector4> resultMeshTangents = new List<Vector4>();

        // Every vertex gets the same tangent, the local +y axis with w = 1.
        for (int i = 0; i < verts.Length; i++)
        {

            resultMeshTangents.Add(new Vector4(0, 1, 0, 1));

        }

        resultMesh.tangents = resultMeshTangents.ToArray();
            
        // This name is what FindRenderingComponents looks for when deciding to reuse the filter's
        // mesh.
        resultMesh.name = gameObject.name + "_Loft";                          
        
        meshFilter = GetComponent<MeshFilter>();
        meshFilter.sharedMesh = resultMesh;

        numberOfPoints = oldNumberOfPoints;
    }
}
