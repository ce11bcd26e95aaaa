using UnityEngine;

public class ItemSelector : MonoBehaviour 
{
	protected GameObject selectedItem;
	public GameObject[] items;
	
	
	/// <summary>
	/// Init properties and references
	/// </summary>
	protected virtual void Awake()
	{
	}
	/// <summary>
	/// Updates visual state and subscribes to notifications
	/// </summary>
	protected virtual void Start () 
	{
	}
	/// <summary>
	/// Subscribes to events
	/// </summary>
	protected virtual void OnEnable()
	{
	}
	/// <summary>
	/// Unsubscribes to events
	/// </summary>
	protected virtual void OnDisable()
	{
	}
	
	/// <summary>
	/// Determines whether this instance can highlight the specified item.
	/// </summary>
	/// <returns><c>true</c> if this instance can highlight the specified item; otherwise, <c>false</c>.</returns>
	protected virtual bool CanHighlight(GameObject item)
	{
		// Every item may be highlighted by default, and subclasses override this to exclude items.
		return true;
	}
	/// <summary>
	/// Raised when resuming a selectable item
	/// </summary>
	/// <param name="item"></param>
	public virtual void OnItemSelected(GameObject item)
	{
		// This only remembers the item. Overrides keep selectedItem current only if they call this
		// base.
		selectedItem = item;
	}
}
