// Stand-in for the Unity engine's player loop: lifecycle messages, coroutines, invokes, destruction,
// time, and the host entry (Host) through which the example and the tests drive frames and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static bool inFrame;

        private class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> Objects() { return objects.Where(g => !g.destroyed).ToArray(); }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear(); pendingDestroy.Clear(); invokes.Clear();
            Coroutines.all.Clear();
        }

        // The message's method, preferring the form with an argument when one is given.
        internal static MethodInfo FindMethod(Type type, string name, bool withArgument = false)
        {
            string key = type.FullName + "::" + name + withArgument;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                     .OrderBy(x => x.GetParameters().Length == (withArgument ? 1 : 0) ? 0 : 1).FirstOrDefault();
            methods[key] = m;
            return m;
        }

        // Calls a lifecycle message; an IEnumerator Start runs as a coroutine.
        internal static void Call(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            object result = Invoke(m, c, null);
            if (result is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            // An exception thrown by a message is rethrown and ends the frame at that point,
            // whereas Unity logs it and goes on with the other components and messages.
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
        }

        internal static bool SendTo(GameObject go, string methodName, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo m = FindMethod(b.GetType(), methodName, value != null);
                if (m == null || b.destroyed) continue;
                received = true;
                object result = Invoke(m, b, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (result is IEnumerator) b.StartCoroutine((IEnumerator)result);
            }
            return received;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        private static void Awaken(Component c)
        {
            var b = c as Behaviour;
            if (b == null || b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) SetEnabled(b, true);
        }

        // OnEnable and OnDisable come in pairs: OnDisable only after an OnEnable.
        internal static void SetEnabled(Behaviour b, bool on)
        {
            if (b.enableCalled == on) return;
            b.enableCalled = on;
            Call(b, on ? "OnEnable" : "OnDisable");
        }

        // Runs a change of activation or parenting and sends Awake/OnEnable/OnDisable where it changes activeInHierarchy.
        internal static void ChangeHierarchy(Transform root, Action change)
        {
            var before = root.Subtree().ToDictionary(t => t, t => t.gameObject.activeInHierarchy);
            change();
            foreach (var entry in before)
            {
                GameObject go = entry.Key.gameObject;
                bool now = go.activeInHierarchy;
                if (now == entry.Value) continue;
                foreach (Component c in go.components.ToArray())
                {
                    var b = c as Behaviour;
                    if (b == null) continue;
                    if (now)
                    {
                        if (!b.awoken) Awaken(b);
                        else if (b.enabled) SetEnabled(b, true);
                    }
                    else if (b.awoken)
                    {
                        SetEnabled(b, false);
                        if (b is MonoBehaviour) Coroutines.Stop((MonoBehaviour)b, x => true);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float when) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when)); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.transform.Subtree().Reverse().ToArray())
                {
                    foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                }
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
                return;
            }
            var comp = obj as Component;
            if (comp != null) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); return; }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            var b = c as Behaviour;
            if (b != null && b.awoken)
            {
                SetEnabled(b, false);
                Call(b, "OnDestroy");
            }
            if (b is MonoBehaviour) { Coroutines.Stop((MonoBehaviour)b, x => true); CancelInvoke((MonoBehaviour)b, null); }
            c.destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToArray().Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());
        }

        private static void Broadcast(string message, Func<MonoBehaviour, bool> when)
        {
            foreach (MonoBehaviour b in Live().ToArray())
                if (b.isActiveAndEnabled && when(b)) Call(b, message);
        }

        internal static void Frame(float dt)
        {
            inFrame = true;
            // timeScale is ignored, so time and deltaTime grow by the full dt, whereas Unity
            // multiplies them by Time.timeScale (at 0 its scaled time stands still).
            Time.deltaTime = dt;
            Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            // Grows only with the simulated frames, whereas in Unity it is wall-clock time since
            // startup.
            Time.realtimeSinceStartup += dt;
            Time.frameCount++;
            Input.BeginFrame();
            SceneManagement.SceneManager.AdvanceAsync();

            for (int pass = 0; pass < 10; pass++)
            {
                var starting = Live().Where(b => b.isActiveAndEnabled && !b.started).ToArray();
                if (starting.Length == 0) break;
                foreach (MonoBehaviour b in starting)
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }

            Time.fixedAccumulator += dt;
            // Nothing caps how many fixed steps one frame can run, whereas Unity limits the
            // catch-up through Time.maximumDeltaTime.
            while (Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                // Time.time keeps the frame's time during FixedUpdate, whereas Unity returns
                // Time.fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate", b => b.started);
                Host.FixedStepped();
            }
            Time.deltaTime = dt;

            Broadcast("Update", b => b.started);

            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.due > Time.time + 1e-5f || !invokes.Contains(i)) continue;
                if (i.repeat > 0) i.due += i.repeat; else invokes.Remove(i);
                if (!i.owner) { invokes.Remove(i); continue; }
                MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                // A method with one parameter is called with null, whereas Unity's Invoke calls
                // only parameterless methods.
                if (m != null) Invoke(m, i.owner, m.GetParameters().Length == 1 ? new object[] { null } : null);
            }
            Coroutines.Resume(false);

            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (!(c is Behaviour) || ((Behaviour)c).enabled) c.EngineUpdate(dt);
            }
            Host.FrameAdvanced(dt);

            Broadcast("LateUpdate", b => b.started);
            Coroutines.Resume(true);

            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.Value > Time.time + 1e-5f) continue;
                pendingDestroy.Remove(entry);
                DestroyNow(entry.Key);
            }
            SceneManagement.SceneManager.ApplyPendingLoad();
            inFrame = false;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame;
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            all.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in all.Where(c => c.owner == (object)owner && which(c)).ToArray()) { co.done = true; all.Remove(co); }
        }

        private static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.waitFor = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch { co.done = true; all.Remove(co); throw; }
            if (!more || co.done) { co.done = true; all.Remove(co); return; }
            object current = co.routine.Current;
            if (current is IEnumerator && !(current is CustomYieldInstruction)) current = co.owner.StartCoroutine((IEnumerator)current);
            if (current is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
            co.waitFor = current;
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.waitFor;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.lastFrame >= Time.frameCount) return false;
            // WaitForFixedUpdate resumes after Update, like a null yield, whereas Unity resumes it
            // right after the frame's fixed steps.
            if (w == null || w is WaitForFixedUpdate) return true;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt - 1e-5f;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return true;
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in all.ToArray())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) continue;
                if (Ready(co, endOfFrame)) Step(co);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        internal static float fixedAccumulator;
    }

    /// <summary>
    /// The host side of the stand-in engine, used by the example and the tests only: resets the engine,
    /// registers the build list, advances frames and sets device input.
    /// </summary>
    public static partial class Host
    {
        public static bool QuitRequested { get; internal set; }

        public static void Reset()
        {
            Engine.Reset();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0; Time.fixedAccumulator = 0f; Time.fixedDeltaTime = 0.02f; Time.timeScale = 1f;
            Input.ResetState();
            SceneManagement.SceneManager.ResetState();
            Application.isPlaying = true;
            QuitRequested = false;
            VR.VRSettings.enabled = false;
            VR.VRSettings.loadedDeviceName = "";
            Analytics.Analytics.Events.Clear();
            ResetPhysics();
            ResetAudio();
            ResetRendering();
            ResetDevices();
        }

        public static void Step(float deltaTime = 1f / 60f) { Engine.Frame(deltaTime); }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-6f; t += deltaTime) Step(deltaTime);
        }

        public static void RegisterScene(string name, Action build) { SceneManagement.SceneManager.Register(name, build); }

        public static void SetButton(string name, bool down) { Input.Set(Input.buttons, name, down); }
        public static void SetKey(KeyCode key, bool down) { Input.Set(Input.keys, key.ToString(), down); }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void SetAcceleration(Vector3 acceleration) { Input.acceleration = acceleration; }

        internal static void FixedStepped() { PhysicsStep(); }
        internal static void FrameAdvanced(float dt) { AudioFrame(dt); }

        static partial void PhysicsStep();
        static partial void AudioFrame(float deltaTime);
        static partial void ResetPhysics();
        static partial void ResetAudio();
        static partial void ResetRendering();
        static partial void ResetDevices();
    }

    /// <summary>
    /// The members carry other numbers than Unity's KeyCode (there Return is 13, Escape 27 and
    /// Space 32), so casts to or from int differ.
    /// </summary>
    public enum KeyCode { None, Escape, Return, Space, F, Backspace, Tab, Mouse0, Mouse1 }

    public static class Input
    {
        internal static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, bool> keys = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> down = new HashSet<string>(), up = new HashSet<string>(), previous = new HashSet<string>();

        internal static void Set(Dictionary<string, bool> table, string name, bool value) { table[name] = value; }
        internal static void ResetState() { buttons.Clear(); keys.Clear(); axes.Clear(); down.Clear(); up.Clear(); previous.Clear(); acceleration = Vector3.zero; }

        internal static void BeginFrame()
        {
            var held = new HashSet<string>(buttons.Where(b => b.Value).Select(b => "b:" + b.Key).Concat(keys.Where(k => k.Value).Select(k => "k:" + k.Key)));
            down.Clear(); up.Clear();
            foreach (string h in held) if (!previous.Contains(h)) down.Add(h);
            foreach (string p in previous) if (!held.Contains(p)) up.Add(p);
            previous.Clear(); previous.UnionWith(held);
        }

        public static Vector3 acceleration { get; internal set; }
        /// <summary>
        /// An unknown button reads as false here, whereas Unity throws an ArgumentException for a
        /// button not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return previous.Contains("b:" + buttonName); }
        public static bool GetButtonDown(string buttonName) { return down.Contains("b:" + buttonName); }
        public static bool GetButtonUp(string buttonName) { return up.Contains("b:" + buttonName); }
        public static bool GetKey(KeyCode key) { return previous.Contains("k:" + key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains("k:" + key); }
        /// <summary>
        /// An unknown axis gives 0 here, whereas Unity throws; the value set by the host comes back
        /// as is, without the smoothing Unity applies to keyboard axes.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static string persistentDataPath
        {
            // A "persistent" folder under the program's base directory, whereas Unity gives a
            // per-platform user data folder.
            get { return System.IO.Path.Combine(AppContext.BaseDirectory, "persistent"); }
        }
        /// <summary>
        /// Only sets Host.QuitRequested, whereas Unity closes the player.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        /// <summary>
        /// Draws nothing, whereas Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
    }
}
