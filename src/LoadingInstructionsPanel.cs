using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Panel to force the user to wait first level be cached before starting. Since only the second level is preloaded, loading from editor may not load the first level.
/// </summary>
public class LoadingInstructionsPanel : InstructionsPanel
{
	/// <summary>
	/// On-screen loading status text
	/// </summary>
	public Text loadingText;
	
	/// <summary>
	/// On-screen loading finished button
	/// </summary>
	public Button loadingButton;
	
	/// <summary>
	/// Translation service
	/// </summary>
	public TranslationProvider textProvider;
	
	/// <summary>
	/// Whether it's waiting to let user continue
	/// </summary>
	private bool waitingLoad;
	
	/// <summary>
	/// Whether it's waiting to let user continue
/// </summary>
	private bool WaitingLoad
	{
		get
		{
			return waitingLoad;
		}
		set
		{
			// The text and the button change only when the value flips.
			if(waitingLoad != value)
			{
				waitingLoad = value;
				// Change text according to load progress
				loadingText.text		= textProvider[value ? loadingMessageKey : readyMessageKey];
				// Allow user to continue when it's ready
				loadingButton.interactable	= !value;
			}
		}
	}
	/// <summary>
	/// Current scene loading task
	/// </summary>
	private AsyncOperation status;
	
	/// <summary>
	/// Loading message key
	/// </summary>
	public string loadingMessageKey = "loading";
	
	/// <summary>
	/// Ready message key
	/// </summary>
	public string readyMessageKey = "start";
	
	public override void PrepareShowPanel (bool prepare)
	{
		base.PrepareShowPanel(prepare);
		if(prepare)
		{
			// This is set before the coroutine starts, so the button is locked and the loading
			// text shown during the 1.5 second wait.
			WaitingLoad = true;
			StartCoroutine(LoadFirstStage());
		}
	}
	
	/// <summary>
	/// Callback of results button to start the game
	/// </summary>
	public void StartAdventure()
	{
		// status stays null for the first 1.5 seconds, and activation is allowed only once loading
		// has reached ready.
		if(!WaitingLoad && status != null)
			status.allowSceneActivation = true;
	}
	/// <summary>
	/// Enqueues the first scene to be loaded
	/// </summary>
	/// <returns>
	/// The first stage.
	/// </returns>
	IEnumerator LoadFirstStage()
	{
		yield return new WaitForSeconds(1.5f);
		int first	= SceneSequencer.firstSceneIndex;
		status		= SceneManager.LoadSceneAsync(first);
		// Holding activation stops Unity's load at 0.9 progress, so isDone stays false until
		// StartAdventure releases it.
		status.allowSceneActivation = false;
		while( !status.isDone)
		{
			// 0.9 is as far as progress goes while activation is held, so reaching it means the
			// scene is ready.
			if(status.progress >= 0.9f)
				WaitingLoad = false;
			yield return null;
		}
		yield return status;
	}
}
