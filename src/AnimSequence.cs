/*
 * Cycles a Light's cookie through a list of textures at a rate-scaled speed and moves the object
 * by a fixed step every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimSequence : MonoBehaviour {
	public List<Texture> textures;
	public float time;
	public float rate = 1;
	public Vector3 speed = new Vector3(0.2f,0,0);

	int limit = 100;

	// Use this for initialization
	void Start () {
		// Orders frames by the integer after the first underscore, so "f_10" follows "f_2".
		textures.Sort((x, y) => int.Parse(x.name.Split('_')[1]).CompareTo(int.Parse(y.name.Split('_')[1])));
	}
	
	// Update is called once per frame
	void LateUpdate() {
		time += Time.deltaTime * rate;
		
		// With rate 1, each texture shows for one second.
		int index = (int) Mathf.Repeat(time, textures.Count);
		
		GetComponent<Light>().cookie = textures[index];

		transform.Translate(speed);
	}
}
