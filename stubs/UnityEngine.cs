// Stand-in for the Unity engine: only the members that WelviRel calls, plus the least that the host needs.
// There is no player loop, renderer or speaker: the host runs frames with Time.RunFrames, and what an
// AudioSource or ParticleSystem played is kept in a list and printed, not heard or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        private bool destroyed;
        internal bool isAsset;

        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // The object is taken away at the end of the first frame that ends t seconds from now.
        public static void Destroy(Object obj, float t = 0f) => pendingDestroys.Add((obj, Time.time + t));

        // As in the engine, an object that a bundle loaded, or a part of one, is only destroyed when asked for.
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj.IsAsset && !allowDestroyingAssets)
            {
                Debug.LogError($"Refused to destroy asset {obj.name}: allowDestroyingAssets is false");
                return;
            }
            obj.DestroyNow();
        }

        internal virtual bool IsAsset => isAsset;

        internal virtual void DestroyNow() => destroyed = true;

        internal static void DestroyDue()
        {
            foreach (var pending in pendingDestroys.Where(p => p.due <= Time.time).ToList())
            {
                pendingDestroys.Remove(pending);
                pending.obj.DestroyNow();
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        /// <summary>
        /// Only the flag changes here; in Unity, activating or deactivating also runs OnEnable or
        /// OnDisable on the components and switches the children off in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake runs here even on an inactive GameObject; Unity holds it back until the object is
        /// first activated.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // As in the engine, the new component's Awake runs at once, even when it is private.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal void RemoveComponent(Component component) => components.Remove(component);

        // A copy with copies of its components and children, in the same active state.
        internal GameObject Copy()
        {
            var copy = new GameObject(name) { layer = layer, tag = tag, activeSelf = activeSelf };
            copy.components.Clear();
            foreach (Component component in components)
            {
                copy.components.Add(component.CopyTo(copy));
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component component in components.ToList())
            {
                component.DestroyNow();
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override bool IsAsset => gameObject.isAsset;

        internal virtual Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }

        internal override void DestroyNow()
        {
            gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Transform : Component, IEnumerable
    {
        private List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The transform joins the new parent's children but is never taken from an earlier parent
        /// and records no parent; Unity moves it and tracks transform.parent.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);

        /// <summary>
        /// Only a direct child with exactly this name is found; Unity's Find also follows paths
        /// such as a/b.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component CopyTo(GameObject owner)
        {
            var copy = (Transform)base.CopyTo(owner);
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        // As in the engine, the coroutine runs to its first yield at once; each frame then steps it once.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (routine.MoveNext())
            {
                running.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => running.Remove(coroutine);

        /// <summary>
        /// A coroutine is stepped once a frame whatever it yields, and it keeps running after its
        /// MonoBehaviour is destroyed; in Unity a yielded WaitForSeconds or nested coroutine
        /// decides when it resumes, and destroying the object ends it.
        /// </summary>
        internal static void StepCoroutines()
        {
            foreach (Coroutine coroutine in running.ToList())
            {
                if (running.Contains(coroutine) && !coroutine.routine.MoveNext())
                {
                    running.Remove(coroutine);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator routine;

        internal Coroutine(IEnumerator routine) => this.routine = routine;
    }

    public class ScriptableObject : Object { }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        // Stand-in only: the host runs frames. Each moves the clock, steps every running coroutine once and
        // takes away what is due to be destroyed.
        public static void RunFrames(int count, float frameTime = 0.05f)
        {
            for (int i = 0; i < count; i++)
            {
                deltaTime = frameTime;
                time += frameTime;
                MonoBehaviour.StepCoroutines();
                Object.DestroyDue();
            }
        }
    }

    /// <summary>
    /// With no == operator here, comparing two vectors needs every component exactly equal, while
    /// Unity's Vector3 == allows a tiny tolerance.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Math.Max(0f, Math.Min(1f, t)));

        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) =>
            new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    public struct LayerMask
    {
        // The engine's built-in layers; a game's own layers have no names here.
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static string LayerToName(int layer) => layer >= 0 && layer < builtInLayers.Length ? builtInLayers[layer] : "";
    }

    public enum RigidbodyConstraints { None = 0 }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
    }

    /// <summary>
    /// Collider is a plain class in this stub, so it can be added itself; in Unity it is abstract
    /// and only subclasses such as BoxCollider can be added.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger, enabled = true;
    }

    public class Camera : Component { }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public static readonly List<(AudioSource source, AudioClip clip)> played = new List<(AudioSource, AudioClip)>();

        public void PlayOneShot(AudioClip clip)
        {
            played.Add((this, clip));
            Console.WriteLine($"[AudioSource] {name} played {clip.name}");
        }
    }

    public class AssetBundle : Object
    {
        // Stand-in only: a bundle file lists its asset names, one a line; the assets stay in this process,
        // kept under the file's full path by the host that built it.
        private static readonly Dictionary<string, Dictionary<string, Object>> built = new Dictionary<string, Dictionary<string, Object>>();
        private string[] assetNames;
        private Dictionary<string, Object> assets;

        public static void Build(string path, Dictionary<string, Object> assets)
        {
            File.WriteAllLines(path, assets.Keys);
            built[Path.GetFullPath(path)] = assets;
        }

        /// <summary>
        /// A bundle loads here any number of times; Unity refuses a second load of a bundle that is
        /// still loaded and returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            built.TryGetValue(Path.GetFullPath(path), out Dictionary<string, Object> assets);
            assets = assets ?? new Dictionary<string, Object>();
            foreach (Object asset in assets.Values) asset.isAsset = true;
            return new AssetBundle { assetNames = File.ReadAllLines(path), assets = assets };
        }

        public string[] GetAllAssetNames() => assetNames;

        /// <summary>
        /// Only the exact name given at Build matches; Unity's lookup ignores case and also accepts
        /// an asset's bare file name.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }

    public class Shader : Object
    {
        // The engine's shaders are not here, so any name is found.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) => this.shader = shader;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere, Cone }
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystem : Component
    {
        public static readonly List<ParticleSystem> played = new List<ParticleSystem>();
        public readonly MainModule main = new MainModule();
        public readonly EmissionModule emission = new EmissionModule();
        public readonly ShapeModule shape = new ShapeModule();
        public readonly RotationOverLifetimeModule rotationOverLifetime = new RotationOverLifetimeModule();
        public readonly ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public bool isPlaying { get; private set; }

        // As in the engine, a particle system brings its renderer.
        private void Awake()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        public void Play()
        {
            isPlaying = true;
            played.Add(this);
            Console.WriteLine($"[ParticleSystem] {name} played, burst of {emission.bursts.Sum(b => b.count)}");
        }

        /// <summary>
        /// Both arguments are ignored and no particles are ever simulated; only isPlaying falls to
        /// false.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public class MainModule
        {
            public float duration, gravityModifier;
            public MinMaxCurve startLifetime, startSpeed, startSize, startRotation, startSizeX, startSizeY, startSizeZ;
            public int maxParticles;
            public bool loop, startSize3D;
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxGradient startColor;
        }

        public class EmissionModule
        {
            public float rateOverTime;
            public Burst[] bursts = new Burst[0];

            public void SetBursts(Burst[] bursts) => this.bursts = bursts;
        }

        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float angle, radius;
        }

        public class RotationOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve z;
        }

        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }

        public struct Burst
        {
            public float time;
            public short count;

            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }
        }
    }

    public class ParticleSystemRenderer : Component
    {
        public ParticleSystemRenderMode renderMode;
        public Material material;
    }
}
