/*
 * Shows enablingItem if the inventory holds the needed item at Start. After that it only switches
 * it on, when that item is picked.
 */
using UnityEngine;

public class OpenBoatExit : MonoBehaviour {
	public GameObject enablingItem;
	public ItemsPicker inventory;
	public string necesaryItem = "helmet";

	void Start() {
		enablingItem.SetActive(inventory.HasItemNamed (necesaryItem));
		inventory.OnItemPicked += ItemWasPicked;
	}

	void OnDestroy() {
		inventory.OnItemPicked -= ItemWasPicked;
	}

	void ItemWasPicked (string itemName) {
		if (itemName == necesaryItem) {
			enablingItem.SetActive(true);
		}
	}
}
