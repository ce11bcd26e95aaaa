using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the best score of each level in PlayerPrefs under the scene name. A score is the oxygen
/// left in the scene's tank when the level is finished. The first instance persists across scene
/// loads; any later copy destroys itself at once.
/// </summary>
public class ScorePersistor : MonoBehaviour
{
    private const float fullTank = 100.0f;
    private const int gradeCount = 3;

    public static ScorePersistor Instance { get; private set; }

    /// <summary>
    /// (levels finished + 1) / levels after the first stage, at most 1. The first stage itself
    /// does not count.
    /// </summary>
    public float CompletionProgress
    {
        get
        {
            int levels = SceneManager.sceneCountInBuildSettings - SceneSequencer.firstSceneIndex - 1;
            if (levels <= 0)
            {
                return 1.0f;
            }

            int finished = 0;
            for (int i = SceneSequencer.firstSceneIndex + 1; i < SceneManager.sceneCountInBuildSettings; ++i)
            {
                string levelName = System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
                if (PlayerPrefs.HasKey(levelName))
                {
                    finished++;
                }
            }
            return Mathf.Min(1.0f, (finished + 1) / (float)levels);
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this)
        {
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Saves the oxygen left in the active scene's tank, keeping the best score of the level.
    /// </summary>
    public void Finish()
    {
        OxygenTank tank = FindObjectOfType<OxygenTank>();
        if (tank == null)
        {
            Debug.LogWarning("ScorePersistor: no OxygenTank in the scene, no score saved");
            return;
        }

        Scene scene = SceneManager.GetActiveScene();
        float score = tank.OxygenLevel;
        if (!PlayerPrefs.HasKey(scene.name) || PlayerPrefs.GetFloat(scene.name) < score)
        {
            PlayerPrefs.SetFloat(scene.name, score);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// -1 without a score, else 0, 1 or 2 by thirds of the full tank.
    /// </summary>
    public int ScoreToGrade(string levelName)
    {
        if (string.IsNullOrEmpty(levelName) || !PlayerPrefs.HasKey(levelName))
        {
            return -1;
        }
        float score = PlayerPrefs.GetFloat(levelName);
        return Mathf.Clamp((int)(score / fullTank * gradeCount), 0, gradeCount - 1);
    }
}
