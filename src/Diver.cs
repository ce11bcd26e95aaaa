/*
 * Handles the player's death and respawn. Bleed plays the blood effect and dies after two seconds,
 * and the death flag lets only one death sequence run until Restart clears it. That sequence halts
 * movement, closes the eyes after the delay, waits two more seconds, broadcasts a restart through
 * GameManager and then resumes movement.
 */
using UnityEngine;
using System.Collections;

public class Diver : MonoBehaviour 
{
    public ParticleSystem blood;
	public Transform playerTransform;
	public Transform restartTransform;
	public EyesFade eyesFader;
	public PlayerController player;
	public GameObject[] uiPointers;

	private bool death = false;

	public void Restart()
	{
        if (blood != null)
        {
            blood.Stop();
        }

		playerTransform.position = restartTransform.position;
		eyesFader.OpenEyes();
		death = false;
	}

	public void Finish()
	{
		eyesFader.CloseEyes();
	}

	public void Bleed()
	{
        if (blood != null)
        {
            blood.Play();
        }
		Die (2);
	}

	void Die()
	{
		Die (0);
	}

	void Die(float delay)
	{
		if (death) {
			return;
		}
		
		death = true;

		StartCoroutine (LongDeath(delay));
	}

	public void ToggleUIPointers(bool enable)
	{
		foreach (GameObject uiPointer in uiPointers) {
            if (uiPointer != null)
            {
                uiPointer.SetActive(enable);
            }
		}
	}

	IEnumerator LongDeath(float delay = 0) {
		player.SetHaltUpdateMovement(true);
		yield return new WaitForSeconds(delay);
		eyesFader.CloseEyes();
		yield return new WaitForSeconds(2);
		GameManager.Instance.BroadcastRestart();
		player.SetHaltUpdateMovement(false);
	}
}
