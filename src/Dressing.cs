/*
 * Plays a dressing scene when the helmet is picked. The toEnable renderers start hidden. On the
 * "helmet" pick the toDisable renderers hide, movement halts and the eyes close while a sound
 * plays. After three seconds the toEnable renderers appear, and after three more the eyes open,
 * movement resumes and the toDisable renderers show again.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class Dressing : MonoBehaviour 
{
	public AudioSource dressingSound;

	public EyesFade eyesFader;

    public GameObject[] toEnable;

    public GameObject[] toDisable;

	public ItemsPicker picker;

	public PlayerController player;

	void Start()
	{
		ActivateRenderers (toEnable, false);
	}

	void OnEnable()
	{
		picker.OnItemPicked += itemPicked;
	}

	void OnDisable()
	{
		picker.OnItemPicked -= itemPicked;
	}

	void itemPicked(string name)
	{
		if (name == "helmet") {
			StartCoroutine(DressingSequence());
		}
	}

	IEnumerator DressingSequence()
	{
		ActivateRenderers (toDisable, false);

		player.SetHaltUpdateMovement(true);
		eyesFader.CloseEyes();

        dressingSound.Play();

		yield return new WaitForSeconds(3);

		ActivateRenderers (toEnable, true);

		yield return new WaitForSeconds(3);

		eyesFader.OpenEyes();
		player.SetHaltUpdateMovement(false);

		ActivateRenderers (toDisable, true);
	}

	/// <summary>
	/// Only Renderer components on the objects and their children are switched, so the objects
	/// themselves stay active.
	/// </summary>
	void ActivateRenderers(GameObject[] objs, bool activate)
	{
		foreach (GameObject g in objs) {
            if (g != null)
            {
                Renderer[] renderers = g.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.enabled = activate;
                }
            }
		}
	}
}
