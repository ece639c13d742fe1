// Stand-in for Unity's runtime services: Time (set by PlayerLoop), Debug (the console), Application (settable
// paths and platform), PlayerPrefs (a file under persistentDataPath), the device (SystemInfo, Input.compass,
// Handheld) as the host sets it, attributes, and the simple components CanvasGroup, Camera and AnimationClip.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine(message);
    public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
}

public enum RuntimePlatform
{
    OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer
}

public static class Application
{
    static string data, streaming;

    /// <summary>
    /// Unity's persistentDataPath is read-only and chosen per platform; here it can be set and
    /// otherwise is PersistentData under the working directory.
    /// </summary>
    public static string persistentDataPath
    {
        get => data ?? Path.GetFullPath("PersistentData");
        set => data = value;
    }

    public static string streamingAssetsPath
    {
        get => streaming ?? Path.GetFullPath("StreamingAssets");
        set => streaming = value;
    }

    /// <summary>
    /// Read-only in Unity, where it reports the real platform; here the host sets it, LinuxPlayer
    /// by default.
    /// </summary>
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
}

// Kept in persistentDataPath/PlayerPrefs.txt, a line per key: type (Int32, Single, String), key and value,
// tab-separated, the last two URI-escaped. Read when first used and again when persistentDataPath changes; Save writes it.
public static class PlayerPrefs
{
    static Dictionary<string, object> prefs;
    static string loaded;

    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

    static Dictionary<string, object> Prefs
    {
        get
        {
            if (loaded != FilePath)
            {
                loaded = FilePath;
                prefs = new Dictionary<string, object>();
                foreach (var p in File.Exists(loaded) ? File.ReadAllLines(loaded).Select(l => l.Split('\t')).Where(p => p.Length == 3) : new string[0][])
                {
                    prefs[Uri.UnescapeDataString(p[1])] = Convert.ChangeType(Uri.UnescapeDataString(p[2]), Type.GetType("System." + p[0]), CultureInfo.InvariantCulture);
                }
            }
            return prefs;
        }
    }

    public static void SetInt(string key, int value) => Prefs[key] = value;
    public static void SetFloat(string key, float value) => Prefs[key] = value;
    public static void SetString(string key, string value) => Prefs[key] = value ?? "";
    public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static bool HasKey(string key) => Prefs.ContainsKey(key);

    /// <summary>
    /// Unity also saves PlayerPrefs on its own when the application quits; here nothing reaches the
    /// file unless Save is called.
    /// </summary>
    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(FilePath, Prefs.Select(e => e.Value.GetType().Name + "\t" + Uri.EscapeDataString(e.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(e.Value, CultureInfo.InvariantCulture))));
    }
}

public static class SystemInfo
{
    public static bool supportsGyroscope { get; set; }
}

public class Compass
{
    public float magneticHeading { get; set; }
}

public static class Input
{
    public static Compass compass { get; } = new Compass();
}

public static class Handheld
{
    public static void Vibrate() => Console.Out.WriteLine("Handheld.Vibrate: the device vibrated");
}

public class SerializeField : Attribute
{
}

public class SpaceAttribute : Attribute
{
    public SpaceAttribute(float height = 8)
    {
    }
}

public class CanvasGroup : Component
{
    public float alpha { get; set; } = 1;
}

public class Camera : Behaviour
{
}

public class AnimationClip : Object
{
    /// <summary>
    /// Read-only in Unity; settable here.
    /// </summary>
    public float length { get; set; }
}
