using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// Loading screen message
/// </summary>
public class LoaderMessage : MonoBehaviour 
{
	/// <summary>
	/// Translation service
	/// </summary>
	public TranslationProvider textProvider;
	
	/// <summary>
	/// Readable text
	/// </summary>
	public TextMeshProUGUI text;
	/// <summary>
	/// Message shown when moving forward
	/// </summary>
	public string descendingKey= "descending";
	/// <summary>
	/// Message shown when moving backwards
	/// </summary>
	public string ascendingKey = "loading";
	
	public string buyGame	   = "buythefullgame";

	void Start () 
	{
		// When the basic levels are not enabled, the purchase message goes on its own line before
		// the loading text.
		bool areEnabled = LevelAvailable.Instance.AreBasicLevelsEnabled();
		string messageShop  = areEnabled ? string.Empty : textProvider[buyGame] + "\n";
		// Loader message refers to the second level
		text.text = messageShop + textProvider[SceneSequencer.descending ? descendingKey : ascendingKey];
	}
}
