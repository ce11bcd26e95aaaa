using UnityEngine;

/// <summary>
/// Moves the diver along the camera's horizontal facing: each Pedometer step pushes by Acceleration
/// times windFactor, the touchpad pushes continuously, and the push is damped every frame. Off the
/// ground the diver sinks, never faster than terminalVelocity (units per Update).
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    public float Acceleration = 0.1f;
    public float windFactor = 1f;
    public float terminalVelocity = -0.02f;

    [SerializeField]
    private float damping = 0.3f;
    [SerializeField]
    private float touchpadStepsPerSecond = 2f;

    private CharacterController controller;
    private Pedometer pedometer;
    private Vector3 moveThrottle;
    private float fallSpeed;
    private bool haltUpdateMovement;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
    }

    void OnEnable()
    {
        SubscribePedometer();
    }

    void Start()
    {
        // The Pedometer may be added after this component, so the subscription is retried here.
        SubscribePedometer();
    }

    void OnDisable()
    {
        if (pedometer != null)
        {
            pedometer.OnStep -= Step;
            pedometer = null;
        }
    }

    private void SubscribePedometer()
    {
        if (pedometer != null)
        {
            return;
        }
        pedometer = GetComponent<Pedometer>();
        if (pedometer != null)
        {
            pedometer.OnStep += Step;
        }
    }

    public void SetHaltUpdateMovement(bool halt)
    {
        haltUpdateMovement = halt;
        moveThrottle = Vector3.zero;
        fallSpeed = 0;
    }

    private void Step(PeakInformation step)
    {
        if (haltUpdateMovement)
        {
            return;
        }
        moveThrottle += HorizontalForward() * Acceleration * windFactor;
    }

    void Update()
    {
        if (haltUpdateMovement)
        {
            return;
        }

        Vector2 axis = GamepadFacade.GetAxis(GamepadFacade.Axis.First);
        if (axis != Vector2.zero)
        {
            Vector3 forward = HorizontalForward();
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            moveThrottle += (forward * axis.y + right * axis.x) * Acceleration * windFactor * touchpadStepsPerSecond * Time.deltaTime;
        }

        float gravityStep = Physics.gravity.y * Time.deltaTime * Time.deltaTime;
        if (controller.isGrounded && fallSpeed <= 0)
        {
            // Keeps pressing into the ground so the controller stays grounded.
            fallSpeed = Mathf.Max(Mathf.Min(gravityStep, -0.001f), terminalVelocity);
        }
        else
        {
            fallSpeed = Mathf.Max(fallSpeed + gravityStep, terminalVelocity);
        }

        moveThrottle /= 1 + damping * Time.deltaTime * 60f;

        controller.Move(moveThrottle + Vector3.up * fallSpeed);
    }

    private Vector3 HorizontalForward()
    {
        Transform view = Camera.main != null ? Camera.main.transform : transform;
        return Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
    }
}
