/*
 * Places this object at the wrist pose that GvrArmModel reports whenever it updates. It then keeps
 * the object at least maxDistance from the main camera by pushing it outward along the
 * camera-to-object line. The distance check runs after each pose update and again in LateUpdate.
 */
using UnityEngine;

public class DiverArmModel : MonoBehaviour
{
    public float maximumDot = -0.5f;
    public float maxDistance = 0.37f;

    private void Start()
    {
        // Without the arm model singleton at start, no pose updates arrive and only the LateUpdate
        // distance check runs.
        if (GvrArmModel.Instance != null)
        {
            GvrArmModel.Instance.OnArmModelUpdate += OnArmModelUpdate;
        }
        else
        {
            Debug.LogError("Unable to find GvrArmModel.");
        }
    }

    private void OnDestroy()
    {
        if (GvrArmModel.Instance != null)
        {
            GvrArmModel.Instance.OnArmModelUpdate -= OnArmModelUpdate;
        }
    }

    private void OnArmModelUpdate()
    {
        Vector3 armPosition = GvrArmModel.Instance.wristPosition;
        Quaternion armRotation = GvrArmModel.Instance.wristRotation;
        transform.localPosition = armPosition;
        transform.localRotation = armRotation;
        CheckPosition();
    }

    private void LateUpdate()
    {
        CheckPosition();
    }

    private void CheckPosition()
    {
        if (Camera.main == null)
        {
            return;
        }

        float dist = Vector3.Distance(Camera.main.transform.position, transform.position);
        if (dist < maxDistance)
        {
            // E.g. at 0.2 with maxDistance 0.37, the object moves along the same direction to
            // exactly 0.37 from the camera.
            transform.position = Camera.main.transform.position + (transform.position - Camera.main.transform.position).normalized * maxDistance;
        }
    }

}
