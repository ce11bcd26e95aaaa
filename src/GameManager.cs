/*
 * Relays game events to the scene. Each Broadcast method sends a message by method name to every
 * object in gameEntities and to its children, with no receiver required, and then invokes the
 * matching delegate. Finishing also reports to ScorePersistor first and loads the next stage two
 * seconds later. On Start, a path-finding graph named by NodeGraphName is loaded from Resources.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour 
{
	private static GameManager instance;
	public static GameManager Instance {
		get {
			return instance;
		}
	}

	public delegate void GameManagerDelegate();
	public GameObject[] gameEntities;
	public GameManagerDelegate OnRestart;
	public GameManagerDelegate OnFinish;
	public GameManagerDelegate OnPlayerIsHidden;
	public GameManagerDelegate OnPlayerIsVisible;

    public string NodeGraphName;

	void Awake()
	{
		// The last GameManager to wake becomes Instance; Exit, Floor and Diver reach it through
		// this property.
		instance = this;
    }

    void Start()
    {
        LoadGraph();
    }

	public void BroadcastRestart()
	{
		foreach (GameObject g in gameEntities) {
			g.BroadcastMessage("Restart", SendMessageOptions.DontRequireReceiver);
		}

		if (OnRestart != null) {
			OnRestart();
		}
	}

	public void BroadcastPlayerIsHidden()
	{
		foreach (GameObject g in gameEntities) {
			g.BroadcastMessage("PlayerHidden", SendMessageOptions.DontRequireReceiver);
		}
		
		if (OnPlayerIsHidden != null) {
			OnPlayerIsHidden();
		}
	}

	public void BroadcastPlayerIsVisible()
	{
		foreach (GameObject g in gameEntities) {
			g.BroadcastMessage("PlayerVisible", SendMessageOptions.DontRequireReceiver);
		}
		
		if (OnPlayerIsVisible != null) {
			OnPlayerIsVisible();
		}
	}

	public void BroadcastFinish()
	{
        if (ScorePersistor.Instance != null)
        {
            ScorePersistor.Instance.Finish();
        }
		foreach (GameObject g in gameEntities) {
			g.BroadcastMessage("Finish", SendMessageOptions.DontRequireReceiver);
		}

		if (OnFinish != null) {
			OnFinish();
		}

        StartCoroutine(LateNextScene());
    }

    IEnumerator LateNextScene()
    {
        yield return new WaitForSeconds(2);

        if (SceneSequencer.Instance != null)
        {
            SceneSequencer.Instance.LoadNextStage(false);
        }
    }

    public void LoadGraph()
    {
        if (NodeGraphName != null && NodeGraphName != string.Empty)
        {
            // The resource must be a TextAsset, and its raw bytes are passed to AstarPath's graph
            // deserializer.
            TextAsset bytes = Resources.Load(NodeGraphName, typeof(TextAsset)) as TextAsset;
            AstarPath.active.astarData.DeserializeGraphs(bytes.bytes);
        }
    }
}
