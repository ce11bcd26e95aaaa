/*
 * Handles application pause with an empty method, so pausing does nothing.
 */
using UnityEngine;
using UnityEngine.VR;


namespace VRStandardAssets.Utils
{
    public class VRTrackingReset : MonoBehaviour
    {
        private void OnApplicationPause (bool pauseStatus)
        {
        }
    }
}
