/*
 * Reports the player entering and leaving this zone through both C# delegates and UnityEvents.
 * Player-tagged colliders are counted, so enter fires only for the first one inside and exit only
 * when the last one leaves. At start, listeners receive an exit notification.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerTriggerZone : MonoBehaviour 
{
	public delegate void PlayerTriggerZoneDelegate(PlayerTriggerZone trigger);
	public PlayerTriggerZoneDelegate OnPlayerEnter;
	public PlayerTriggerZoneDelegate OnPlayerExit;

	public UnityEvent OnPlayerEnterEvent;
	public UnityEvent OnPlayerExitEvent;

	int enteredCount;

	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag("Player"))
		{
			// Counting stops a player with several tagged colliders from firing enter more than
			// once.
			enteredCount++;
			if (enteredCount == 1)
			{
				if (OnPlayerEnter != null)
				{
					OnPlayerEnter(this);
				}
				if (OnPlayerEnterEvent != null)
					OnPlayerEnterEvent.Invoke ();
			}
		}
	}

	void OnTriggerExit(Collider col)
	{
		if (col.CompareTag("Player"))
		{
			enteredCount--;
			if (enteredCount == 0)
			{
				if (OnPlayerExit != null)
				{
					OnPlayerExit(this);
				}
				if (OnPlayerExitEvent != null)
					OnPlayerExitEvent.Invoke ();
			}
		}
	}

	void Start()
	{
		Restart ();
	}

	void Restart()
	{
		// Sends the exit notifications without changing enteredCount.
		if (OnPlayerExit != null) {
			OnPlayerExit (this);
		}
		if (OnPlayerExitEvent != null)
			OnPlayerExitEvent.Invoke ();
	}
}
