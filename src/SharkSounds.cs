/*
 * Plays shark alert sounds when the SharkAI alert mode changes. The curious and attack clips each
 * have their own pitch and cooldown slot, and Wandering restores the pitch captured in Awake. The
 * sound handler is subscribed only while this component is enabled.
 */
using UnityEngine;

public class SharkSounds : MonoBehaviour
{
    [Header("Dependencies")]
    public AudioSource source;
    public SharkAI shark;
    [Header("Clips")]
    public AudioClip curiousClip;
    public AudioClip attackClip;
    [Range(-3, 2)]
    public float curiousPitch = 1;
    [Range(-3, 2)]
    public float attackPitch = 1;
    public float minInterval = 3;

    /// <summary>
    /// Last play time per clip: index 0 curious, 1 attack; both start at 0, so neither plays during
    /// the first minInterval seconds.
    /// </summary>
    private float[] lastSoundTime = new float[2];

    private float defaultPitch;

    private void Awake()
    {
        defaultPitch = source.pitch;
    }

    private void OnEnable()
    {
        shark.OnAlertChanged += PlayAlertSound;
    }

    private void OnDisable()
    {
        shark.OnAlertChanged -= PlayAlertSound;
    }

    private void PlayAlertSound(SharkAI.AlertMode alert)
    {
        switch (alert)
        {
            case SharkAI.AlertMode.Curious:
                TryPlayClip(curiousClip, curiousPitch, 0);
                break;
            case SharkAI.AlertMode.Attack:
                TryPlayClip(attackClip, attackPitch, 1);
                break;
            case SharkAI.AlertMode.Wandering:
                // Only the pitch is restored; sound already playing is not stopped.
                source.pitch = defaultPitch;
                break;
        }
    }

    private void TryPlayClip(AudioClip clip, float pitch, int index)
    {
        // E.g. with minInterval 3, a clip played at 10 s can play again only after 13 s; skipped
        // attempts do not reset the timer.
        if (Time.time - lastSoundTime[index] > minInterval)
        {
            lastSoundTime[index] = Time.time;
            source.pitch = pitch;
            source.PlayOneShot(clip);
        }
    }
}
