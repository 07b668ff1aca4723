// Stand-in for the Unity engine (UnityEngine): the members the game and the host call, for its
// objects, math, input, audio, preferences and downloads. The player loop and the 2D physics step
// are in Engine.cs. Nothing is drawn.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Like Unity, a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        internal bool _destroyed;

        public string name { get; set; }

        /// <summary>
        /// Only a GameObject is passed on: a component or clip given here reaches Engine.Destroy as
        /// null, whereas Unity destroys a component or asset given to it.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj as GameObject);

        public static void DestroyObject(Object obj) => Engine.Destroy(obj as GameObject);

        /// <summary>
        /// The cast throws InvalidCastException unless original is a GameObject, while Unity can
        /// also clone a component or other asset.
        /// </summary>
        public static Object Instantiate(Object original) => Engine.Instantiate((GameObject)original);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Live().SelectMany(o => o._components).OfType<T>().ToArray();

        /// <summary>
        /// The cast throws for anything but a GameObject, while Unity also accepts a component and
        /// keeps the object it sits on.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target)._kept = true;

        internal Object Copy() => (Object)MemberwiseClone();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed, bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true, _kept, _prefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { _gameObject = this };
            _components.Add(transform);
            Engine.Add(this);
        }

        public string tag { get; set; } = "Untagged";

        public Transform transform { get; }

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool InPrefab => _prefab || (transform.parent != null && transform.parent.gameObject.InPrefab);

        public void SetActive(bool value)
        {
            if (_active != value)
            {
                _active = value;
                Engine.SendInHierarchy(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform._children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public string tag => _gameObject.tag;

        public Renderer renderer => GetComponent<Renderer>();

        public AudioSource audio => GetComponent<AudioSource>();

        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();

        public T GetComponent<T>() where T : class => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class => _gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool _started;

        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    /// <summary>
    /// World position is the parent's plus the local one: no rotation or scale.
    /// </summary>
    public sealed class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Vector3 eulerAngles { get; set; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                var world = position;
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
                position = world;
            }
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void Translate(Vector3 translation) => position += translation;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object other) => other is Vector2 v && this == v;

        public override int GetHashCode() => (x, y).GetHashCode();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;

        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public struct Bounds
    {
        public Vector3 min, max;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>
        /// The int version leaves out max, the float version takes it in.
        /// </summary>
        public static int Range(int min, int max) => _random.Next(min, max);

        /// <summary>
        /// NextDouble stays below 1, so max itself is not returned here, while Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public enum TouchPhase
    {
        Began
    }

    public enum KeyCode
    {
        Escape
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// The host taps and presses keys for the next frame; the engine clears them after it.
    /// There is no mouse.
    /// </summary>
    public static class Input
    {
        internal static readonly List<Touch> _touches = new List<Touch>();
        internal static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();

        public static void Tap(Vector2 screenPosition) => _touches.Add(new Touch { position = screenPosition, phase = TouchPhase.Began });

        public static void Press(KeyCode key) => _keys.Add(key);

        public static bool GetMouseButtonDown(int button) => false;

        public static int touchCount => _touches.Count;

        public static Touch GetTouch(int index) => _touches[index];

        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 640 by 960 pixels, unlike Unity, which reports the real window or display size.
        /// </summary>
        public static int width => 640;

        public static int height => 960;
    }

    /// <summary>
    /// An orthographic camera: it sees orthographicSize units above and below its position.
    /// </summary>
    public sealed class Camera : Component
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// Returns the first Camera among live objects whatever its tag, while Unity returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = halfHeight * Screen.width / Screen.height;
            var centre = transform.position;
            return new Vector3((position.x - centre.x + halfWidth) / (2 * halfWidth), (position.y - centre.y + halfHeight) / (2 * halfHeight), position.z);
        }
    }

    /// <summary>
    /// Its bounds are centred on its object's position, with the size the scene gives it.
    /// </summary>
    public sealed class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Vector2 size = new Vector2(1f, 1f);

        public Bounds bounds => new Bounds { min = transform.position - (Vector3)(size * 0.5f), max = transform.position + (Vector3)(size * 0.5f) };
    }

    /// <summary>
    /// Of mass 1: a force changes the velocity over one physics step.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;

        public void AddForce(Vector2 force) => velocity += force * Engine.FixedDeltaTime;
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public sealed class Collision2D
    {
        public GameObject gameObject;
        public ContactPoint2D[] contacts;
    }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// Plays nothing: each sound is logged by its clip's name.
    /// </summary>
    public sealed class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("Music: " + clip.name + (loop ? " (loop)" : ""));
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.Log("Music stopped: " + clip.name);
        }

        public void PlayOneShot(AudioClip clip, float volume) => Debug.Log("Sound: " + clip.name);
    }

    /// <summary>
    /// Kept in playerprefs.txt beside the program, so they last between runs.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string _path = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");
        private static Dictionary<string, int> _values;

        private static Dictionary<string, int> Values => _values ??= File.Exists(_path)
            ? File.ReadAllLines(_path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) => Values.TryGetValue(key, out var value) ? value : 0;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void Save() => File.WriteAllLines(_path, Values.Select(pair => pair.Key + "=" + pair.Value));

        public static void DeleteAll()
        {
            Values.Clear();
            File.Delete(_path);
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static void Quit() => Engine.QuitRequested = true;

        public static void LoadLevel(string name) => Engine.LevelToLoad = name;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Downloads on a worker thread; a coroutine that yields it waits until it is done. A url that
    /// is not http(s) is read as a file, relative to the program's folder, without its query.
    /// </summary>
    public sealed class WWW
    {
        private readonly Task<byte[]> _download;

        public WWW(string url)
        {
            _download = Task.Run(() => Read(url));
        }

        public bool isDone => _download.IsCompleted;

        public string error => _download.IsFaulted ? _download.Exception.InnerException.Message : null;

        public Texture2D texture => new Texture2D(_download.Result);

        private static byte[] Read(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                using var client = new HttpClient();
                return client.GetByteArrayAsync(url).Result;
            }
            var path = url.Replace("file://", "").Split('?')[0];
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, path));
        }
    }

    /// <summary>
    /// Reads only the size from the PNG header.
    /// </summary>
    public sealed class Texture2D : Object
    {
        internal Texture2D(byte[] png)
        {
            width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
        }

        public int width { get; }

        public int height { get; }
    }
}
