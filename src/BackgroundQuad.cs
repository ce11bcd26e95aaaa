/*
 * Parents this quad to the main camera and stretches it over the view at 95% of the far clip
 * distance, overscanning by 20% of the viewport on every side. It then gives a background camera
 * the aspect and field of view of that enlarged area. This runs once in Start, using Camera.main
 * when no camera is assigned.
 */
using UnityEngine;

public class BackgroundQuad : MonoBehaviour {

    public Camera backgroundCamera;
    public Camera mainCamera;
    private const float distanceFactor = 0.95f;
    private const float margin = 0.2f;


    // Use this for initialization
    void Start () {

		if (mainCamera == null) {
			mainCamera = Camera.main;
		}

        UpdateFrustrumBackground();
    }

    void UpdateFrustrumBackground() {
        transform.parent = mainCamera.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        float distance = mainCamera.farClipPlane * distanceFactor;

        // Points at -0.2 and 1.2 in viewport space lie outside the visible frame, so the quad
        // spans 1.4 times the view width and height at that depth.
        Vector3 initViewport1 = mainCamera.ViewportToWorldPoint(new Vector3(-margin, 0.5f, distance));
        Vector3 initViewport2 = mainCamera.ViewportToWorldPoint(new Vector3(1 + margin, 0.5f, distance));
        Vector3 initViewport3 = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1 + margin, distance));
        Vector3 initViewport4 = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, -margin, distance));
        Vector3 initViewportCent = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, distance));

        float height = Vector3.Distance(initViewportCent, initViewport3);
        float width = Vector3.Distance(initViewport1, initViewport2);
        float standardHeight = Vector3.Distance(initViewport3, initViewport4);

        // Both spans scale by 1.4, so this ratio equals the main camera's own aspect.
        float aspectRatio = width / standardHeight;
        backgroundCamera.aspect = aspectRatio;
        // The angle between the rays to the top and bottom overscan points is wider than the main
        // camera's vertical field of view.
        backgroundCamera.fieldOfView = Vector3.Angle(mainCamera.transform.position - initViewport3, mainCamera.transform.position - initViewport4);

        this.transform.localPosition = Vector3.forward * distance;
        // The zero z scale flattens the quad.
        this.transform.localScale = new Vector3(width, standardHeight, 0);
    }
}
