using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MaskableColorLerper : ColorChanger 
{
	public Color enabledColor;
	public Color disabledColor;
	public float duration = 1.0f;
	private MaskableGraphic graphic;
	// Use this for initialization
	void Awake () 
	{
		graphic		= GetComponent<MaskableGraphic>();
	}
	public void EnableAnimated(bool enable, bool animated)
	{
		// A fade still running is killed, so its completion cannot undo this call.
		DOTween.Kill(this);
		if(animated)
		{
			// On enable the graphic is turned on before fading in; on disable it is turned off
			// only after the half-duration fade.
			if(enable)
				graphic.enabled = enable;
			DOTween.To(()=> graphic.color, x=> graphic.color = x, enable ? enabledColor : disabledColor, duration * 0.5f).SetId(this).OnComplete(()=>
			{
				if(!enable)
					graphic.enabled = false;
			});
		}
		else
		{
			graphic.color	= enable ? enabledColor : disabledColor;
			graphic.enabled = enable;
		}
	}
}
