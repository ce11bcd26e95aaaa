using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Instructions panel to look is micrphone has earphones attached and enable automatic breath if so
/// </summary>
public class EarphonesInstructionsPanel : InstructionsPanel
{
	/// <summary>
	/// Linked microphone
	/// </summary>
	public MicrophoneLinker microphone;
	
	/// <summary>
	/// Translation service
	/// </summary>
	public TranslationProvider textProvider;
	
	/// <summary>
	/// On-screen earphones message
	/// </summary>
	public TextMeshProUGUI earphonesMessage;
	
	/// <summary>
	/// On-screen breath toggle message
	/// </summary>
	public TextMeshProUGUI breatherMessage;
	
	/// <summary>
	/// Translation key for success finding microphones
	/// </summary>
	public string earphonesDetectedMessageKey	 = "earphones_found";
	
	/// <summary>
	/// Translation key for failed microphone detection
	/// </summary>
	public string earphonesNotDetectedMessageKey = "earphones_lost";
	
	/// <summary>
	/// Language key for automatic breath mode ON message
	/// </summary>
	public string autombreathONMessageKey = "earphones_autoON";
	
	/// <summary>
	/// Language key for automatic breath mode OFF message
	/// </summary>
	public string autombreathOFFMessageKey = "earphones_autoOFF";
	protected override void OnEnable()
	{
		base.OnEnable();
		// Subscribe to vents
		AutomaticBreath.OnAutomaticChanged += UpdateBreatherButton;
		microphone.OnHeadphonesFound +=	microphone_OnHeadphonesFound;
		microphone.OnHeadphonesLost  +=	microphone_OnHeadphonesLost;
		// Show the current headphone state without waiting for an event. The handlers do nothing
		// until the panel is active.
		if(microphone.HeadphonesFound)
			microphone_OnHeadphonesFound();
		else
			microphone_OnHeadphonesLost();
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		// Undo subscription
		AutomaticBreath.OnAutomaticChanged -= UpdateBreatherButton;
		microphone.OnHeadphonesFound -=	microphone_OnHeadphonesFound;
		microphone.OnHeadphonesLost -=	microphone_OnHeadphonesLost;
	}
	/// <summary>
	/// Found headphones turn automatic breathing off, and lost headphones turn it back on.
	/// </summary>
	private void microphone_OnHeadphonesFound()
	{
		if(!panelActive) return;
		earphonesMessage.text = textProvider[earphonesDetectedMessageKey];
		AutomaticBreath.Automatic = false;
	}
	
	private void microphone_OnHeadphonesLost()
	{
		if(!panelActive) return;
		earphonesMessage.text = textProvider[earphonesNotDetectedMessageKey];
		AutomaticBreath.Automatic = true;
	}
	public override void PrepareShowPanel (bool prepare)
	{
		// The base call comes first because it sets panelActive, which the handler calls below
		// depend on.
		base.PrepareShowPanel(prepare);
		// Start any detection
		microphone.continuousDetection = prepare;
		// If hiding, do not update UI
		if(prepare)
		{
			// Automatic breathing is set from the headphone state every time the panel is shown,
			// overriding any earlier toggle.
			AutomaticBreath.Automatic = !microphone.HeadphonesFound;
			UpdateBreatherButton(AutomaticBreath.Automatic);
			// Update visible message and button with last headphones status
			if(microphone.HeadphonesFound)
				microphone_OnHeadphonesFound();
			else
				microphone_OnHeadphonesLost();
		}
	}
	
	/// <summary>
	/// Toggles the breather
	/// </summary>
	public void ToggleBreather()
	{
		// The button text follows through the OnAutomaticChanged subscription, not from here.
		AutomaticBreath.Automatic = !AutomaticBreath.Automatic;
	}
	private void UpdateBreatherButton(bool automatic)
	{
		if(!panelActive) return;
		// Change text according to auto mode
		breatherMessage.text = textProvider[automatic ? autombreathONMessageKey : autombreathOFFMessageKey];
	}
}
