/*
 * Plays a landing sound and a dirt burst when the character controller goes from airborne to
 * grounded, both scaled by time in the air. LateUpdate records the time when the controller leaves
 * the ground and computes strength on landing.
 */
using UnityEngine;

public class FallNoise : MonoBehaviour
{
    public CharacterController controller;
    public ParticleSystem dirtParticles;
    public float maxFallSeconds = 4;
    public int particlesAmount = 50;

    private AudioSource fallAudio;
    private bool wasGrounded;
    private float lastGroundedTime;

    private void Start()
    {
        fallAudio = GetComponent<AudioSource>();
        wasGrounded = controller.isGrounded;
    }

    void LateUpdate()
    {
        if (controller.isGrounded != wasGrounded)
        {
            wasGrounded = controller.isGrounded;
            if (wasGrounded)
            {
                // Air time over maxFallSeconds, clamped to 0..1: a 2 s fall with the default 4
                // gives 0.5.
                TouchGround(Mathf.Clamp01((Time.time - lastGroundedTime) / maxFallSeconds));
            }
            else
            {
                lastGroundedTime = Time.time;
            }
        }
    }

    private void TouchGround(float strenght)
    {
        // Pitch runs from 1.0 at full strength to 1.2 for the shortest fall; at 0.5 pitch is 1.1,
        // volume 0.5 and 25 particles are emitted.
        fallAudio.pitch = 1 + (1 - strenght) * 0.2f;
        fallAudio.volume = strenght;
        fallAudio.Play();

        if (dirtParticles != null)
        {
            dirtParticles.Emit((int)(particlesAmount * strenght));
        }
    }
}
