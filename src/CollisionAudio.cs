/*
 * Reacts to trigger entries from Player-tagged colliders by reading the entering object's
 * Rigidbody velocity.
 */
using UnityEngine;

public class CollisionAudio : MonoBehaviour {

    public AudioSource audioSource; 

    void OnTriggerEnter(Collider col) {
        if (col.gameObject.CompareTag("Player")) {
            Vector3 relativeVelocity = col.GetComponent<Rigidbody>().velocity;
        }
    }
}
