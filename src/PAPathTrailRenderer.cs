/*
 * Draws a trail along a path-following object's path by driving a PAPathLoft on the same
 * GameObject, hidden from the inspector. Each update copies the path, shape and density into it
 * and sets its loft window from the object's position. Edit mode updates in Update, play mode in
 * LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PAPathTrailRenderer : MonoBehaviour
{
    private PAPathLoft loft;
    
    // the object on path that's going to have the trail applied
    public ObjectOnPath trailObject;
    
    // used to offset the trail start point
    public float startOffset;
    
    // the shape to use for the trail renderer
    public PAWaypointPath trailShape;
    
    public bool update;
    
    public float distance = -1;
    
    public int polyDensity = 10;
    
    void UpdateLoftComponent() {
        loft = GetComponent<PAPathLoft>();
        
        if (loft == null) {
            loft = gameObject.AddComponent<PAPathLoft>();
        }
        
        loft.hideFlags = HideFlags.HideInInspector;
        
        loft.loftingPath = trailObject.path;
        
        loft.loftShape = trailShape;
        
        loft.numberOfPoints = polyDensity;
        
        // Only position is copied, so the loft's path-local vertices line up only while this
        // object's rotation and scale also match the path's.
        transform.position = trailObject.path.transform.position;
    }
    
    void Update()
    {
        if (!Application.isPlaying) {
            UpdateLoftTrail();
            update = false;
        }
    }
    
    /// <summary>
    /// LateUpdate runs after every Update, so in play mode the window follows where the object
    /// moved this frame.
    /// </summary>
    void LateUpdate() {
        if (Application.isPlaying) {
            UpdateLoftTrail();
        }
    }
    
    void UpdateLoftTrail() {
        if (!EverythingIsSetUpCorrectly())
            return;

        UpdateLoftComponent();
        
        // The window start is the object's normalized position shifted by startOffset converted to
        // path units, clamped to 0..1; the end adds distance the same way and is clamped again.
        loft.startPoint = Mathf.Clamp01(trailObject.normalizedPositionOnPath+trailObject.path.WorldPathPositionToNormalizedPathPosition(startOffset));
        
        loft.endPoint = Mathf.Clamp01(loft.startPoint + trailObject.path.WorldPathPositionToNormalizedPathPosition(distance));
    }
    
    bool EverythingIsSetUpCorrectly() {
        if (trailObject == null)
            return false;
            
        // Sharing one GameObject is refused, and the component disables itself so the warning is
        // logged once.
        if (trailObject.gameObject == gameObject) {
            Debug.LogWarning("the trail render object cannot be the same as the object on path");
            enabled = false;
            return false;
        }
        
        if (trailShape == null)
            return false;
            
        if (loft == null)
            UpdateLoftComponent();
        
        if (loft == null)
            return false;
        
        return true;
    }
}
