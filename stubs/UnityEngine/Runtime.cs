// Stand-in for the Unity engine (UnityEngine): simulated time, logging, application paths, screen, input set by the host, player prefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double clock, fixedClock, levelLoadClock;
        internal static bool inFixedStep;

        public static float time => (float)(inFixedStep ? fixedClock : clock);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : PlayerLoop.FrameTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)fixedClock;
        public static float timeSinceLevelLoad => (float)((inFixedStep ? fixedClock : clock) - levelLoadClock);
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        /// <summary>
        /// Draws nothing in this stub, whereas Unity draws the line in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        private static void Write(object message, LogType type)
        {
            Console.Error.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
            Application.Report($"{message}", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // The environment variable PERSISTENT_DATA_PATH points the saves elsewhere.
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string path && path.Length > 0 ? path :
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "crowd-game");

        /// <summary>
        /// The stack trace argument is always empty here, whereas Unity passes the logged message's
        /// stack trace.
        /// </summary>
        internal static void Report(string message, LogType type) => logMessageReceived?.Invoke(message, string.Empty, type);
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height start at fixed values and can be set in this stub; in Unity both are
        /// read-only and report the actual screen.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public enum KeyCode { Escape = 27 }

    // The host sets the axes and presses keys; a pressed key is down for the next frame only.
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0f;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static void SetAxis(string axisName, float value) => axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        public static void PressKey(KeyCode key) => down.Add(key);

        internal static void EndFrame() => down.Clear();
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        private static Dictionary<string, string> Values => values ??= File.Exists(FilePath) ?
            JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) =>
            int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));
        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        public static void SetFloat(string key, float value) => SetString(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
