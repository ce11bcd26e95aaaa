/*
 * Links the default microphone to the sibling AudioSource once in Start if any device exists, then
 * keeps that link in step with device presence. A coroutine that lives from OnEnable to OnDisable
 * wakes every second but acts only while continuousDetection is set. CheckDevices compares the
 * result with lastHeadphonesFound, so only a change links or unlinks and notifies. MicrophoneFound
 * records whether a recording is really running, so repeated calls to LinkMicrophone or
 * UnlinkMicrophone do nothing.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the default microphone through the AudioSource beside it, so BreathDetector can read its
/// spectrum. With continuousDetection on, the devices are checked every second and a microphone
/// (headphones with one) appearing or going raises OnHeadphonesFound / OnHeadphonesLost.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MicrophoneLinker : MonoBehaviour
{
    public delegate void MicrophoneLinkerDelegate();

    private const float detectionInterval = 1.0f;

    /// <summary>
    /// Sets the length of the looping buffer that Microphone.Start fills; at the defaults of 1 s
    /// and 44100 Hz the clip holds 44100 samples per channel, overwritten in a ring.
    /// </summary>
    public int recordingSeconds = 1;
    public int frequency = 44100;
    public bool continuousDetection;

    public MicrophoneLinkerDelegate OnHeadphonesFound;
    public MicrophoneLinkerDelegate OnHeadphonesLost;

    public bool MicrophoneFound { get; private set; }

    /// <summary>
    /// True while a microphone device is present.
    /// </summary>
    public bool HeadphonesFound
    {
        get { return Microphone.devices.Length > 0; }
    }

    private AudioSource audioSource;
    private bool lastHeadphonesFound;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        // Sets the baseline, so polling reports only changes made after Start; a microphone
        // present at launch is linked here without raising OnHeadphonesFound.
        lastHeadphonesFound = HeadphonesFound;
        if (lastHeadphonesFound)
        {
            LinkMicrophone();
        }
    }

    void OnEnable()
    {
        // The coroutine starts even when continuousDetection is false; the flag is read on every
        // tick, so switching it at runtime takes effect within about a second.
        StartCoroutine(DetectionService());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        UnlinkMicrophone();
    }

    IEnumerator DetectionService()
    {
        while (true)
        {
            yield return new WaitForSeconds(detectionInterval);
            if (continuousDetection)
            {
                CheckDevices();
            }
        }
    }

    private void CheckDevices()
    {
        bool found = HeadphonesFound;
        if (found == lastHeadphonesFound)
        {
            return;
        }
        // This is recorded before the link attempt, so if Microphone.Start fails the change is
        // still used up, and no retry happens until the devices go and come back.
        lastHeadphonesFound = found;

        if (found)
        {
            LinkMicrophone();
            if (OnHeadphonesFound != null)
            {
                OnHeadphonesFound();
            }
        }
        else
        {
            UnlinkMicrophone();
            if (OnHeadphonesLost != null)
            {
                OnHeadphonesLost();
            }
        }
    }

    private void LinkMicrophone()
    {
        if (MicrophoneFound || audioSource == null)
        {
            return;
        }
        AudioClip clip = Microphone.Start(null, true, recordingSeconds, frequency);
        if (clip == null)
        {
            // A null clip leaves MicrophoneFound false, so a later unlink skips Microphone.End.
            return;
        }
        audioSource.clip = clip;
        audioSource.loop = true;
        audioSource.Play();
        MicrophoneFound = true;
    }

    private void UnlinkMicrophone()
    {
        if (!MicrophoneFound)
        {
            return;
        }
        MicrophoneFound = false;
        if (audioSource != null)
        {
            audioSource.Stop();
        }
        // Null names the default device, the same one Start recorded from.
        Microphone.End(null);
    }
}
