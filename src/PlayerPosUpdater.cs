/*
 * Publishes this transform's position and facing as global shader vectors each LateUpdate, after
 * movement has been applied.
 */
using UnityEngine;


public class PlayerPosUpdater : MonoBehaviour 
{
	public void LateUpdate()
	{
		Shader.SetGlobalVector("_PlayerPos", transform.position);
		Shader.SetGlobalVector("_PlayerDir", transform.forward);
	}
}
