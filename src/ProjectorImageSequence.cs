/*
 * Loops a frame array into the global shader texture "_ShadowTex" at fps frames per second,
 * starting with the first frame at once.
 */
using UnityEngine;

public class ProjectorImageSequence : MonoBehaviour 
{
	public Texture[] frames;
	public float fps = 30;

	private int frameIndex;

	// Use this for initialization
	void Start () 
	{
		NextFrame();
		InvokeRepeating("NextFrame", 1 / fps, 1 / fps);
	}

	void NextFrame() 
	{
		Shader.SetGlobalTexture("_ShadowTex", frames[frameIndex]);
		// Wraps back to frame 0 after the last frame.
		frameIndex = (frameIndex + 1) % frames.Length;
	}
}
