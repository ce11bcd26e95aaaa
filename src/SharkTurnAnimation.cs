/*
 * Bends the shark's body joints into its turns. Each LateUpdate measures the change in yaw since
 * the last frame and passes it down the joint chain with smoothing, so later joints lag the
 * earlier ones. A clamped, eased angle is then added to each joint's local yaw. Speed and bite
 * mode are forwarded to the Animator.
 */
using UnityEngine;

public class SharkTurnAnimation : MonoBehaviour {

    public Animator animator;
    public Transform[] bodyjoins;
    public float[] multipliers;
    public float limitAngle ;
    public float speedFactor = 10;

    private float curveFactor;
    private Vector3 prevDirection;
    private float[] offsets,prevRotations;
    
    public void SetSpeed(float speed){
        curveFactor = Mathf.Clamp01 (speed);
        animator.SetFloat ("Speed", speed);
    }

    public void SetMode(SharkAI.AlertMode mode){
        animator.SetBool ("Bite", mode == SharkAI.AlertMode.Attack);
    }

    void Start(){
        if (animator == null) {
            animator = GetComponent<Animator> ();
        }
        // The bodyjoins and multipliers arrays must have the same length.
        offsets = new float[bodyjoins.Length];
        prevRotations = new float[bodyjoins.Length];
        prevDirection = transform.localEulerAngles;
    }
    
    void LateUpdate(){
        // DeltaAngle gives the signed shortest difference; a turn from 350 to 10 degrees gives 20.
        var angle =  Mathf.DeltaAngle (prevDirection.y, transform.localEulerAngles.y);
        prevDirection = transform.localEulerAngles;

        for (int i = 0; i < bodyjoins.Length; ++i) {            
            // Each offset moves 1/n of the way toward the previous joint's offset, the first
            // toward this frame's turn; with 4 joints that is a quarter per frame.
            offsets[i] = Mathf.Lerp(offsets[i], i > 0?offsets[i-1]: angle, 1f / bodyjoins.Length);

            // The joint's multiplier is applied, the result is clamped to ±limitAngle, and then it
            // is eased from last frame's value by deltaTime times speedFactor.
            var resultAngle = Mathf.LerpAngle (prevRotations [i], Mathf.Clamp (offsets [i] * multipliers [i], -limitAngle, limitAngle), Time.deltaTime * speedFactor);

            prevRotations [i] = resultAngle;
            var localAngles = bodyjoins[i].localEulerAngles;
            // The angle is added to the current local yaw rather than replacing it.
            localAngles.y += resultAngle;
            bodyjoins[i].localEulerAngles = localAngles;
        }        
    }
}
