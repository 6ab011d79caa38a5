// Stand-in for the Unity engine (not Unity's code): time, input, player prefs, application,
// resources, logging, audio data, scenes, UI fields and web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float Scale = 1;
        static float Now;
        internal static float FixedAccumulator;
        internal static void Reset() { Scale = 1; Now = 0; FixedAccumulator = 0; }
        internal static void Advance(float dt) { Now += dt; FixedAccumulator += dt; }

        public static float timeScale { get => Scale; set => Scale = Math.Max(0, value); }
        /// <summary>A 60 Hz frame, scaled; inside a fixed step, the fixed step.</summary>
        public static float deltaTime => Runtime.InFixedStep ? fixedDeltaTime : 1f / 60f * Scale;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => Runtime.InFixedStep ? Runtime.FixedTime : Now;
    }

    public enum KeyCode { Escape, L }

    public static class Input
    {
        static readonly HashSet<string> Held = new HashSet<string>(), Down = new HashSet<string>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        static readonly bool[] Mouse = new bool[3], MouseDown = new bool[3];

        internal static void Reset()
        {
            Held.Clear(); Down.Clear(); Axes.Clear(); KeysDown.Clear();
            Array.Clear(Mouse); Array.Clear(MouseDown); mousePosition = Vector3.zero;
        }
        internal static void EndFrame() { Down.Clear(); KeysDown.Clear(); Array.Clear(MouseDown); }
        internal static void SetButton(string name, bool held)
        {
            if (held && !Held.Contains(name)) Down.Add(name);
            if (held) Held.Add(name); else Held.Remove(name);
        }
        internal static void SetMouseButton(int button, bool held)
        {
            if (held && !Mouse[button]) MouseDown[button] = true;
            Mouse[button] = held;
        }

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// A button name that was never set reads as not held here, and GetAxis at 55 gives 0 for
        /// an unknown axis; Unity throws an ArgumentException for a button or axis that is not set
        /// up in its input manager.
        /// </summary>
        public static bool GetButton(string name) => Held.Contains(name);
        public static bool GetButtonDown(string name) => Down.Contains(name);
        public static float GetAxis(string name) => Axes.TryGetValue(name, out var v) ? v : 0;
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool GetMouseButton(int button) => Mouse[button];
        public static bool GetMouseButtonDown(int button) => MouseDown[button];
    }

    /// <summary>Kept in the file the host names (read at once, written on each change), or in
    /// memory when none is named.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> Values = new Dictionary<string, string>();
        internal static string File;

        internal static void Open(string file)
        {
            File = file;
            Values = file != null && System.IO.File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(file))
                : new Dictionary<string, string>();
        }
        static void Set(string key, string value)
        {
            Values[key] = value;
            if (File != null) System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static float GetFloat(string key) => Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : 0;
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sends OnApplicationQuit to every live script and ends the host's loop.</summary>
        public static void Quit()
        {
            foreach (var b in new List<MonoBehaviour>(Runtime.Behaviours.Values)) Runtime.Call(b, "OnApplicationQuit", Array.Empty<object>());
            Runtime.QuitRequested = true;
        }

        /// <summary>
        /// Only writes the URL to the console; Unity opens it in the system's default browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
        public static Object Load(string path) => Registered.TryGetValue(path, out var o) ? o : null;
    }

    public static class Debug
    {
        internal static readonly List<string> Errors = new List<string>();
        public static void Log(object message) => Console.WriteLine(message == null ? "Null" : message.ToString());
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) { Errors.Add(message?.ToString()); Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Errors.Add(e.ToString()); Console.WriteLine("Exception: " + e); }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Plays nothing; a clip counts as playing for its length, in real (unscaled)
    /// frame time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public float pitch = 1;
        [NonSerialized] float PlayingUntil = -1;

        static float Clock => Runtime.FrameCount / 60f;
        public bool isPlaying => loop && PlayingUntil >= 0 || Clock < PlayingUntil;
        public void Play() { if (clip != null) PlayingUntil = Clock + clip.length; }
        public void PlayOneShot(AudioClip shot) { if (shot != null) PlayingUntil = Math.Max(PlayingUntil, Clock + shot.length); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Runtime.PendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Runtime.ActiveScene };
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    public class InputField : MonoBehaviour
    {
        public string text = "";
        public Graphic placeholder;
    }
}

namespace UnityEngine.Networking
{
    using System.Net.Http;
    using System.Threading.Tasks;

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task Task;
        public override bool isDone => Task.IsCompleted;
    }

    /// <summary>Sends through .NET's HttpClient.</summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 10 seconds, while a UnityWebRequest in Unity has a
        /// timeout of 0 by default, which means none. Only GET is offered, and the response body is
        /// dropped.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string Url;
        public string error { get; private set; }

        UnityWebRequest(string url) { Url = url; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { Task = Send() };

        async Task Send()
        {
            try
            {
                using var response = await Client.GetAsync(Url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Events
{
    // Named by the game's using directives; nothing in it is called.
    internal static class Namespace { }
}
