// Stand-in for Unity's rendering, animation and particle API (Renderer, Material, Shader, Camera, Light,
// ParticleSystem, Animator, Animation, Mesh, RenderSettings, WindZone, ReflectionProbe, Gizmos): nothing is
// drawn, but every value the scripts set is kept and can be read back; cameras compute their frustum.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's rendering and animation classes. Materials, shader globals, meshes and
    /// animator parameters are held in fields or dictionaries. Mesh getters and setters copy their
    /// arrays. ParticleSystem and Animation advance their own clocks in EngineUpdate.
    /// Host.ResetRendering clears shader globals and restores the RenderSettings and Gizmos
    /// defaults.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        /// <summary>
        /// Any name yields a shader here, created on first call and reused afterwards, unlike
        /// Unity, where Shader.Find gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
        public static float GetGlobalFloat(string name) { object v; return globals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public static Vector4 GetGlobalVector(string name) { object v; return globals.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public static Texture GetGlobalTexture(string name) { object v; return globals.TryGetValue(name, out v) ? v as Texture : null; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
        }

        private T Get<T>(string name, T fallback) { object v; return props.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { props[name] = (Vector4)value; }
        public Color GetColor(string name) { return Get(name, Vector4.zero); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        private Material shared;
        private bool instanced;
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get { return shared; } set { shared = value; instanced = false; } }
        // Like Unity, the first read of `material` gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    shared = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector2[] uv0 = new Vector2[0];
        private Vector4[] tans = new Vector4[0];
        private Color[] cols = new Color[0];
        private int[] tris = new int[0];

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
        public Vector4[] tangents { get { return Copy(tans); } set { tans = Copy(value); } }
        public Vector2[] uv { get { return Copy(uv0); } set { uv0 = Copy(value); } }
        public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
        public int[] triangles
        {
            get { return Copy(tris); }
            set
            {
                if (value != null && value.Any(i => i < 0 || i >= verts.Length))
                { Debug.LogError("Mesh.triangles is out of bounds of the vertices"); return; }
                tris = Copy(value);
            }
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored and every array is emptied, whereas in Unity the flag keeps
        /// the mesh's vertex attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; tans = new Vector4[0];
            uv0 = new Vector2[0]; cols = new Color[0]; tris = new int[0];
        }
        // Rendering is state only and nothing reads normals: none are kept.
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        private float aspectValue = -1f;
        /// <summary>
        /// Until a positive value is set, aspect is a fixed 16:9 (about 1.778) here, while Unity
        /// derives it from the screen or target texture size.
        /// </summary>
        public float aspect { get { return aspectValue > 0f ? aspectValue : 16f / 9f; } set { aspectValue = value; } }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects())
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (Component c in go.components)
                        if (c is Camera && !c.destroyed && ((Camera)c).enabled) return (Camera)c;
                }
                return null;
            }
        }

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        private Vector2 HalfExtents(float distance)
        {
            float h = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public Texture cookie { get; set; }
    }

    public sealed class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float windPulseMagnitude { get; set; } = 0.5f;
        public float windPulseFrequency { get; set; } = 0.01f;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static Material skybox { get; set; }

        internal static void ResetState()
        {
            fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogDensity = 0.01f;
            fogStartDistance = 0f; fogEndDistance = 300f;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); ambientIntensity = 1f; skybox = null;
        }
        static RenderSettings() { ResetState(); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public sealed class ParticleSystem : Component
    {
        public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public float Evaluate(float time) { return Evaluate(time, 0.5f); }
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                    case ParticleSystemCurveMode.TwoCurves: return curve == null ? 0f : curve.Evaluate(time) * curveMultiplier;
                    default: return constantMax;
                }
            }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // Module structs hold the system and write through to it, as Unity's do.
        public struct MainModule
        {
            internal ParticleSystem ps;
            public MinMaxCurve startSize { get { return ps.startSizeValue; } set { ps.startSizeValue = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public MinMaxCurve rate { get { return ps.rateValue; } set { ps.rateValue = value; } }
        }

        private float durationValue = 5f, simulationSpeedValue = 1f, playTime, emitDebt;
        private bool loopValue = true, emissionEnabled = true, playing, paused, emitting;
        private MinMaxCurve startLifetimeValue = 5f, startSpeedValue = 5f, startSizeValue = 1f, rateValue = 10f;
        private int maxParticlesValue = 1000;
        private readonly List<float> lifetimes = new List<float>();

        public MainModule main { get { return new MainModule { ps = this }; } }
        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public float startSpeed { get { return startSpeedValue.constant; } set { startSpeedValue = value; } }

        public bool isPlaying { get { return playing; } }
        public int particleCount { get { return lifetimes.Count; } }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.paused && !ps.playing) { ps.playTime = 0f; ps.emitDebt = 0f; }
                ps.playing = true; ps.paused = false; ps.emitting = true;
            }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.playing = false; ps.paused = false; ps.emitting = false; }
        }
        /// <summary>
        /// Only one remaining lifetime per particle is recorded, taken from startLifetime at the
        /// current fraction of the duration; unlike Unity, no positions, velocities or sizes are
        /// simulated.
        /// </summary>
        public void Emit(int count)
        {
            float life = startLifetimeValue.Evaluate(durationValue > 0f ? playTime / durationValue : 0f);
            for (int i = 0; i < count && lifetimes.Count < maxParticlesValue; i++) lifetimes.Add(life);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (paused) return;
            float dt = deltaTime * simulationSpeedValue;
            for (int i = lifetimes.Count - 1; i >= 0; i--)
            {
                lifetimes[i] -= dt;
                if (lifetimes[i] <= 0f) lifetimes.RemoveAt(i);
            }
            if (!playing) return;
            if (emitting && emissionEnabled)
            {
                emitDebt += rateValue.Evaluate(playTime / durationValue) * dt;
                int n = (int)emitDebt;
                if (n > 0) { emitDebt -= n; Emit(n); }
            }
            playTime += dt;
            if (playTime >= durationValue)
            {
                if (loopValue) playTime -= durationValue;
                else { playTime = durationValue; emitting = false; }
            }
            if (!emitting && lifetimes.Count == 0) playing = false;
        }
    }

    /// <summary>
    /// Only parameter values are stored here, and speed is kept but unused; unlike Unity's
    /// Animator, no state machine runs and no clips are evaluated.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;

        private T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { parameters[name] = value; }
    }

    public sealed class AnimationClip : Object
    {
        // One curve recorded by SetCurve.
        public sealed class Binding
        {
            public string path { get; internal set; }
            public Type type { get; internal set; }
            public string propertyName { get; internal set; }
            public AnimationCurve curve { get; internal set; }
        }

        private readonly List<Binding> bindings = new List<Binding>();
        private float setLength = -1f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public IList<Binding> curves { get { return bindings.AsReadOnly(); } }
        // From the curves' last keys, unless the host sets a length for a clip without curves.
        public float length
        {
            // Unity's AnimationClip.length is read-only; this setter exists only in the stub.
            set { setLength = value; }
            get
            {
                if (setLength >= 0f) return setLength;
                float end = 0f;
                foreach (Binding b in bindings)
                    foreach (Keyframe k in b.curve.keys) end = Mathf.Max(end, k.time);
                return end;
            }
        }

        // A null curve removes the binding, as in Unity.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.propertyName == propertyName);
            if (curve != null) bindings.Add(new Binding { path = relativePath, type = type, propertyName = propertyName, curve = curve });
        }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();
        private bool started;
        private AnimationClip defaultClip;
        public AnimationClip clip { get { return defaultClip; } set { defaultClip = value; StateOf(value); } }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode });
            if (defaultClip == null) defaultClip = clip;
        }
        public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

        private AnimationState StateOf(AnimationClip c)
        {
            if (c == null) return null;
            AnimationState s = states.FirstOrDefault(x => x.clip == c) ?? this[c.name];
            if (s == null) { AddClip(c, c.name); s = this[c.name]; }
            return s;
        }

        // Playing keeps the state's time; Stop rewinds it, as in Unity.
        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return clip != null && Play(StateOf(clip).name, mode); }
        /// <summary>
        /// The mode argument is ignored: every other enabled state is stopped and rewound. In
        /// Unity, PlayMode.StopSameLayer stops only the states on the same layer.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            started = true;
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (AnimationState other in states) if (other != s && other.enabled) { other.enabled = false; other.time = 0f; }
            s.enabled = true; s.weight = 1f;
            return true;
        }
        public void Stop() { started = true; foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { started = true; AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!started) { started = true; if (playAutomatically && clip != null) Play(); }
            foreach (AnimationState s in states)
            {
                if (!s.enabled) continue;
                s.time += deltaTime * s.speed;
                WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                float len = s.length;
                if ((w == WrapMode.Default || w == WrapMode.Once) && (s.time >= len && s.speed > 0f || s.time <= 0f && s.speed < 0f))
                { s.enabled = false; s.time = 0f; }
                else if (w == WrapMode.ClampForever) s.time = Mathf.Clamp(s.time, 0f, len);
            }
        }
    }

    public static partial class Host
    {
        static partial void ResetRendering()
        {
            Shader.globals.Clear();
            RenderSettings.ResetState();
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }
    }
}
