using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shows progress as a needle swept between two angles.
/// </summary>
public class CircularProgressBar : ProgressUpdater
{
	/// <summary>
	/// The transform to rotate about the Z axis
	/// </summary>
	public Transform Needle;
	
	public float minAngle = -90;
	public float maxAngle = 170;
	
	public float transitionDuration = 0.1f;
	
	/// <summary>
	/// Rotates the needle according to the current progress
	/// </summary>
	protected override void UpdateProgress()
	{
		// Lerp clamps progress to 0..1. With -90 to 170, a progress of 0.5 gives 40 degrees.
		float angle = Mathf.Lerp(minAngle, maxAngle, progress);
		Needle.DORotate(new Vector3(0, 0, angle), transitionDuration);
		
		base.UpdateProgress();
	}
}
