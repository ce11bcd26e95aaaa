// Stand-in for the Unity engine's scene manager, PlayerPrefs, Resources, UnityEvent, Analytics and VR
// settings: plain working replacements for what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        internal bool loadRequested;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        /// <summary>
        /// Each Set rewrites the whole file, unlike Unity, which keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        private static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(v => Uri.EscapeDataString(v.Key) + "\t" + Uri.EscapeDataString(v.Value)));
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            string s; int v;
            return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string s; float v;
            return Values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public static class Resources
    {
        // Files under the output's Resources/ folder, found by path without extension.
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            if (file == null) return null;
            // Every file comes back as a TextAsset of its raw bytes, unlike Unity, which returns
            // the asset's own type, such as a texture.
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }
        public static Object Load(string path, Type systemTypeInstance) { Object o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// Gives the name the scene was registered under, not an asset path as Unity does.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) { return SceneManager.NameOf(buildIndex); }
    }

    public static class SceneManager
    {
        private static readonly List<KeyValuePair<string, Action>> buildList = new List<KeyValuePair<string, Action>>();
        private static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        private static Scene active = new Scene { buildIndex = -1, name = "" };
        private static int pendingLoad = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings { get { return buildList.Count; } }
        public static Scene GetActiveScene() { return active; }

        internal static void Register(string name, Action build) { buildList.Add(new KeyValuePair<string, Action>(name, build)); }
        internal static void ResetState()
        {
            buildList.Clear(); loading.Clear(); sceneLoaded = null; pendingLoad = -1;
            active = new Scene { buildIndex = -1, name = "" };
        }

        internal static string NameOf(int index) { return index >= 0 && index < buildList.Count ? buildList[index].Key : ""; }

        // Called during a frame, the load happens at the end of that frame, as in Unity.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The mode is ignored here and in LoadSceneAsync, so every load acts as Single, unlike
            // Unity, where Additive keeps the open scene's objects.
            if (Engine.inFrame) pendingLoad = sceneBuildIndex; else Load(sceneBuildIndex);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            loading.Add(op);
            return op;
        }

        internal static void AdvanceAsync()
        {
            foreach (AsyncOperation op in loading.ToArray())
            {
                // Progress rises by a fixed 0.3 per AdvanceAsync call, unlike Unity, where it
                // follows the real loading.
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation) op.loadRequested = true;
            }
        }

        internal static void ApplyPendingLoad()
        {
            if (pendingLoad >= 0) { int index = pendingLoad; pendingLoad = -1; Load(index); }
            foreach (AsyncOperation op in loading.Where(o => o.loadRequested).ToArray())
            {
                loading.Remove(op);
                Load(op.sceneIndex);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        private static void Load(int index)
        {
            if (index < 0 || index >= buildList.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded"); return; }
            foreach (GameObject go in Engine.Objects().Where(g => g.transform.parent == null && !g.keptOnLoad).ToArray()) Engine.DestroyNow(go);
            active = new Scene { buildIndex = index, name = buildList[index].Key };
            buildList[index].Value();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            foreach (GameObject go in Engine.Objects().Where(g => g.transform.parent == null).ToArray())
                go.BroadcastMessage("OnLevelWasLoaded", index, SendMessageOptions.DontRequireReceiver);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        // The last events sent, for the host to read.
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            if (Events.Count > 100) Events.RemoveAt(0);
            Debug.Log("Analytics: " + customEventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value))));
            // Nothing is sent and the result is always Ok, unlike Unity, which can return errors
            // such as NotInitialized.
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; set; } = "";
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty, unlike Unity's Assert, which has checks such as IsTrue and AreEqual.
    /// </summary>
    public static class Assert
    {
    }
}
