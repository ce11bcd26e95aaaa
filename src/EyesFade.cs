/*
 * Drives all assigned ScreenFade overlays together to close, open or blink the view, and links
 * them to the back button's long press. While enabled, it fades in step with hold progress and
 * reopens the eyes when the press is cancelled. Subscription only happens if BackButton.Instance
 * exists at enable time.
 */
using UnityEngine;

public class EyesFade : MonoBehaviour {

	public ScreenFade[] screenFades;

	void OnEnable() 
	{
		if(BackButton.Instance != null) {
			BackButton.Instance.OnBackHold += GoingBackFade;
			BackButton.Instance.OnLongPressCancelled += GoingBackCancelled;
		}
	}

	void OnDisable() 
	{
		if(BackButton.Instance != null) {
			BackButton.Instance.OnBackHold -= GoingBackFade;
			BackButton.Instance.OnLongPressCancelled -= GoingBackCancelled;
		}
	}

	public void CloseEyes()
	{
		foreach(var fade in screenFades)
		{
			fade.StartFade(false, 1f);
		}
	}

	public void OpenEyes()
	{
		foreach(var fade in screenFades)
		{
			fade.StartFade(true, 1f);
		}
	}

    public void LongBlink()
    {
        foreach (var fade in screenFades)
        {
            // Each fade goes through FadeInOut with the arguments 1 and 1.5.
            fade.FadeInOut(1, 1.5f);
        }
    }

	void GoingBackFade(BackButton button, float progress) {
		foreach(var screenFade in screenFades) {
			screenFade.FadeAtProgress(progress);
		}
	}

	void GoingBackCancelled() {
		OpenEyes();
	}
}
