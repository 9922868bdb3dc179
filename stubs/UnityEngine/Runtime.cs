/*
 * Stand-in for the Unity engine (Unity cannot run here): the engine's services and asset types.
 * Nothing is drawn or played: a texture knows its size, a sound knows how long it plays.
 */
using System;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public static class Application
    {
        /// <summary>The folder the app keeps its data in; the host sets it.</summary>
        public static string dataPath = ".";
        public static int targetFrameRate = -1;
        /// <summary>There is no browser: the address is printed for the user.</summary>
        public static void OpenURL(string url) => Console.WriteLine("Open in a browser: " + url);
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 here, whatever the display, where Unity reports the monitor's
        /// actual resolution.
        /// </summary>
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unity's JsonUtility fills only serializable fields, but System.Text.Json here also fills
        /// public properties that have setters.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size of a PNG or JPEG; the pixels are not kept.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + BigEndian(data, i + 2, 2))
            {
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
            }
            return false;
        }
        static int BigEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = value << 8 | data[at + i];
            return value;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot arguments are ignored here, unlike Unity, where they choose the
        /// region of the texture the sprite shows and its pivot point.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial = new Material();
        [NonSerialized] bool ownMaterial;
        /// <summary>As in Unity, the first use gives this renderer a material of its own.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) sharedMaterial = new Material { mainTexture = sharedMaterial.mainTexture, name = sharedMaterial.name };
                ownMaterial = true;
                return sharedMaterial;
            }
        }
    }

    public class Collider : Component { }

    public class Camera : Component
    {
        public Color backgroundColor;
        /// <summary>
        /// Returns whatever Camera the search finds, with no tag check, where Unity's Camera.main
        /// gives the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        [NonSerialized] float playedAt = float.NegativeInfinity;
        public void Play() => playedAt = Time.time;
        public bool isPlaying => clip && Time.time - playedAt < clip.length;
    }
}
