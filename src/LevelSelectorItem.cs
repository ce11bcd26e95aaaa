using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Item associated to a level on the level selection, with proper highlight
/// </summary>
public class LevelSelectorItem : MonoBehaviour 
{
	/// <summary>
	/// Level name used for serialization purposes
	/// </summary>
	public string levelName;
	/// <summary>
	/// Level index in Unity's scenes
	/// </summary>
	[SerializeField]
	private int levelIndex;
	/// <summary>
	/// Gets the level index.
	/// </summary>
	/// <value>
	/// The level index.
	/// </value>
	public int LevelIndex
	{
		get
		{
			// The value is read-only here and set in the Inspector through the serialized field.
			return levelIndex;
		}
	}
	/// <summary>
	/// Score icon
	/// </summary>
	public Image scoreImage;
	
	/// <summary>
	/// Sprite for highlighting if enabled
	/// </summary>
	public Sprite enabledSprite;
	/// <summary>
	/// Sprite for highlighting if disabled
	/// </summary>
	public Sprite disabledSprite;
	
	/// <summary>
	/// Associated image button
	/// </summary>
	private Image image;
	/// <summary>
	/// Input collider
	/// </summary>
	private Collider col;

	/// <summary>
	/// Init collider and image button
	/// </summary>
	void Awake()
	{
		// EnableLevel needs both components, so it must not run before Awake.
		col = GetComponent<Collider>();
		image = GetComponent<Image>();
	}
	/// <summary>
	/// Enables/Disables the level, swapping its sprite accordingly
	/// </summary>
	/// <param name="enable"></param>
	public void EnableLevel(bool enable)
	{
		// A disabled level stays visible with the disabled sprite, but its collider stops taking
		// input.
		col.enabled = enable;
		image.sprite = enable ? enabledSprite : disabledSprite;
	}
}
