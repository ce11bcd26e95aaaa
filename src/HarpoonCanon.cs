/*
 * Fires the harpoon when the player enters the trigger, and rearms it when an item named "harpoon"
 * is picked. The Launch setter drives both the harpoon and the pedal animation.
 */
using UnityEngine;

public class HarpoonCanon : MonoBehaviour {
	public ItemsPicker picker;
	public Harpoon harpoon;
	public Animator pedalAnimator;

	[Range(0f, 1f)]
	public float stompThreshold = 0.7f;
	private bool _launch;

	public float force = 50f;

	void OnEnable() {
		picker.OnItemPicked += AddHarpoon;
	}

	void OnDisable() {
		picker.OnItemPicked -= AddHarpoon;
	}

	public bool Launch {
		get {
			return _launch;
		}

		set {
			// A set with the same value is ignored, so re-entering the trigger while launched
			// doesn't fire again.
			if (_launch != value) {
				_launch = value;
				LaunchHarpoon(value);
				PressPedal(value);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		if (other.CompareTag("Player")) {
			Launch = true;
		}
	}

	void AddHarpoon (string name) {
		if (name == "harpoon") {
			Restart();
		}
	}

	void Restart() {
		Launch = false;
	}

	/// <summary>
	/// When Launch equals true triggers harpoon.Fire with std force.
	/// When Launch equals false triggers harpoon.RestartPosition().
	/// </summary>
	/// <param name="launch">If set to <c>true</c> launch.</param>
	void LaunchHarpoon(bool launch) {
		if (launch) {
			GetComponent<AudioSource>().Play();
			harpoon.Fire(force);
		} else {
			harpoon.RestartPosition();
			// Parenting it back under the canon makes the reset harpoon move with the canon again.
			harpoon.transform.parent = transform;
		}
	}

	void PressPedal(bool press) {
		pedalAnimator.SetBool("pressed", press);
	}
}
