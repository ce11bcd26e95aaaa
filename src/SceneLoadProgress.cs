/*
 * Animates child renderers as a loading indicator. A coroutine advances one bubble every 0.2 s,
 * and each loading-progress event from SceneSequencer advances one more. Bubbles light up one
 * after another until the last, then all switch off and the cycle restarts at the first.
 */
using System.Collections;
using UnityEngine;

public class SceneLoadProgress : MonoBehaviour
{

    private Renderer[] bubbles;
    private int activatedBubble;

    private bool enableAnimations;

    private void Start()
    {
        bubbles = GetComponentsInChildren<Renderer>();
        enableAnimations = true;
        StartCoroutine(CycleBubbles());
    }

    #region Observer

    private void OnEnable()
    {
        // Subscribes only if the sequencer exists at enable time; otherwise only the timed cycle
        // runs.
        if (SceneSequencer.Instance != null)
        {
            SceneSequencer.Instance.OnSceneLoading += UpdateProgress;
        }
    }

    private void OnDisable()
    {
        // Clearing the flag ends the coroutine loop after its current wait.
        enableAnimations = false;
        if (SceneSequencer.Instance != null)
        {
            SceneSequencer.Instance.OnSceneLoading -= UpdateProgress;
        }
    }

    private void UpdateProgress(float progress)
    {
        // The progress value is ignored; each event just advances one bubble.
        NextBubble();
    }

    private IEnumerator CycleBubbles()
    {
        while (enableAnimations)
        {
            yield return new WaitForSeconds(0.2f);
            NextBubble();
        }
    }

    #endregion

    private void NextBubble()
    {
        // E.g. with 4 bubbles, indices 1, 2 and 3 light in turn, then all go dark and index 0
        // lights.
        if (activatedBubble == bubbles.Length - 1)
        {
            for (int i = 0; i < bubbles.Length; i++)
            {
                bubbles[i].enabled = false;
            }
        }
        activatedBubble = (activatedBubble + 1) % bubbles.Length;
        bubbles[activatedBubble].enabled = true;
    }

}
