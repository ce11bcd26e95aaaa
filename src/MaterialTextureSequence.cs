/*
 * Steps a named material texture property through a frame array at fps frames per second and loops
 * back to the first frame.
 */
using UnityEngine;

public class MaterialTextureSequence : MonoBehaviour
{
	public Texture[] frames;
	public float fps = 30;
	public string textureVariable;
	public Material mat;

	private int frameIndex;

	// Use this for initialization
	void Start()
	{
		NextFrame();
		// The first frame is shown at once, then a new one every 1/fps seconds (about 0.033 s at
		// 30 fps).
		InvokeRepeating("NextFrame", 1 / fps, 1 / fps);
	}

	void NextFrame()
	{
		mat.SetTexture(textureVariable, frames[frameIndex]);
		frameIndex = (frameIndex + 1) % frames.Length;
	}
}
