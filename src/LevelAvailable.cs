using UnityEngine;

/// <summary>
/// Which levels can be played. The first stage and the next one are free; the rest need the basic
/// levels purchase, whose flag is kept in PlayerPrefs. The first instance persists across scene
/// loads; any later copy destroys itself at once.
/// </summary>
public class LevelAvailable : MonoBehaviour
{
    public delegate void LevelAvailableDelegate(bool available);
    public LevelAvailableDelegate OnBasicLevelsBecameAvailable;

    private const string basicLevelsKey = "BasicLevelsEnabled";

    public static LevelAvailable Instance { get; private set; }

    /// <summary>
    /// Last build index that is always playable: the first stage and the next.
    /// </summary>
    private static int LastFreeLevel
    {
        get { return SceneSequencer.firstSceneIndex + 1; }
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

    public bool AreBasicLevelsEnabled()
    {
        return PlayerPrefs.GetInt(basicLevelsKey, 0) == 1;
    }

    public void EnableBasicLevels(bool enable)
    {
        PlayerPrefs.SetInt(basicLevelsKey, enable ? 1 : 0);
        PlayerPrefs.Save();

        if (OnBasicLevelsBecameAvailable != null)
        {
            OnBasicLevelsBecameAvailable(enable);
        }
    }

    public bool IsLevelEnabled(int index)
    {
        return index <= LastFreeLevel || AreBasicLevelsEnabled();
    }
}
