// Stand-in for the Unity engine: sprites and renderers (kept so the host can print them), particles,
// the camera, cursor, fonts, animation with clip events, audio, PlayerPrefs and Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    /// <summary>Back-to-front sorting layer names, as the project's settings list them (set by the host).</summary>
    public static class SortingLayer
    {
        public static readonly List<string> Names = new List<string> { "Default" };

        public static int GetLayerValueFromName(string name) => Math.Max(0, Names.IndexOf(name));
    }

    public class Renderer : Component
    {
        private Material material_;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material material { get => material_ ??= new Material(); set => material_ = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount => positions.Length;
        public void SetPositions(Vector3[] newPositions) => positions = (Vector3[])newPositions.Clone();
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Empty, since this stub keeps no trail points; in Unity it removes every point of the
        /// trail.
        /// </summary>
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        private float playedFor;

        public float duration { get; set; } = 0.5f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            playedFor = 0;
        }

        /// <summary>
        /// Playing ends once duration has passed, with no particles or looping, unlike Unity, where
        /// isPlaying stays true while a looping system runs or while particles are still alive.
        /// </summary>
        internal override void Tick(float deltaTime)
        {
            playedFor += deltaTime;
            if (playedFor >= duration) isPlaying = false;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main => Engine.ActiveObjects().Where(go => go.CompareTag("MainCamera")).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>The host's screen is the world: a screen point is the same world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>Plays one clip at a time while enabled, sending its events as messages to its object.</summary>
    public class Animator : Behaviour
    {
        private AnimationClip clip;
        private float clipTime;
        private float firedUpTo;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void Play(string stateName)
        {
            // The state name is matched against clip names, whereas Unity looks up a state in the
            // controller; an unknown name leaves no clip here, so nothing plays and no events
            // fire.
            clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == stateName);
            clipTime = 0;
            firedUpTo = -1;
        }

        internal override void Tick(float deltaTime)
        {
            if (clip == null) return;
            clipTime = Math.Min(clipTime + deltaTime, clip.length);
            foreach (AnimationEvent animationEvent in clip.events.Where(e => e.time > firedUpTo && e.time <= clipTime).OrderBy(e => e.time).ToList())
            {
                if (!enabled || destroyed) return;
                firedUpTo = animationEvent.time;
                SendMessage(animationEvent.functionName, animationEvent.intParameter);
            }
            if (clipTime >= clip.length) clip = null;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// <summary>Records what plays; time runs while the clip plays.</summary>
    public class AudioSource : Behaviour
    {
        /// <summary>Names of the clips played, for the host to print.</summary>
        public static readonly List<string> Played = new List<string>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            time = 0;
            Played.Add(clip.name);
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        public void PlayOneShot(AudioClip oneShot) => Played.Add(oneShot.name);

        internal override void Tick(float deltaTime)
        {
            if (!isPlaying) return;
            time += deltaTime;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    /// <summary>Kept in a plain text file, one "key=value" a line, under the user's local application data.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "chess-fight", "PlayerPrefs.txt");

        /// <summary>Host hook: where the file lives.</summary>
        public static string FilePath
        {
            get => filePath;
            set { filePath = value; values = null; }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(filePath))
                {
                    foreach (string line in File.ReadAllLines(filePath))
                    {
                        int split = line.IndexOf('=');
                        if (split > 0) values[line[..split]] = line[(split + 1)..];
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // The file is written on every change, while Unity writes PlayerPrefs only on Save or
            // when the application quits.
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllLines(filePath, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Application
    {
        /// <summary>Pages opened, for the host to print.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Only records the address, unlike Unity, which opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
    }
}
