/*
 * A player entering this trigger finishes the level through GameManager.BroadcastFinish.
 */
using UnityEngine;

public class Exit : MonoBehaviour 
{
	void OnTriggerEnter (Collider other)
	{
		if (other.CompareTag ("Player")) {
			GameManager.Instance.BroadcastFinish();
		}
	}
}
