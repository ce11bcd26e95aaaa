using PA;
using UnityEngine;

/// <summary>
/// Keeps an object placed on a path by distance or by fraction; both forms are kept in step and
/// mirrored into serialized fields for the inspector.
/// </summary>
[ExecuteInEditMode]
public class ObjectOnPath : MonoBehaviour
{
    // you can set the path component in the editor or via code
    // same goes for the other variables
    public PAPath path;
    
    // set to true if you want the object to be oriented to the direction of the path
    public bool orientToPath;        
    
    // set to true if you want the object to bank into turns
    public bool bank;
    
    // value used to determine how much banking is applied
    // useful in the 0-0.3 range when the object is moving on a round path
    public float bankValue;
    
    // how smooth the banking should be? 
    // use small numbers when the object is close to the path and vice versa
    public float bankSmoothing;

    [SerializeField]
    public float positionOnPath {
        get {
            return mPositionOnPath;
        }
        set {
            mPositionOnPath = value;
            // Serialized copies let Start and Update spot inspector edits by comparing them with
            // the private values.
            PositionOnPath = value;
            
            if (path!=null) {
                // Divides by pathLength; a path of zero length yields infinity or NaN, and with no
                // path the fraction is not updated at all.
                mNormalizedPositionOnPath = mPositionOnPath/ path.pathLength;
                NormalizedPositionOnPath = mNormalizedPositionOnPath;
                SetPositionOnPath();
            }
        }
    }

    [SerializeField]
    public float normalizedPositionOnPath
    {
        get
        {
            return mNormalizedPositionOnPath;
        }
        set
        {
            mNormalizedPositionOnPath = value;
            NormalizedPositionOnPath = value;

            if (path != null)
            {
                mPositionOnPath = mNormalizedPositionOnPath* path.pathLength;
                PositionOnPath = mPositionOnPath;
                SetPositionOnPath();
            }
        }
    }

    Transform cachedTransform;
    float mPositionOnPath;
    [SerializeField]float PositionOnPath;

    float mNormalizedPositionOnPath;
    [SerializeField]float NormalizedPositionOnPath;

    void Awake() {
        if (cachedTransform == null) {
            cachedTransform = transform;
        }
    }    
    
    void Start() {
        // don't do anything in the editor, or before a path is assigned
        if (Application.isPlaying && path != null) {
            // Runs the fraction check before the distance check, so if both changed the fraction
            // wins and the distance is then derived from it.
            if (NormalizedPositionOnPath!=mNormalizedPositionOnPath) {
                normalizedPositionOnPath = NormalizedPositionOnPath;
                positionOnPath = normalizedPositionOnPath*path.pathLength;
                PositionOnPath = positionOnPath;
            }
            
            if (PositionOnPath!=mPositionOnPath) {
                positionOnPath = PositionOnPath;
                normalizedPositionOnPath = PositionOnPath/path.pathLength;
                NormalizedPositionOnPath = normalizedPositionOnPath;
            }
            
            SetPositionOnPath();    
        }
    }
    
    void Update() {
        if (path == null) {
            return;         
        }
    
        // A path rebuild only moves the object; inspector edits are picked up only when not
        // playing.
        if (path.pathNeedsUpdating) {
            SetPositionOnPath();
        
        } else if (!Application.isPlaying) {
            // editor only behaviour
            if (NormalizedPositionOnPath!=mNormalizedPositionOnPath) {
                normalizedPositionOnPath = NormalizedPositionOnPath;
                positionOnPath = normalizedPositionOnPath*path.pathLength;
                PositionOnPath = positionOnPath;
            }
            
            if (PositionOnPath!=mPositionOnPath) {
                positionOnPath = PositionOnPath;
                normalizedPositionOnPath = PositionOnPath/path.pathLength;
                NormalizedPositionOnPath = normalizedPositionOnPath;
            }
            
            SetPositionOnPath();
        }    
    }

    public delegate void PositionChangeDelegate();

    public PositionChangeDelegate onPositionChange;

    public void SetPositionOnPath() {       
        if (enabled == false) return;
        
        if (path == null || cachedTransform == null) {
            return;
        }   
    
        PAPath.PAPathPoint point = path.CalculatePathPoint(mNormalizedPositionOnPath);
        
        // Leaves the position alone when the path returns a NaN point.
        if (point.position.x.ToString()!="NaN")
            cachedTransform.position = point.position;
    
        if (orientToPath && point.direction!=Vector3.zero) {
            // Banking needs all three settings; a zero value or zero smoothing falls back to plain
            // look-at with world up.
            if (!bank || bankValue==0 || bankSmoothing==0) {
                cachedTransform.rotation = Quaternion.LookRotation(point.direction, Vector3.up);
            } else {
                // Samples ahead and behind by bankSmoothing, wrapping around both ends of the
                // path.
                Vector3 point1 = path.CalculatePathPoint(Mathf.Repeat(mNormalizedPositionOnPath - bankSmoothing, 1)).position;
                Vector3 point2 = path.CalculatePathPoint(Mathf.Repeat(mNormalizedPositionOnPath + bankSmoothing, 1)).position;
                
                // The midpoint of the two neighbours sits toward the inside of a curve, so its
                // offset from the current point leans the up vector into the turn, more on tighter
                // curves.
                Vector3 bankDirection = Vector3.Lerp(point1, point2, 0.5F);
                bankDirection = bankDirection - point.position;
                float bankMagnitude = bankDirection.magnitude;

                if (point.direction!=Vector3.zero)
                    cachedTransform.rotation = Quaternion.LookRotation(point.direction, Vector3.Lerp(Vector3.up, bankDirection, bankValue*bankMagnitude));
            }
        }
        
        if (onPositionChange!=null) {
            onPositionChange();
        }
    }
}
