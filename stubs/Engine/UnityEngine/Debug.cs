// Stand-in for UnityEngine.Debug, Gizmos, Application, Screen and KeyCode (Unity): console logging, app info, quit hook. Written from the project's callers.
using System;
using System.IO;

namespace UnityEngine;

public enum LogType
{
    Error,
    Assert,
    Warning,
    Log,
    Exception
}

public enum RuntimePlatform
{
    OSXPlayer = 1,
    WindowsPlayer = 2,
    LinuxPlayer = 13,
    WebGLPlayer = 17
}

// Prints to the console ("[Warning] ...", "[Error] ..." prefixes) and raises Application.logMessageReceived.
public static class Debug
{
    // Host-facing: set false to keep logs off the console (logMessageReceived still fires).
    public static bool printToConsole = true;

    // This stand-in plays a development build.
    public static bool isDebugBuild => true;

    public static void Log(object message) => Write(LogType.Log, message);
    public static void Log(object message, Object context) => Write(LogType.Log, message);
    public static void LogWarning(object message) => Write(LogType.Warning, message);
    public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
    public static void LogError(object message) => Write(LogType.Error, message);
    public static void LogError(object message, Object context) => Write(LogType.Error, message);
    public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
    public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
    public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace);
    public static void LogException(Exception exception, Object context) => LogException(exception);

    public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0)
    {
    }

    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0)
    {
    }

    static void Write(LogType type, object message, string stackTrace = null)
    {
        string text = message is Exception e ? $"{e.GetType().Name}: {e.Message}" : message?.ToString() ?? "Null";
        if (printToConsole)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[Error] ";
            Console.Out.WriteLine(prefix + text);
            if (type == LogType.Exception && stackTrace != null)
            {
                Console.Out.WriteLine(stackTrace);
            }
        }
        Application.RaiseLog(text, stackTrace ?? "", type);
    }
}

// Editor drawing: nothing is drawn.
public static class Gizmos
{
    public static Color color { get; set; }

    public static void DrawLine(Vector3 from, Vector3 to)
    {
    }

    public static void DrawSphere(Vector3 center, float radius)
    {
    }
}

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceived;

    // Raised by Quit(); the host watches it (or QuitRequested) to end its run.
    public static event Action quitting;

    public static bool QuitRequested { get; private set; }

    public static string version => "0.1.0";
    public static bool isPlaying => true;
    // Host-facing setters: a test may play a mobile browser (WebGLPlayer, isMobilePlatform).
    public static bool isMobilePlatform { get; set; }
    // -batchmode on the command line (a test may set it before the host starts).
    public static bool isBatchMode { get; set; } = Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;

    public static RuntimePlatform platform { get; set; } =
        OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
        OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

    // ODDSPELL_DATA overrides; otherwise a folder under the system temp dir.
    public static string persistentDataPath
    {
        get
        {
            string path = Environment.GetEnvironmentVariable("ODDSPELL_DATA");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetTempPath(), "OddSpell");
            }
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static void Quit()
    {
        QuitRequested = true;
        quitting?.Invoke();
    }

    internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
        logMessageReceived?.Invoke(condition, stackTrace, type);

    internal static void ResetState() => QuitRequested = false;
}

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public enum KeyCode
{
    None = 0,
    Backspace = 8,
    Tab = 9,
    Return = 13,
    Escape = 27,
    Space = 32,
    Alpha0 = 48,
    Alpha1,
    Alpha2,
    Alpha3,
    Alpha4,
    Alpha5,
    Alpha6,
    Alpha7,
    Alpha8,
    Alpha9,
    A = 97,
    B,
    C,
    D,
    E,
    F,
    G,
    H,
    I,
    J,
    K,
    L,
    M,
    N,
    O,
    P,
    Q,
    R,
    S,
    T,
    U,
    V,
    W,
    X,
    Y,
    Z,
    Delete = 127,
    UpArrow = 273,
    DownArrow = 274,
    RightArrow = 275,
    LeftArrow = 276,
    RightShift = 303,
    LeftShift = 304,
    RightControl = 305,
    LeftControl = 306,
    RightAlt = 307,
    LeftAlt = 308
}
