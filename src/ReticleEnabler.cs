/*
 * Shows m_model while any listed OVRInput controller is connected, or while none is when negate is
 * set, and makes it the main pointer when it appears.
 */
using UnityEngine;

public class ReticleEnabler : MonoBehaviour {

    public GameObject m_model;
    public OVRInput.Controller[] m_controller;

    public bool negate = false;

    private bool m_prevControllerConnected;
    private bool m_prevControllerConnectedCached;

    private void Update() {
        bool controllerIsConnected = false;

        foreach (var controller in m_controller) {
            controllerIsConnected = controllerIsConnected || OVRInput.IsControllerConnected(controller);
        }

        if (negate) {

            controllerIsConnected = !controllerIsConnected;

        }

        // The cached flag forces an update on the first frame; after that SetActive and the
        // message run only when the state changes, and an empty m_controller array counts as
        // disconnected.
        if (controllerIsConnected != m_prevControllerConnected ||
            !m_prevControllerConnectedCached) {
            m_model.SetActive(controllerIsConnected);

            if (controllerIsConnected) {
                m_model.SendMessage("SetAsMainPointer", SendMessageOptions.DontRequireReceiver);
            }

            m_prevControllerConnected = controllerIsConnected;
            m_prevControllerConnectedCached = true;
        }

        if (!controllerIsConnected) {
            return;
        }
    }
}
