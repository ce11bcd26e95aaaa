/*
 * Persistent singleton that moves between scenes by build index. LoadNextStage picks the scene
 * after the active one, or a queued manual index. It wraps to the first stage, passing through
 * credits when it runs past the last scene. TransitionToScene shows the loading or credits scene,
 * optionally waits, then loads the target asynchronously and reports progress through
 * OnSceneLoading. Targets go through LevelAvailable and fall back to the first stage when not
 * enabled. The sequencer also rebinds to the BackButton singleton on each scene load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSequencer : MonoBehaviour
{

    public delegate void SceneLoadProgressDelegate(float progress);
    public SceneLoadProgressDelegate OnSceneLoading;

    private AsyncOperation asyncLoad;

    [HideInInspector]
    public static int creditsSceneIndex = 1;
    [HideInInspector]
    public static int loadingSceneIndex = 2;
    [HideInInspector]
    public static int firstSceneIndex = 3;
    [HideInInspector]
    public static int instructionsSceneIndex;

    public static bool descending = true;

    private BackButton backButton;

    public static SceneSequencer Instance { get; private set; }

    private void Awake()
    {
        // A duplicate subscribes, then unsubscribes and destroys itself immediately, so only the
        // kept instance handles scene loads.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this)
        {
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            DestroyImmediate(gameObject);
        }
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Unhooks the previous button first, so handlers do not pile up if the same button
        // persists across scenes.
        if (backButton != null)
        {
            backButton.OnLongPress -= LongBack;
            backButton.OnShortPress -= ShortBack;
        }
        backButton = BackButton.Instance;
        backButton.OnLongPress += LongBack;
        backButton.OnShortPress += ShortBack;
    }

    private void OnEnable()
    {
        backButton = BackButton.Instance;
        backButton.OnLongPress += LongBack;
        backButton.OnShortPress += ShortBack;
    }

    private void OnDisable()
    {
        backButton.OnLongPress -= LongBack;
        backButton.OnShortPress -= ShortBack;
    }

    private void LongBack()
    {
        // On the first stage a long press only logs.
        if (SceneManager.GetActiveScene().buildIndex != firstSceneIndex)
        {
            Instance.LoadFirstStage(false);
        }
        Debug.Log("OVRManager.PlatformUIGlobalMenu()");
    }

    private void ShortBack()
    {
        Debug.Log("OVRManager.PlatformUIConfirmQuit()");
    }

    public void LoadFirstStage(bool directly = false)
    {
        if (directly)
        {
            // The direct path loads asynchronously and skips both the loading scene and the
            // availability check.
            LoadScene(firstSceneIndex, true);
        }
        else
        {
            StartCoroutine(TransitionToScene(firstSceneIndex, loadingSceneIndex, 0));
        }
    }

    public void LoadNextStage(bool directly = false)
    {
        int nextStage = SceneManager.GetActiveScene().buildIndex + 1;
        int waitTime = 0;
        int loadingIndex = loadingSceneIndex;

        // A queued manual index is used once, then reset.
        if (manualNextStage != -1)
        {
            nextStage = manualNextStage;
            manualNextStage = -1;
        }

        // E.g. from credits (1) the next index 2 is not past loading, so stage 3 loads; past the
        // last build scene, credits show for 5 s, then stage 3.
        if (nextStage <= loadingSceneIndex)
        {
            nextStage = firstSceneIndex;
        }
        else if (nextStage >= SceneManager.sceneCountInBuildSettings)
        {
            loadingIndex = creditsSceneIndex;
            waitTime = 5;
            nextStage = firstSceneIndex;
        }

        if (directly || nextStage == 0)
        {
            LoadLevelIfPurchased(nextStage, true);
        }
        else
        {
            StartCoroutine(TransitionToScene(nextStage, loadingIndex, waitTime));
        }
    }

    public int manualNextStage = -1;

    private IEnumerator TransitionToScene(int sceneIndex, int loadingIndex, int waitTime = 0)
    {
        // True only when moving forward to a stage beyond the first.
        descending = (sceneIndex > firstSceneIndex && sceneIndex > SceneManager.GetActiveScene().buildIndex);
        // The loading scene replaces the current one while this persistent object keeps running
        // the coroutine; the extra frame lets that load finish first.
        SceneManager.LoadScene(loadingIndex);
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }
        yield return null;
        asyncLoad = LoadLevelIfPurchased(sceneIndex, true);
        while (!asyncLoad.isDone)
        {
            // Progress is reported once per frame until the async load completes.
            if (OnSceneLoading != null) OnSceneLoading(asyncLoad.progress);
            yield return null;
        }
        asyncLoad = null;
    }

    private AsyncOperation LoadLevelIfPurchased(int index, bool asyncronous)
    {
        return LoadScene(LevelAvailable.Instance.IsLevelEnabled(index) ? index : firstSceneIndex, asyncronous);
    }

    private AsyncOperation LoadScene(int index, bool asyncronous)
    {
        if (asyncronous)
        {
            // Only the asynchronous path returns an operation; the synchronous one returns null.
            return SceneManager.LoadSceneAsync(index);
        }
        SceneManager.LoadScene(index);
        return null;
    }



}
