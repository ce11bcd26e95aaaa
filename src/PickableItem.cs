/*
 * Lets a Player-tagged collider pick up this item by entering its trigger. The item's visual, if
 * one is set, first slides to just above the player over 0.3 seconds. The player object is then
 * sent a PickItem message with itemName, and this object deactivates.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PickableItem : MonoBehaviour
{
	public bool startsDisabled;
	public GameObject pickableObject;

	public string itemName = string.Empty;


	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			if (pickableObject != null)
			{
				// Turned off before the tween so that another trigger contact during the slide
				// cannot start a second pickup.
				GetComponent<Collider>().enabled = false;
				DOTween.To(() => pickableObject.transform.position,
						   (Vector3 x) => pickableObject.transform.position = x,
						   other.transform.position + other.transform.up * 0.5f,
						   0.3f)
						   .OnComplete(() => PickItem(other.gameObject));
			}
			else
			{
				PickItem(other.gameObject);
			}
		}
	}

	private void Start()
	{
		Restart();
	}

	void Restart()
	{
		// Items marked startsDisabled are deactivated, and the collider turned off by a pickup is
		// turned back on.
		gameObject.SetActive(!startsDisabled);
		GetComponent<Collider>().enabled = true;
	}

	void PickItem(GameObject picker)
	{
		picker.SendMessage("PickItem", itemName);
		gameObject.SetActive(false);
	}
}
