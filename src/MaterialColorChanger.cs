using UnityEngine;

public class MaterialColorChanger : ColorChanger
{
	public Material mat;
	public string colorPropertyName			= "_Color";
	
	protected override void OnColorChanged (Color color)
	{
		// Every renderer using this same Material object shows the change.
		mat.SetColor(colorPropertyName, color);
	}
}
