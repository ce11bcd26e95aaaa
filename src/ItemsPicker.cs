/*
 * Tracks pickable items by name, each tied to an entity whose active state means the item is held.
 * PickItem notifies subscribers if there are any and otherwise activates the entity itself, and
 * Restart deactivates every entity.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemsPicker : MonoBehaviour 
{
	[System.Serializable]
	public struct Item {
		public string name;
		public GameObject entity;
	}

	public Item[] items;

	Dictionary<string,GameObject> itemsDictionary;

	public delegate void ItemPickedDelegate(string arg);
	public ItemPickedDelegate OnItemPicked;

	void Awake()
	{
		itemsDictionary = new Dictionary<string, GameObject> (items.Length);
		foreach (Item i in items) {
			// A duplicate item name makes Dictionary.Add throw here in Awake.
			itemsDictionary.Add(i.name, i.entity);
		}
	}

	public bool HasItemNamed(string itemName)
	{
		if (itemsDictionary.ContainsKey (itemName)) {
			// An unknown name counts as not held.
			return itemsDictionary[itemName].activeSelf;
		}
		return false;
	}

	public void PickItem(string itemName)
	{
		if (itemsDictionary.ContainsKey (itemName)) {
			if(OnItemPicked!=null){
				OnItemPicked(itemName);
			} else {
				itemsDictionary[itemName].SetActive(true);
			}
		}
	}

	void Restart()
	{
		foreach (System.Collections.Generic.KeyValuePair<string,GameObject> entry in itemsDictionary) {
			if(entry.Value != null){
				entry.Value.SetActive(false);
			}
		}
	}
}
