using UnityEngine;

public class PAPathUtilities : MonoBehaviour {

    /// <summary>
    /// Checks the object itself first, then each ancestor upward, returning the nearest match or
    /// null.
    /// </summary>
    public static T GetComponentInParents<T>(GameObject child) where T: Component
    {
        
        if (child == null)
        {
            return null;
        }
        
        T componentType = child.GetComponent<T>();

        if (componentType == null)
        {
            for (Transform t = child.transform.parent; t != null && componentType == null; t = t.parent)
            {
                componentType = t.gameObject.GetComponent<T>();
            }
        }
        return componentType;
    }
}
