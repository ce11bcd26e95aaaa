using System;
using UnityEngine;

// Base of the tests: each test starts on a fresh stand-in engine with empty PlayerPrefs.
public abstract class EngineTest : IDisposable
{
    public const int Instructions = 0, Credits = 1, Loading = 2, FirstStage = 3, Dive = 4;

    protected EngineTest()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        ResetGameStatics();
    }

    public void Dispose() { Host.Reset(); ResetGameStatics(); }

    // The game's switches that outlive a scene, as the game starts: walking and automatic breathing off.
    private static void ResetGameStatics()
    {
        Pedometer.MasterEnableDetection = false;
        AutomaticBreath.Automatic = false;
    }

    protected static GameObject Make(string name, Vector3 position = default(Vector3), Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    protected static T Add<T>(string name, Vector3 position = default(Vector3)) where T : Component
    {
        return Make(name, position).AddComponent<T>();
    }

    protected static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    // The build list of the game: instructions 0, credits 1, loading 2, first stage 3, one dive 4.
    protected static void RegisterBuildList(Action firstStage = null, Action dive = null, Action instructions = null, Action credits = null, Action loading = null)
    {
        Host.RegisterScene("Instructions", instructions ?? (() => { }));
        Host.RegisterScene("Credits", credits ?? (() => { }));
        Host.RegisterScene("Loading", loading ?? (() => { }));
        Host.RegisterScene("FirstStage", firstStage ?? (() => { }));
        Host.RegisterScene("Dive", dive ?? (() => { }));
    }

    // The managers of the first scene, kept across loads: BackButton, SceneSequencer, LevelAvailable, ScorePersistor.
    protected static GameObject MakeManagers()
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<BackButton>();
        managers.AddComponent<SceneSequencer>();
        managers.AddComponent<LevelAvailable>();
        managers.AddComponent<ScorePersistor>();
        return managers;
    }

    protected static void RunUntil(Func<bool> condition, float maxSeconds = 30f)
    {
        for (float t = 0; t < maxSeconds && !condition(); t += 1f / 60f) Host.Step(1f / 60f);
    }
}

// Records the messages a game entity receives.
public class MessageProbe : MonoBehaviour
{
    public readonly System.Collections.Generic.List<string> received = new System.Collections.Generic.List<string>();
    void Restart() { received.Add("Restart"); }
    void Finish() { received.Add("Finish"); }
    void Bleed() { received.Add("Bleed"); }
    void PlayerHidden() { received.Add("PlayerHidden"); }
    void PlayerVisible() { received.Add("PlayerVisible"); }
}
