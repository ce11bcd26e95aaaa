/*
 * Holds a progress value clamped to 0..1 that drains by DecreaseProgressRate each second and fires
 * OnProgressCompeted when it reaches 1.
 */
using System;
using UnityEngine;

public class ProgressUpdater : MonoBehaviour {

    public Action OnProgressCompeted;

    [Range(0.0f, 0.1f)]
    public float DecreaseProgressRate;

    protected float progress = 0.0f;

    public float Progress {

        get { return progress; }

        set {

            // Every assignment reruns UpdateProgress, so the event fires again on each set while
            // progress is 1.
            progress = Mathf.Clamp01(value);
            UpdateProgress();

        }

    }

    private void Awake() {

        Progress = 0.0f;

    }

    private void Update() {

        Progress -= DecreaseProgressRate * Time.deltaTime;

    }

    protected virtual void UpdateProgress() {

        if (progress >= 1 && OnProgressCompeted != null) {

            OnProgressCompeted();

        }

    }

}
