// Stand-in for the Unity engine (not rebuilt): only the members that the scripts, Web, TableRowOver and the
// example call, doing the real work the jobs need: hierarchy, clone, components, frames, coroutines, PlayerPrefs.
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// The copy keeps the original's name, where Unity appends "(Clone)". It also gets a new
        /// transform, so localScale and other transform values are not copied as Unity copies them.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            foreach (var c in original.components) copy.Add(c.Clone());
            foreach (Transform child in original.transform) Instantiate(child.gameObject, copy.transform);
            copy.transform.parent = parent;
            return copy;
        }

        // Unity destroys at the end of the frame; here at once (a transform's children are enumerated from a copy).
        public static void Destroy(GameObject obj)
        {
            obj.transform.parent = null;
            MonoBehaviour.scene.RemoveAll(b => b.transform.IsChildOf(obj.transform));
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public readonly RectTransform transform;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity would also call OnEnable or OnDisable and stop
        /// coroutines on deactivation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => transform is T t ? t : components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) MonoBehaviour.scene.Add(b);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new();
        Transform parentTransform;
        public Vector3 localScale = new(1, 1, 1);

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

        public bool IsChildOf(Transform parent) => this == parent || this.parent != null && this.parent.IsChildOf(parent);
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> scene = new();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float until)> waiting = new();
        static float time;
        bool started;

        /// <summary>
        /// Runs at once up to the first WaitForSeconds. Any other yield, such as yield return null,
        /// does not wait a frame here as it does in Unity.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Step(this, routine);

        static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is WaitForSeconds wait)
                {
                    waiting.Add((owner, routine, time + wait.seconds));
                    return;
                }
            }
        }

        // The host's frame, for behaviours whose object is active: Start for those new, then Update; then the coroutines whose wait is over.
        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            var active = scene.Where(b => b.gameObject.activeInHierarchy).ToList();
            // Only Start and Update are called; Awake, OnEnable and Unity's other messages are
            // not.
            foreach (var b in active.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in active.Where(scene.Contains)) b.Call("Update");
            foreach (var w in waiting.Where(w => w.until <= time).ToList())
            {
                waiting.Remove(w);
                if (scene.Contains(w.owner)) Step(w.owner, w.routine);
            }
        }

        void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    public class WaitForSeconds(float seconds)
    {
        internal readonly float seconds = seconds;
    }

    public class AsyncOperation { }

    public class Camera : Component
    {
        public float orthographicSize;
    }

    public class AudioClip : Object { }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z);

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color yellow => new(1, 0.92f, 0.016f, 1);
        public static Color white => new(1, 1, 1, 1);
    }

    public record struct Color32(byte r, byte g, byte b, byte a)
    {
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Screen
    {
        public static int width = 1024, height = 768;
        public static void SetResolution(int width, int height, bool fullscreen) => (Screen.width, Screen.height) = (width, height);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    // Kept in a small JSON file (read again when the host sets another path), so a saved value lasts from one start to the next.
    public static class PlayerPrefs
    {
        public static string path = "playerprefs.json";
        static (string path, JsonObject values) prefs;

        static JsonObject Values => prefs.path == path ? prefs.values
            : (prefs = (path, File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject())).values;

        public static string GetString(string key) => (string)Values[key] ?? "";
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllText(path, Values.ToJsonString());
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new() { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public class ExecuteInEditMode : Attribute { }

    public class RequireComponent(Type type) : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Set by the host: builds the scene of that build index.
        public static Action<int> sceneBuilder;

        /// <summary>
        /// Builds the new scene at once, where Unity loads it at the end of the frame. The old
        /// objects are not destroyed here; their behaviours and waiting coroutines are just
        /// dropped.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            MonoBehaviour.scene.Clear();
            MonoBehaviour.waiting.Clear();
            sceneBuilder(sceneBuildIndex);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}
