/*
 * Moves a harpoon along a path using the TravelAlongPath on the same object. Fire sets the travel
 * speed and shows the pickable item, and reaching the path end stops travel. RestartPosition
 * re-enables the traveler at speed 0 and plays it. AttachRecursive stops the harpoon and sticks it
 * to the nearest transform under root.
 */
using UnityEngine;
using PA;

public class Harpoon : MonoBehaviour 
{
    private TravelAlongPath traveler;
    public PickableItem pickable;

    void Awake()
    {
        traveler = this.GetComponent<TravelAlongPath>();
    }

    void OnEnable()
    {
        traveler.onReachedEnd += HarpoonEndReached;
    }

    void OnDisable()
    {
        traveler.onReachedEnd -= HarpoonEndReached;
    }

    public void RestartPosition()
    {
        traveler.speed = 0;
        traveler.enabled = true;
        traveler.Play();

    }

    public void Fire(float force)
    {
        traveler.speed = force;
        traveler.enabled = true;
        pickable.gameObject.SetActive(true);
    }

    private void HarpoonEndReached()
    {
        traveler.enabled = false;
    }

    public void AttachRecursive(Transform root)
    {
        traveler.enabled = false;
        float minDist = float.PositiveInfinity;
        float dist = 0;
        Transform closest = null;
        // GetComponentsInChildren includes root itself, so there is always a candidate, and root
        // wins when nothing below it is nearer.
        foreach (Transform transform in root.transform.GetComponentsInChildren<Transform>())
        {
            dist = Vector3.Distance(transform.position, this.transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                closest = transform;
            }
        }
        this.transform.parent = closest;
        pickable.gameObject.SetActive(false);
    }
}
