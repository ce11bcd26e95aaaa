/*
 * A player touching this collider restarts the level through GameManager.BroadcastRestart.
 */
using UnityEngine;

public class Floor : MonoBehaviour 
{
	void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.CompareTag ("Player")) {
			GameManager.Instance.BroadcastRestart ();
		}
	}
}
