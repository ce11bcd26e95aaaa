/*
 * An instructions panel that checks the permissions in permissionNames through
 * GvrPermissionsRequester and moves on once they are granted. PrepareShowPanel shows the label and
 * button only when something is missing; otherwise, or after RequestPermissions gets an
 * all-granted result, DelayedContinue hides both and calls Continue five seconds later. A denied
 * request leaves the panel as it is.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PermissionsPanel : InstructionsPanel {

    public GameObject label;
    public Button permissionsButton;


    /// <summary>
    /// List of permissions which have been requested and the result of that request.
    /// </summary>
    static List<GvrPermissionsRequester.PermissionStatus> permissionList = new List<GvrPermissionsRequester.PermissionStatus>();

    /// <summary>
    /// Only the audio recording permission is asked for; PermissionsGranted and RequestPermissions
    /// both walk this array.
    /// </summary>
    static string[] permissionNames = new string[] { "android.permission.RECORD_AUDIO" };

    private bool PermissionsGranted() {

        GvrPermissionsRequester permissionRequester = GvrPermissionsRequester.Instance;

        if (permissionRequester == null) {

            Debug.LogError("Permission requester cannot be initialized.");
            return false;

        }

        // Starts true so an empty permissionNames counts as granted; once one check fails, &&
        // skips the IsPermissionGranted calls for the rest.
        bool granted = true;

        foreach(string permission in permissionNames) {

            granted = granted && permissionRequester.IsPermissionGranted(permission);

        }

        return granted;

    }

    public void RequestPermissions() {

        GvrPermissionsRequester permissionRequester = GvrPermissionsRequester.Instance;
        if (permissionRequester == null) {

            Debug.LogError("Permission requester cannot be initialized.");
            return;

        }

        permissionRequester.RequestPermissions(permissionNames, permissionResults => {

            // The list is static, so the latest results replace earlier ones for every instance.
            permissionList.Clear();
            permissionList.AddRange(permissionResults);

            if (permissionList.Find(p => !p.Granted) == null) { // all permissions granted

                StartCoroutine(DelayedContinue());

            }

        });

    }

    IEnumerator DelayedContinue() {

        label.SetActive(false);
        permissionsButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(5.0f);

        Continue();

    }

    public override void PrepareShowPanel(bool prepare) {

        base.PrepareShowPanel(prepare);

        if (prepare) {

            bool askRequestPermissions = false;
            
            askRequestPermissions = !PermissionsGranted();

            label.SetActive(askRequestPermissions);
            permissionsButton.gameObject.SetActive(askRequestPermissions);

            if (!askRequestPermissions) {

                StartCoroutine(DelayedContinue());
             
            }
        }

    }

}
