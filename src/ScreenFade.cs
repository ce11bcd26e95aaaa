/*
 * Fades the view to and from black with a renderer placed just past the camera's near plane. Alpha
 * changes run as coroutines on the shared fade material. Each public call first aborts any running
 * fade and then schedules its steps with DOTween sequences, which hide the renderer when a fade-in
 * ends. On start and on each level load the screen begins fully black and clears over two seconds.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ScreenFade : MonoBehaviour
{
    public float fadeTime = 2;

    private Camera cam;
    private Renderer rend;
    private Color fadeColor = Color.black;
    /// <summary>
    /// Static, so every instance writes to the material of the last instance that awoke.
    /// </summary>
    private static Material fadeMaterial = null;
    private bool isFading;
    private Sequence seq;

    private YieldInstruction fadeInstruction = new WaitForEndOfFrame();

    void Awake()
    {
        rend = GetComponent<Renderer>();
        fadeMaterial = rend.material;
        transform.localScale = Vector3.one;
    }

    // Use this for initialization
    void Start()
    {
        cam = Camera.main;
        // Sits just past the near plane so the quad covers the view without being clipped.
        transform.localPosition = Vector3.forward * (cam.nearClipPlane + 0.001f);

        FadeAtProgress(1f);
        StartCoroutine(FadeTo(0, 2f));
    }

    void AbortSeq()
    {
        // The fade of the aborted sequence stops too, so two fades never run at once.
        StopAllCoroutines();
        if (seq != null)
        {
            seq.Kill();
            seq = null;
        }
    }

    void OnLevelWasLoaded(int level)
    {
        FadeAtProgress(1f);
        StartCoroutine(FadeTo(0f, 2f));
    }

    void FadeEnabled(bool enable)
    {
        if (rend != null)
        {
            rend.enabled = enable;
        }
    }

    public void StartFade(bool fadein, float duration = 1)
    {
        AbortSeq();
        FadeEnabled(true);

        if (fadein)
        {
            // Fade-in clears over duration, then hides the renderer once the interval ends.
            seq = DOTween.Sequence().AppendCallback(() => StartCoroutine(FadeTo(0f, duration))).AppendInterval(duration).OnComplete(() => FadeEnabled(false));
        }
        else
        {
            AbortSeq();
            FadeEnabled(true);
            // Fade-out has no completion step, so the renderer stays on at full black.
            seq = DOTween.Sequence().AppendCallback(() => StartCoroutine(FadeTo(1f, duration)));
        }
    }

    public void FadeInOut(float duration, float delay)
    {
        AbortSeq();
        FadeEnabled(true);
        // Goes black over duration, holds for delay, clears over duration, then hides; duration 1
        // and delay 2 take 4 s in all.
        seq = DOTween.Sequence().AppendCallback(() => StartCoroutine(FadeTo(1f, duration))).AppendInterval(duration)
            .AppendInterval(delay).AppendCallback(() => StartCoroutine(FadeTo(0f, duration))).AppendInterval(duration).OnComplete(() => FadeEnabled(false));
    }

    public void FadeAtProgress(float progress)
    {
        // Ignored while a coroutine fade runs, so manual progress does not fight the animation.
        if (isFading) return;

        // The renderer is hidden at zero alpha.
        FadeEnabled(progress > 0);
        Color c = fadeColor;
        c.a = progress;
        fadeMaterial.color = c;
    }

    IEnumerator FadeTo(float finalAlpha, float fadeTime = 2)
    {
        float elapsedTime = 0;
        Color color = fadeMaterial.color;
        // Starts from the current alpha, so a new fade continues from wherever an interrupted one
        // stopped.
        float initialAlpha = color.a;
        isFading = true;
        while (elapsedTime < fadeTime)
        {
            yield return fadeInstruction;
            elapsedTime += Time.deltaTime;
            // The clamp makes the last step land exactly on finalAlpha.
            color.a = Mathf.Lerp(initialAlpha, finalAlpha, Mathf.Clamp01(elapsedTime / fadeTime));
            fadeMaterial.color = color;
        }
        isFading = false;
    }
}
