/*
 * Searches a GameObject and then each ancestor in turn for a component of type T, returning the
 * first found, or null for a null object or when none has one.
 */
using UnityEngine;

public class PAPathUtilities : MonoBehaviour {

    public static T GetComponentInParents<T>(GameObject child) where T: Component
    {
        
        if (child == null)
        {
            return null;
        }
        
        T component = child.GetComponent<T>();

        if (component == null)
        {
            for (Transform t = child.transform.parent; t != null && component == null; t = t.parent)
            {
                component = t.gameObject.GetComponent<T>();
            }
        }
        return component;
    }
}
