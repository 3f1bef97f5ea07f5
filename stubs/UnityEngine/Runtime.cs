// Stand-in for the Unity engine: time, saved preferences, resources, logging, the application, input and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameTime = 1f / 30f;
        static float scale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This is the frame-stepped unscaledTime, not a reading of the real clock as in Unity, so
        /// it stands still within a frame and does not move while a frame blocks.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale { get { return scale; } set { scale = Mathf.Max(0f, value); } }
        static float levelLoadTime;

        /// <summary>
        /// Each frame adds a fixed 1/30 s whatever real time has passed, unlike Unity, where
        /// deltaTime is measured by the real clock; scaled time uses the same step times timeScale.
        /// </summary>
        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = FrameTime;
            unscaledTime += FrameTime;
            deltaTime = FrameTime * scale;
            time += deltaTime;
        }
        internal static void OnLevelLoaded() { levelLoadTime = time; }
        internal static void Reset() { scale = 1f; time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0f; frameCount = 0; fixedDeltaTime = 0.02f; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        /// <summary>Writes the values to the data folder's file; each change is written as it is made.</summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
        /// <summary>Forgets what was read, so the file is read again (a new run of the game).</summary>
        public static void Reload() { values = null; }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for whoever drives the engine; the host prints them as they come.</summary>
        public static event Action<string> logged;
        static void Write(string prefix, object message)
        {
            string line = prefix + (message ?? "Null");
            if (logged != null) logged(line); else Console.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context argument is ignored here; in Unity it marks the object the message belongs
        /// to in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
        /// <summary>
        /// The drawing calls have empty bodies in this stub; in Unity they draw lines in the
        /// editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, OSXPlayer, WindowsPlayer }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// The folder comes from the GAME_DATA_PATH environment variable, or a game-data folder in
        /// the temp directory, unlike Unity, which derives it from the platform and the company and
        /// product names.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "game-data") : path;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string version = "1.0";
        public static bool isPlaying = true;
        public static bool isEditor = false;
        /// <summary>
        /// Platform, language, version, isPlaying and isEditor are fixed, assignable fields here;
        /// in Unity they are read-only and report the running build and device.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
        public static void LoadLevel(string name) { Engine.RequestLoad(name); }
        public static void LoadLevel(int index) { Engine.RequestLoad(Engine.SceneName(index)); }
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// Only sets Engine.quitRequested, unlike Unity, where the player quits.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Engine.quitRequested = true; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Mouse0
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>(), mouseHeld = new HashSet<int>();
        static readonly Queue<Action> nextFrames = new Queue<Action>();
        public static Vector3 mousePosition;
        /// <summary>
        /// Always 0 in this stub; in Unity it counts the fingers touching the screen.
        /// </summary>
        public static int touchCount { get { return 0; } }

        /// <summary>The host queues what a finger or keyboard does; each entry takes effect for one frame.</summary>
        public static void Queue(Action frame) { nextFrames.Enqueue(frame); }
        public static bool Pending { get { return nextFrames.Count > 0; } }
        public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }
        public static void ReleaseKey(KeyCode key) { held.Remove(key); up.Add(key); }
        public static void MouseDown(Vector3 position) { mousePosition = position; mouseDown.Add(0); mouseHeld.Add(0); }
        public static void MouseUp(Vector3 position) { mousePosition = position; mouseHeld.Remove(0); mouseUp.Add(0); }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear(); mouseDown.Clear(); mouseUp.Clear();
            if (nextFrames.Count > 0) nextFrames.Dequeue()();
        }
        internal static void Reset() { down.Clear(); up.Clear(); held.Clear(); mouseDown.Clear(); mouseUp.Clear(); mouseHeld.Clear(); nextFrames.Clear(); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseUp.Contains(button); }
        public static bool GetMouseButton(int button) { return mouseHeld.Contains(button); }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text ?? ""); } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>();
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void ClearCache() { texts.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            GameObject prefab = Engine.Prefab(path);
            if (prefab != null)
            {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = LoadText(path);
                if (text != null) return text;
            }
            // Where nothing is found, Unity returns null; this stub may instead hand back a blank
            // object of the asked type, made by Placeholder.
            return Placeholder(path, type);
        }

        static TextAsset LoadText(string path)
        {
            if (texts.TryGetValue(path, out TextAsset cached)) return cached;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file == null) return null;
            TextAsset asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            texts[path] = asset;
            return asset;
        }

        /// <summary>Art that this stand-in does not hold: a blank object of the asked type; data that is missing stays null.</summary>
        static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                if (!IsArtPath(path)) return null;
                GameObject blank = Engine.NewPrefab(name);
                return blank;
            }
            if (type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
        static bool IsArtPath(string path)
        {
            return path.StartsWith("PFX") || path.Contains("Cam") || path.StartsWith("UI/");
        }

        /// <summary>
        /// Prefab templates are left out here, unlike Unity, whose result also holds loaded assets
        /// and prefabs.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Engine.AllObjectsIncludingInactive().Where(type.IsInstanceOfType).ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.AllObjectsIncludingInactive().OfType<T>().ToArray();
        }
        /// <summary>
        /// Does nothing here; the operation below reports done at once, unlike Unity, which frees
        /// assets and finishes later.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public static partial class Engine
    {
        internal static IEnumerable<Object> AllObjectsIncludingInactive()
        {
            foreach (GameObject g in objects.Where(o => !o.destroyed && !o.isPrefab && o.transform.root.gameObject.isPrefab == false).ToList())
            {
                yield return g;
                foreach (Component c in g.components) yield return c;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        readonly int index;
        internal Scene(string name, int buildIndex) { sceneName = name; index = buildIndex; }
        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }
        public bool isLoaded { get { return sceneName != null; } }
        public GameObject[] GetRootGameObjects() { return Engine.Roots(this).ToArray(); }
        public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName && a.index == b.index; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene s && this == s; }
        public override int GetHashCode() { return (sceneName ?? "").GetHashCode() ^ index; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() { return Engine.activeScene; }
        public static void LoadScene(string name) { Engine.RequestLoad(name); }
        public static void LoadScene(int index) { Engine.RequestLoad(Engine.SceneName(index)); }
        internal static void RaiseUnloaded(Scene s) { sceneUnloaded?.Invoke(s); }
        /// <summary>
        /// Always reports LoadSceneMode.Single; the stub has no additive loading.
        /// </summary>
        internal static void RaiseLoaded(Scene s) { sceneLoaded?.Invoke(s, LoadSceneMode.Single); }
        internal static void ClearHandlers() { sceneUnloaded = null; sceneLoaded = null; }
    }
}
