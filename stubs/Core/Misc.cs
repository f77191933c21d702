// Stand-in for Unity's engine (UnityEngine): Time, Debug, Gizmos, attributes, Input, Application, PlayerPrefs, Resources, layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static float s_Delta;
        internal static float s_UnscaledDelta;
        internal static float s_Scale = 1f;
        internal static int s_Frame;

        public static float time { get { return (float)s_Time; } }
        public static double timeAsDouble { get { return s_Time; } }
        public static float deltaTime { get { return s_Delta; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
        public static int frameCount { get { return s_Frame; } }

        public static float timeScale
        {
            get { return s_Scale; }
            set { s_Scale = Math.Max(0f, value); }
        }

        internal static void Advance(float step)
        {
            s_UnscaledDelta = step;
            s_Delta = step * s_Scale;
            s_Time += s_Delta;
            s_Frame++;
        }

        internal static void ResetState()
        {
            s_Time = 0;
            s_Delta = s_UnscaledDelta = 0f;
            s_Scale = 1f;
            s_Frame = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + Text(message)); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + Text(message)); }
        public static void LogException(Exception exception) { Host.LogException(exception); }
        /// <summary>
        /// These draw calls, like the Gizmos ones below, do nothing here, whereas Unity draws the
        /// lines and shapes in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        private static string Text(object message)
        {
            if (message == null)
            {
                return "Null";
            }
            return message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// This attribute and the next two discard their constructor arguments, while Unity's keep them
    /// in public fields: header, tooltip, min and max.
    /// </summary>
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    public enum KeyCode
    {
        F = 102,
        Q = 113,
        W = 119
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Host.s_MousePosition; } }
        public static bool GetMouseButtonDown(int button) { return Host.s_Mouse.Contains(button); }
        public static bool GetKeyDown(KeyCode key) { return Host.s_Keys.Contains(key); }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true here; Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static void Quit() { Host.QuitRequested = true; }

        /// <summary>
        /// Only prints the URL to the console, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public struct LayerMask
    {
        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Host.s_Layers, layerName); }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? Host.s_Layers[layer] : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    m |= 1 << l;
                }
            }
            return m;
        }

        public override string ToString() { return m_Mask.ToString(); }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, KeyValuePair<char, string>> s_Cache;

        private static Dictionary<string, KeyValuePair<char, string>> Data
        {
            get
            {
                if (s_Cache == null)
                {
                    s_Cache = new Dictionary<string, KeyValuePair<char, string>>();
                    if (Host.PrefsFile != null && File.Exists(Host.PrefsFile))
                    {
                        foreach (string line in File.ReadAllLines(Host.PrefsFile))
                        {
                            string[] p = line.Split('\t');
                            if (p.Length == 3 && p[0].Length == 1)
                            {
                                s_Cache[Unescape(p[1])] = new KeyValuePair<char, string>(p[0][0], Unescape(p[2]));
                            }
                        }
                    }
                }
                return s_Cache;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    b.Append(s[i]);
                }
            }
            return b.ToString();
        }

        /// <summary>
        /// Each setter writes the whole prefs file at once through Save, while Unity keeps changes
        /// in memory until Save is called or the application quits.
        /// </summary>
        private static void Set(string key, char type, string value)
        {
            Data[key] = new KeyValuePair<char, string>(type, value);
            Save();
        }

        private static string Get(string key, char type)
        {
            return Data.TryGetValue(key, out KeyValuePair<char, string> v) && v.Key == type ? v.Value : null;
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            string s = Get(key, 'i');
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string s = Get(key, 'f');
            return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }

        public static bool HasKey(string key) { return Data.ContainsKey(key); }

        public static void Save()
        {
            if (Host.PrefsFile == null)
            {
                return;
            }
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> e in Data)
            {
                b.Append(e.Value.Key).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(e.Value.Value)).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(Host.PrefsFile));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Host.PrefsFile, b.ToString());
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, AudioClip[]> s_Clips = new Dictionary<string, AudioClip[]>();

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Only AudioClips are returned, read from the .wav files directly in the folder and
            // cached per full path; a T that AudioClip does not derive from gets an empty array,
            // unlike Unity, which loads every asset type under Resources.
            if (!typeof(T).IsAssignableFrom(typeof(AudioClip)))
            {
                return new T[0];
            }
            AudioClip[] clips = LoadClips(path);
            T[] r = new T[clips.Length];
            Array.Copy(clips, r, clips.Length);
            return r;
        }

        private static AudioClip[] LoadClips(string path)
        {
            string dir = Path.Combine(Host.ResourcesRoot ?? "", path ?? "");
            string key = Path.GetFullPath(dir);
            if (s_Clips.TryGetValue(key, out AudioClip[] cached))
            {
                return cached;
            }
            List<AudioClip> list = new List<AudioClip>();
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*.wav");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                {
                    list.Add(AudioClip.FromWav(f));
                }
            }
            AudioClip[] arr = list.ToArray();
            s_Clips[key] = arr;
            return arr;
        }
    }
}
