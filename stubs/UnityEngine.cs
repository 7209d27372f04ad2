// Stand-in for the Unity engine (UnityEngine): the objects, maths, time, preferences and log that
// the project's scripts call, and Player, the engine's part: the scene and its frame loop. Unity
// can't be had here; only the members that the scripts use are written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        /// <summary>
        /// Only the bool conversion reads this flag. == and != are not overloaded here, so a
        /// destroyed object still compares unequal to null, while Unity's Object reports it equal
        /// to null.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A missing or destroyed object tests false.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>Of the component types, only RectTransform is taken: it replaces the Transform, as on UI objects.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Player.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IEnumerable<Component> Components => components;

        /// <summary>
        /// Only the flag changes here. Unity sends OnEnable or OnDisable at once, and Awake on
        /// first activation; here Awake waits for the next Player.Frame.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object and its descendants in hierarchy order, active ones only.</summary>
        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants()
            .Where(t => t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject.Components.OfType<T>()).ToArray();
    }

    /// <summary>Positions and rotations are kept in world space; a parent groups objects only.</summary>
    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public void Rotate(Vector3 eulers) => rotation *= Quaternion.Euler(eulers.x, eulers.y, eulers.z);

        internal IEnumerable<Transform> SelfAndDescendants() =>
            new[] { this }.Concat(children.SelectMany(c => c.SelfAndDescendants()));
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag. Unity sends OnEnable and OnDisable when it changes; here a change only
        /// decides whether Start, Update and LateUpdate are sent.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        sealed class Routine
        {
            public IEnumerator body;
            public int startFrame;
        }

        readonly List<Routine> routines = new List<Routine>();
        readonly List<(string method, float time)> invokes = new List<(string, float)>();
        internal bool awoken, started;

        /// <summary>Runs the routine to its first yield at once; `yield return null` resumes it the next frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var entry = new Routine { body = routine, startFrame = Player.frameCount };
            routines.Add(entry);
            if (!Player.Step(routine))
            {
                routines.Remove(entry);
            }
        }

        public void StopCoroutine(IEnumerator routine) => routines.RemoveAll(r => r.body == routine);

        /// <summary>Calls the method of that name, whatever its access, once the delay in seconds has passed.</summary>
        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.realtimeSinceStartup + time));

        internal void RunCoroutines()
        {
            foreach (var routine in routines.ToArray())
            {
                if (routine.startFrame != Player.frameCount && routines.Contains(routine) && !Player.Step(routine.body))
                {
                    routines.Remove(routine);
                }
            }
        }

        internal void RunDueInvokes()
        {
            // Due times are read on the real clock. Unity's Invoke follows scaled game time, so a
            // time scale changes it there but not here.
            foreach (var due in invokes.Where(i => i.time <= Time.realtimeSinceStartup).ToArray())
            {
                invokes.Remove(due);
                Player.Send(this, due.method);
            }
        }
    }

    public class ScriptableObject : Object { }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Degrees about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var p = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(p.x, p.y, p.z);
        }
    }

    public static class Mathf
    {
        /// <summary>Halves go to the even number, as in Unity.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    /// <summary>The player's log, written to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float lastFrameTime = -1;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float deltaTime { get; private set; }

        internal static void BeginFrame()
        {
            float now = realtimeSinceStartup;
            // Real seconds since the previous frame, 0 on the first. Unity scales deltaTime by
            // timeScale and caps it at maximumDeltaTime; this does neither, so a long frame gives
            // a long step.
            deltaTime = lastFrameTime < 0 ? 0 : now - lastFrameTime;
            lastFrameTime = now;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at false, as in a built player; Unity gives true when run in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static string productName => "CaptureWorkstation";

        /// <summary>The address last handed to the system browser.</summary>
        public static string lastOpenedURL { get; private set; }

        /// <summary>Ends the player after the current frame.</summary>
        public static void Quit() => Player.quitRequested = true;

        /// <summary>Stand-in for the system browser: there is none here, so it says which address it opens.</summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.WriteLine("Browser: opening " + url);
        }
    }

    /// <summary>Kept in a JSON file, so values survive a restart.</summary>
    public static class PlayerPrefs
    {
        static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.productName, "PlayerPrefs.json");
        static Dictionary<string, string> values;

        /// <summary>The file that holds the preferences; tests point it at one of their own.</summary>
        public static string filePath
        {
            get => file;
            set { file = value; values = null; }
        }

        static Dictionary<string, string> Values => values ??= File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string value) ? value : defaultValue;
        /// <summary>
        /// Reads the stored string, so a value set with SetString that parses as a number comes
        /// back here too. Unity keeps ints and strings apart and gives the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            // Each set writes the whole file at once. Unity holds changes in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public fields and public properties. Unity's JsonUtility writes
        /// public fields and those marked SerializeField, never properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip
        {
            name = name,
            samples = lengthSamples,
            channels = channels,
            frequency = frequency,
            data = new float[lengthSamples * channels]
        };

        /// <summary>Copies interleaved samples from offsetSamples on into data.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    /// <summary>Stand-in for the microphone, a device: none is attached here, so it records silence.</summary>
    public static class Microphone
    {
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) =>
            AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>
    /// The engine's part: the scene's objects and the frame loop. Once a scene's fields are set,
    /// each Frame sends Awake to new active components, Start before a component's first Update,
    /// then Update, the coroutines, due Invokes and LateUpdate. Shutdown sends OnApplicationQuit and
    /// OnDestroy and empties the scene. Message methods are found by name whatever their access, and
    /// an exception thrown in one is logged while the frame goes on.
    /// </summary>
    public static class Player
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static int frameCount { get; private set; }
        /// <summary>Set by Application.Quit: the one who runs the frames stops and calls Shutdown.</summary>
        public static bool quitRequested { get; internal set; }

        internal static void Add(GameObject gameObject) => scene.Add(gameObject);

        public static void Frame()
        {
            frameCount++;
            Time.BeginFrame();
            foreach (var behaviour in Active().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            foreach (var behaviour in Active().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Each(b => b.enabled, b => Send(b, "Update"));
            // An inactive object's coroutines are skipped and pick up again once it is active.
            // Unity stops them when the object is deactivated.
            Each(b => true, b => b.RunCoroutines());
            Each(b => true, b => b.RunDueInvokes());
            Each(b => b.enabled, b => Send(b, "LateUpdate"));
        }

        public static void Shutdown()
        {
            Each(b => true, b => Send(b, "OnApplicationQuit"));
            foreach (var gameObject in scene.ToArray())
            {
                foreach (var behaviour in gameObject.Components.OfType<MonoBehaviour>().Where(b => b.awoken))
                {
                    Send(behaviour, "OnDestroy");
                }
                foreach (var component in gameObject.Components)
                {
                    component.destroyed = true;
                }
                gameObject.destroyed = true;
            }
            scene.Clear();
            quitRequested = false;
        }

        static MonoBehaviour[] Active() => scene.ToArray()
            .Where(g => g.activeInHierarchy)
            .SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToArray();

        static void Each(Func<MonoBehaviour, bool> filter, Action<MonoBehaviour> action)
        {
            foreach (var behaviour in Active().Where(b => b.started && filter(b)))
            {
                action(behaviour);
            }
        }

        internal static void Send(MonoBehaviour target, string message)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }
}
