using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Instruction panel to force the user learn how to breathe
/// </summary>
public class BreathInstructionsPanel : InstructionsPanel
{
	/// <summary>
	/// Progress bar to update when detecting user breathing
	/// </summary>
	public ProgressUpdater breathProgressBar;
	
	/// <summary>
	/// The in-panel breath detector, if any
	/// </summary>
	public BreathDetector breath;
	
	/// <summary>
	/// In-panel breath sensitivity calibrator, if any
	/// </summary>
	public BreathDynamicCalibrator breathCalibrator;
	
	/// <summary>
	/// In-panel oxygen tank, if any 
	/// </summary>
	public OxygenTank tank;
	
	/// <summary>
	/// Translator service
	/// </summary>
	public TranslationProvider textProvider;
	
	/// <summary>
	/// In-panel breath toggle message
	/// </summary>
	public TextMeshProUGUI breatherMessage;
	
	/// <summary>
	/// Language key for automatic breath mode ON message
	/// </summary>
	public string autombreathONMessageKey = "earphones_autoON";
	
	/// <summary>
	/// Language key for automatic breath mode OFF message
	/// </summary>
	public string autombreathOFFMessageKey = "earphones_autoOFF";
	
	/// <summary>
	/// Breath volume factor for considering breath has been detected
	/// </summary>
	public float breathVolumeFactor = 0.5f;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Subscribe to vents
		AutomaticBreath.OnAutomaticChanged 	+= UpdateBreatherButton;
		// The tank stays off until the panel is shown; PrepareShowPanel then turns it on and off
		// with the panel.
		tank.enabled						= false;
		breath.OnAnyBreath					+= BreathDetected;
		breathProgressBar.OnProgressCompeted+= OnBreathCompleted;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		AutomaticBreath.OnAutomaticChanged 	-= UpdateBreatherButton;
		breath.OnAnyBreath					-= BreathDetected;
		breathProgressBar.OnProgressCompeted-= OnBreathCompleted;
	}
	
	/// <summary>
	/// Whether the panel should be shown or not
	/// </summary>
	/// <returns>
	/// <c>true</c> if should show; otherwise, <c>false</c>.
	/// </returns>
	public override bool ShouldShow ()
	{
		// The panel is skipped while automatic breathing is on.
		return !AutomaticBreath.Automatic;
	}
	
	/// <summary>
	/// Prepares to show/hide this panel
	/// </summary>
	/// <param name='prepare'>
	/// Whether to show the panel
	/// </param>
	public override void PrepareShowPanel (bool prepare)
	{
		// The base call must come first because it sets panelActive, and UpdateBreatherButton
		// returns early without it.
		base.PrepareShowPanel(prepare);
		if(prepare)
		{
			UpdateBreatherButton(AutomaticBreath.Automatic);
			//Hides calibration button
			breathCalibrator.enabled = false;
			breathProgressBar.Progress	= 0.0f;
		}
		tank.enabled		= prepare;
	}
	
	/// <summary>
	/// Lets the magnet trigger skip the panel
	/// </summary>
	public void Update()
	{
		// The magnet trigger finishes the panel, but only while it is active.
		if(panelActive && MagnetSensor.Instance.Pressed)
			OnPanelFinished(this);
	}
	
	/// <summary>
	/// A breath counts only when breathy beats the threshold by breathVolumeFactor of its size.
	/// With a threshold of 0.2 and a factor of 0.5 it must pass 0.3. Abs keeps the margin above a
	/// negative threshold too. Each counted event adds 0.01, so 100 of them move the bar from 0 to
	/// 1.
	/// </summary>
	private void BreathDetected(float breathy, float noisy)
	{
		if(!panelActive) return;
		// Whether we consider a breath
		if(breathy > breath.breathThresold + Mathf.Abs(breath.breathThresold * breathVolumeFactor))
		{
			// Increment breath visualization progress
			breathProgressBar.Progress += 0.01f;
		}
	}
	private void OnBreathCompleted()
	{
		if(!panelActive) return;
		// Try to progress
		OnPanelFinished(this);
	}
	/// <summary>
	/// Toggles breather
	/// </summary>
	public void ToggleBreather()
	{
		// Invert breather
		AutomaticBreath.Automatic = !AutomaticBreath.Automatic;
		// If breath is now automatic and panel is active
		if(panelActive && AutomaticBreath.Automatic)
			// Assume as if player has already breathed and continue
			OnPanelFinished(this);
	}
	
	private void UpdateBreatherButton(bool automatic)
	{
		if(!panelActive) return;
		// Change text according to auto mode
		breatherMessage.text = textProvider[automatic ? autombreathONMessageKey : autombreathOFFMessageKey];
	}
}
