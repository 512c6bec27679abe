// Stand-in for UnityEngine and UnityEngine.Networking, the engine of the host game: objects in one scene list,
// components, vectors, time, console logging, coroutines on a worker thread, and the game's assets in Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public string name;
        bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Components are shallow copies, so a reference field such as a list or PhotonView is
            // shared with the original. Unity gives the clone its own copies of serialized data.
            foreach (var component in original.components)
                copy.Add((Component)component.MemberwiseClone());
            Debug.Log($"Instantiated {copy.name} at {position}");
            return copy;
        }

        /// <summary>
        /// The object is removed and its OnDestroy methods run at once, while Unity defers the
        /// destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            lock (GameObject.scene) GameObject.scene.Remove(obj);
            obj.destroyed = true;
            foreach (var component in obj.components)
            {
                component.destroyed = true;
                component.GetType().GetMethod("OnDestroy", Flags)?.Invoke(component, null);
            }
            Debug.Log($"Destroyed {obj.name}");
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            lock (GameObject.scene) return GameObject.scene.SelectMany(obj => obj.components).OfType<T>().ToArray();
        }

        internal static void Awake(Component component) => component.GetType().GetMethod("Awake", Flags)?.Invoke(component, null);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            if (inScene)
                lock (scene) scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Awake(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // The stand-in has no child objects, so the search covers the object itself, which Unity's searches first.
        public T GetComponentInChildren<T>() where T : Component => GetComponent<T>();

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            lock (scene) return scene.Where(obj => obj.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class MonoBehaviour : Component
    {
        // Steps the routine on a worker thread, waiting out each WaitForSeconds that it yields.
        public void StartCoroutine(IEnumerator routine) => Task.Run(async () =>
        {
            // The routine runs on a worker thread rather than on Unity's main thread. A yield of
            // anything other than WaitForSeconds resumes immediately instead of waiting for the
            // next frame.
            while (routine.MoveNext())
                if (routine.Current is WaitForSeconds wait)
                    await Task.Delay(TimeSpan.FromSeconds(wait.seconds));
        });
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static readonly Quaternion identity = new Quaternion { w = 1 };
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Resources
    {
        // The game's assets that the plug-in asks for, at their Resources paths.
        static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        static Resources()
        {
            Add("Items/Item Mine Explosive", "Phys Grab Object", 0);
            Add("Items/Item Grenade Explosive", "Phys Grab Object", 0);
            Add("Items/Item Health Pack", "Phys Grab Object", 0);
            Add("Enemies/Enemy - Gnome", "Enemy", 0);
            Add("Valuables/01 Tiny/Valuable Diamond", "Phys Grab Object", 3000);
            Add("Valuables/02 Small/Valuable Vase", "Phys Grab Object", 800);
            Add("Valuables/03 Medium/Valuable Clock", "Phys Grab Object", 1500);
        }

        static void Add(string path, string tag, float value)
        {
            var prefab = new GameObject(Path.GetFileName(path), false) { tag = tag };
            if (value > 0)
                prefab.AddComponent<ValuableObject>().dollarValueCurrent = value;
            assets[path] = prefab;
        }

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public class AudioClip : Object
    {
        internal byte[] data;
    }

    public enum AudioType { WAV }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loading a scene drops the objects of the one before.
        public static void LoadScene(string sceneName)
        {
            // The old objects are dropped at once, while Unity finishes a LoadScene only in the
            // next frame.
            lock (GameObject.scene) GameObject.scene.Clear();
            Debug.Log($"Scene {sceneName} loaded");
        }
    }
}

namespace UnityEngine.Networking
{
    // Reads the file that the URI names.
    public class UnityWebRequest : IDisposable
    {
        internal string uri;
        internal byte[] data;
        public bool isDone { get; private set; }

        public void SendWebRequest()
        {
            // The file is read synchronously and nothing is returned, while Unity's SendWebRequest
            // returns an asynchronous operation that completes later.
            data = File.ReadAllBytes(uri.StartsWith("file:") ? new Uri(uri).LocalPath : uri);
            isDone = true;
        }

        public void Dispose() => data = null;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { uri = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        /// <summary>
        /// The clip only holds the raw file bytes, while Unity decodes the audio into a playable
        /// clip.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www) => new AudioClip { name = Path.GetFileName(www.uri), data = www.data };
    }
}
