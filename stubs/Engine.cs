// A plain stand-in for the Unity engine: time, input, saved values, logging, physics bodies,
// terrain, camera, sound and animation. Nothing is heard or drawn and no physics is simulated;
// each part keeps the state that the scripts set and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    public static class Time
    {
        public const float FrameSeconds = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime => FrameSeconds;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameSeconds;
            deltaTime = FrameSeconds * timeScale;
            time += deltaTime;
            unscaledTime += FrameSeconds;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
        }
    }

    public enum KeyCode { W, S, UpArrow, DownArrow, R, N, F, U, Space, Escape }

    public static class Input
    {
        internal static KeyCode[] down = Array.Empty<KeyCode>();
        internal static KeyCode[] held = Array.Empty<KeyCode>();
        internal static float mouseX;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static float GetAxisRaw(string axisName) => axisName == "Mouse X" ? mouseX : 0f;
    }

    public static class Debug
    {
        // The host runs the scripts as the editor's play mode does, which counts as a debug build.
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static void Quit() => Host.QuitRequested = true;
    }

    // Saved values live in memory and in PlayerPrefs.txt in the working directory, written on Save.
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FileName))
                {
                    foreach (string[] pair in File.ReadAllLines(FileName).Select(l => l.Split('\t')).Where(p => p.Length == 2)) values[pair[0]] = pair[1];
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void DeleteAll() => Values.Clear();
        public static void Save() => File.WriteAllLines(FileName, Values.Select(p => p.Key + "\t" + p.Value));
    }

    public static class LayerMask
    {
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only these built-in names resolve in this stub; Unity also resolves layers named in the
        /// project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
    }

    public enum ForceMode { Force, Impulse }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64 }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; }
        public bool isKinematic { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 target) => position = target;
        public void MoveRotation(Quaternion target) => rotation = target;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // ForceMode.Force does nothing in this stub, while Unity applies it as a continuous
            // force.
            if (mode == ForceMode.Impulse) linearVelocity += force / mass;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class Collision
    {
        public Collision(GameObject other) => gameObject = other;

        public GameObject gameObject { get; }
    }

    // The terrain is flat; the host paints its alphamaps with SetAlphamaps ([z, x, layer] weights).
    public class TerrainData : Object
    {
        private float[,,] alphamaps = new float[1, 1, 1];

        public Vector3 size { get; set; }
        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);

        /// <summary>
        /// This replaces the whole map and ignores x and y, unlike Unity, which writes the array at
        /// that offset into the existing alphamaps.
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map) => alphamaps = map;

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, alphamaps.GetLength(2)];
            for (int z = 0; z < height; z++)
                for (int i = 0; i < width; i++)
                    for (int layer = 0; layer < alphamaps.GetLength(2); layer++) result[z, i, layer] = alphamaps[y + z, x + i, layer];
            return result;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        /// <summary>
        /// Always 0 in this stub; Unity gives the terrain's height under the position.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.CompareTag("MainCamera"));

        // A plain projection: the point in the camera's frame, scaled to pixels by its distance.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Math.Max(local.z, 0.01f);
            return new Vector3(960f + 960f * local.x / depth, 540f + 960f * local.y / depth, local.z);
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class Gradient
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing in this stub; Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        private string state;

        public float speed { get; set; } = 1f;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => state = stateName;
        /// <summary>
        /// The state switches at once in this stub. In Unity the cross-fade blends over the given
        /// duration, and the current state info reports the old state until the blend ends.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
