/*
 * Runs the instruction panels in list order. Start makes every panel active but transparent, shows
 * the first one at once and hides the skip button. When a panel reports it has finished, the next
 * panel willing to show fades in while the others fade out, and the projector is off during the
 * change. The skip button then appears, and SkipAll loads the first stage.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class InitScene : MonoBehaviour 
{
	public RectTransform parentPanel;

	public List<InstructionsPanel> panels;

	public SlideProyector projector;

    public GameObject SkippButton;

	public float transitionDuration = 1f;

	void Start () 
	{
		InitPanels();
		ShowPanel(panels[0], 0);
		projector.Switch(true, 1);

        SkippButton.SetActive(false);
	}

	void OnEnable()
	{
		panels.ForEach(delegate(InstructionsPanel p) {
			p.OnPanelFinished += PanelFinished;
		});
	}

	void OnDisable()
	{
		panels.ForEach(delegate(InstructionsPanel p) {
			p.OnPanelFinished -= PanelFinished;
		});
	}

	void PanelFinished(InstructionsPanel panel)
	{
		// A panel that is not in the list gives -1, so the search then starts from the first
		// panel.
		int nextIndex = panels.FindIndex( delegate(InstructionsPanel p) { return p == panel;});

		if (nextIndex + 1 < panels.Count) {
			// Skips panels that decline to show. If every later panel declines, none is shown.
			while (nextIndex + 1 < panels.Count && !panels[nextIndex + 1].ShouldShow()) {
				++nextIndex;
			}
			if (nextIndex + 1 < panels.Count) ShowPanel(panels[nextIndex + 1], transitionDuration);

            SkippButton.SetActive(true);
		}
	}

	public void SkipAll()
	{
		SceneSequencer.Instance.LoadFirstStage(false);
	}

	void InitPanels()
	{
		for (int i = 0; i < panels.Count; ++i) {
			panels[i].gameObject.SetActive(true);
			panels[i].GetComponent<CanvasGroup>().alpha = 0;
		}
	}

	void ShowPanel(InstructionsPanel panel, float duration)
	{
		float projectDuration = duration;
		duration *= 0.25f;
		// Kills every running DOTween tween in the game without completing it, including the
		// sequence of a previous transition.
		DOTween.KillAll(false);
		for (int i = 0; i < panels.Count; ++i) {
			InstructionsPanel p = panels[i];
			if (p != panel) {
				p.PrepareShowPanel(false);
				CanvasGroup cg = p.GetComponent<CanvasGroup>();
				DOTween.To(()=> cg.alpha, a => cg.alpha = a, 0, duration)
					.SetEase(Ease.OutCubic);
			}
		}

		CanvasGroup canvas = panel.GetComponent<CanvasGroup>();
		panel.PrepareShowPanel(true);
		// Fades run for a quarter of the duration, and the new panel waits the full duration: with
		// 1 second it fades in from 1 to 1.25 s, once the projector is back on.
		DOTween.To(()=> canvas.alpha, a => canvas.alpha = a, 1, duration)
			.SetEase(Ease.InCubic)
			.SetDelay(projectDuration);

		Sequence seq = DOTween.Sequence();

		seq.AppendCallback(delegate { projector.Switch(false, duration); })
			.AppendInterval(projectDuration)
			.AppendCallback(delegate { projector.Switch(true, duration); });
	}
}
