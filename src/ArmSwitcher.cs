/*
 * Shows only the arm model that matches the user's handedness setting, and updates visibility only
 * when that setting changes.
 */
using UnityEngine;

public class ArmSwitcher : MonoBehaviour
{
    [SerializeField]
    private GameObject leftArm = null;
    [SerializeField]
    private GameObject rightArm = null;

    /// <summary>
    /// Starts at Error so the first Update always applies the current handedness.
    /// </summary>
    private GvrSettings.UserPrefsHandedness prevHandeness = GvrSettings.UserPrefsHandedness.Error;

    void Update()
    {
        if (prevHandeness != GvrSettings.Handedness)
        {
            prevHandeness = GvrSettings.Handedness;
            leftArm.SetActive(prevHandeness == GvrSettings.UserPrefsHandedness.Left);
            rightArm.SetActive(prevHandeness == GvrSettings.UserPrefsHandedness.Right);
        }
    }
}
