// Stand-in for the Unity engine (not the engine itself): the components, the static services and the
// input that the game's scripts use. State that the real engine gets from a device (input, the
// screen) is set by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class Time
    {
        /// <summary>The frame's step times timeScale.</summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1f;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        // Set by the host.
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool mouseDown;
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => button == 0 && mouseDown;
    }

    public static class Screen
    {
        public static int width = 800;
        public static int height = 600;
    }

    public class Camera : Behaviour
    {
        public static Camera main = new Camera();

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    public static class Application
    {
        static string path;

        /// <summary>A folder under the user's local application data unless the host or a test sets another.</summary>
        public static string persistentDataPath
        {
            get
            {
                path ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "002_Client");
                Directory.CreateDirectory(path);
                return path;
            }
            set => path = value;
        }
    }

    /// <summary>Keeps its values in a file in the persistent data folder on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    values = System.IO.File.Exists(File)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>Serves what the host registered under a path, as the engine's asset folders would.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();

        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.TryGetValue(path, out var list) ? list.OfType<T>().ToArray() : new T[0];
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool playing;
        float startedAt;

        /// <summary>A looping source plays until stopped, another for its clip's length.</summary>
        public bool isPlaying => playing && (loop || (clip && Engine.realtime < startedAt + clip.length));

        public void Play()
        {
            playing = true;
            startedAt = Engine.realtime;
        }

        public void Stop() => playing = false;
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class Light : Behaviour { }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float startSize = 1f;
        public float startSpeed = 5f;
        public Color startColor = Color.white;
        public int particleCount;

        public void Emit(int count) => particleCount += count;
    }

    public class Animator : Behaviour
    {
        /// <summary>The last state played, for the host to show.</summary>
        public string state;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void Play(string stateName) => state = stateName;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;

        /// <summary>A force on a body of mass 1 over the frame.</summary>
        public void AddForce(Vector2 force) => velocity = (Vector3)velocity + (Vector3)force * Time.deltaTime;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal virtual float Radius => 0f;

        /// <summary>The body on this object or the nearest parent's.</summary>
        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t; t = t.parent)
                    if (t.GetComponent<Rigidbody2D>() is Rigidbody2D body) return body;
                return null;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float Radius => radius;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }
}
