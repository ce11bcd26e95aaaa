/*
 * Swings a door open when the player enters this trigger and shut when the player leaves, and
 * isOpened blocks a repeated open or close. The inner elements follow isOpened: they appear as
 * soon as the door starts opening and hide only when the closing tween completes.
 */
using UnityEngine;
using DG.Tweening;

public class CellDoor : MonoBehaviour {

	public AudioSource audioSource;
	public Transform door;
	public float openedAngle = 60.0f;
	bool isOpened = false;

	public GameObject[] innerElements;

	void Start(){
		EnableInnerElements();
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player")) {
			if(!isOpened){
				isOpened = true;
				OpenDoor ();
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.CompareTag ("Player")) {
			if(isOpened){
				isOpened = false;
				OpenDoor (false);
			}
		}
	}

	/// <summary>
	/// Snaps the door shut without a tween; BroadcastMessage can reach this private method by name.
	/// </summary>
	private void Restart() {
		isOpened = false;
		door.localRotation = Quaternion.identity;
	}

	void OpenDoor(bool open = true)
	{
		DOTween.To(()=> door.localRotation, x => door.localRotation = x, new Vector3(0, open ? openedAngle : 0, 0), 1)
			.SetEase(Ease.InOutCubic)
			.OnComplete(EnableInnerElements);

		if (open) {
			EnableInnerElements();
		}

		if (audioSource != null) {
			audioSource.Play();
		}
	}

	void EnableInnerElements()
	{
		foreach (GameObject go in innerElements) {
			go.SetActive(isOpened);
		}
	}
}
