/*
 * Applies each tint change to the Image on this object, fetched once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorChanger : ColorChanger
{
	private Image img;
	void Awake()
	{
		img = GetComponent<Image>();
	}
	protected override void OnColorChanged (Color color)
	{
		img.color = color;
	}
}
