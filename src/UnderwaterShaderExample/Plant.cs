using UnityEngine;

namespace UnderwaterShaderExample
{
	// this class is only used to add some randomization to the kelp plant
	public class Plant : MonoBehaviour 
	{
		void Start () 
		{
			float s = Random.Range(0.75f,1.25f);
			
			transform.localScale = transform.localScale*s;
			transform.localEulerAngles = new Vector3(0,Random.Range(0f,360f),0);
			
			// Bigger plants sway slower: s = 1.25 puts the speed between 0.08 and 0.24.
			GetComponent<Animator>().speed = Random.Range(0.1f,0.3f)/s;
		}
	}
}
