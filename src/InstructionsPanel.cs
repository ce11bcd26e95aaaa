using UnityEngine;

/// <summary>
/// Instructions panel to request user actions
/// </summary>
public class InstructionsPanel : MonoBehaviour
{
	/// <summary>
	/// When instructions panel has been completed, this event is called
	/// </summary>
	public InstructionsPanelDelegate OnPanelFinished;
	// Used to disable input when the panel is not visible
	private CanvasGroup canvas;
	
	/// <summary>
	/// Semaphore to block user inputs if panel is not visible
	/// </summary>
	protected bool panelActive;
		
	/// <summary>
	/// Prepares the panel to be showed.
	/// </summary>
	/// <param name='prepare'>
	/// Whereas it's being prepared (true) or hiden (false)
	/// </param>
	public virtual void PrepareShowPanel(bool prepare)
	{
		// Enables/disables panel
		panelActive = prepare;
		// The CanvasGroup is found on first use and cached, so this object must carry one.
		// Subclasses call this base first so panelActive is set before their own steps.
		if(canvas == null) canvas = GetComponent<CanvasGroup>();
		// Enables/disables traffic since most elements won't even exist
		canvas.interactable	= prepare;
		// Blocks/unblocks clicks
		canvas.blocksRaycasts= prepare;
	}
	
	/// <summary>
	/// Continues this panel if active by calling OnPanelFinished
	/// </summary>
	public void Continue()
	{
		// Safeguard for having panel not visible and user iteraction
		if(!panelActive)
			return;
		// Notifies the end of this panel
		OnPanelFinished(this);
	}
	
	/// <summary>
	/// Whether the panel should be shown or not
	/// </summary>
	/// <returns>
	/// <c>true</c> if should show; otherwise, <c>false</c>.
	/// </returns>
	public virtual bool ShouldShow()
	{
		// Panels show by default. Subclasses override this to skip themselves, as the breath panel
		// does when breathing is automatic.
		return true;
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
	/// Panel listener delegate; Called when this panel has come to its end
	/// </summary>
	public delegate void InstructionsPanelDelegate(InstructionsPanel panel);
}
