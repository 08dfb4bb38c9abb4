// Stand-in for the Unity engine's Time, Debug, Application, PlayerPrefs, Screen and legacy Input: values the host's frame advances and the code sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static bool inFixedStep;
        static float deltaValue, unscaledDelta;
        public static float time { get; internal set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaValue;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        internal static float levelLoadTime;

        internal static void HostAdvance(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            deltaValue = Mathf.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaValue;
            unscaledTime += dt;
            // This clock is the sum of the host's frame steps, so it stands still between frames,
            // unlike Unity's wall-clock realtimeSinceStartup.
            realtimeSinceStartup += dt;
        }
        internal static void HostReset()
        {
            inFixedStep = false; deltaValue = unscaledDelta = 0f; time = unscaledTime = fixedTime = realtimeSinceStartup = levelLoadTime = 0f;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; maximumDeltaTime = 0.3333333f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {

        static void Write(LogType type, object message)
        {
            string text = message is null ? "Null" : message.ToString();
            string prefix = type switch { LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Exception => "[Exception] ", LogType.Assert => "[Assert] ", _ => "" };
            Console.WriteLine(prefix + text);
            StandIn.Host.Record(type, text);
            // The stack trace given to logMessageReceived is always empty in this stub, where
            // Unity passes the message's trace; the overloads that take a context object drop it.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        // The engine's data folder always exists: the host makes it when it is asked for.
        public static string dataPath => System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-data")).FullName;
        public static readonly List<string> HostOpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged; Unity hands it to the system to open.
            HostOpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
        // The host's part: the player window gains or loses focus.
        public static void HostSetFocus(bool focused)
        {
            isFocused = focused;
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Send(mb, "OnApplicationFocus", focused);
        }
        internal static void HostReset()
        {
            logMessageReceived = null;
            isFocused = true; targetFrameRate = -1; HostOpenedUrls.Clear();
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Values live in memory only: Save writes nothing, whereas Unity's PlayerPrefs persist to
        /// disk.
        /// </summary>
        public static void Save() { }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// The new size shows in width and height at once here; Unity applies the change only after
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode) { Screen.width = width; Screen.height = height; fullScreenMode = mode; }
    }

    // Legacy input: keys, mouse buttons and axes that the host presses, releases and sets.
    public static partial class Input
    {
        static readonly Dictionary<KeyCode, (bool held, int down, int up)> keys = new Dictionary<KeyCode, (bool, int, int)>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void HostPress(KeyCode key)
        {
            keys.TryGetValue(key, out var k);
            if (!k.held) keys[key] = (true, Time.frameCount + 1, k.up);
        }
        public static void HostRelease(KeyCode key)
        {
            keys.TryGetValue(key, out var k);
            if (k.held) keys[key] = (false, k.down, Time.frameCount + 1);
        }
        public static void HostSetAxis(string axis, float value) => axes[axis] = value;
        internal static void HostReset() { keys.Clear(); axes.Clear(); }

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && (k.held || k.up == Time.frameCount && k.down == Time.frameCount);
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }
}
