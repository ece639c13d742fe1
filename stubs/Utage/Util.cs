// Stand-in for Utage's helpers: path joining, the asset-bundle target of the running platform, colour parsing,
// log text without tags, and the error messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Utage;

public static class FilePathUtil
{
    // Joins with single '/' separators; "http://" at the start of a part is kept.
    public static string Combine(params string[] paths)
    {
        string result = "";
        foreach (string path in paths)
        {
            if (string.IsNullOrEmpty(path))
            {
                continue;
            }
            string part = path.Replace('\\', '/');
            result = result.Length == 0 ? part : result.TrimEnd('/') + "/" + part.TrimStart('/');
        }
        return result;
    }
}

[Flags]
public enum AssetBundleTargetFlags
{
    Android = 1, iOS = 2, WebGL = 4, Windows = 8, OSX = 16, Linux = 32,
}

public static class AssetBundleHelper
{
    public static AssetBundleTargetFlags RuntimeAssetBundleTarget()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return AssetBundleTargetFlags.Android;
            case RuntimePlatform.IPhonePlayer:
                return AssetBundleTargetFlags.iOS;
            case RuntimePlatform.WebGLPlayer:
                return AssetBundleTargetFlags.WebGL;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                return AssetBundleTargetFlags.Windows;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                return AssetBundleTargetFlags.OSX;
            default:
                return AssetBundleTargetFlags.Linux;
        }
    }
}

public static class ColorUtil
{
    static readonly Dictionary<string, string> Names = new()
    {
        ["white"] = "#FFFFFF", ["black"] = "#000000", ["red"] = "#FF0000", ["green"] = "#008000", ["blue"] = "#0000FF",
        ["yellow"] = "#FFFF00", ["cyan"] = "#00FFFF", ["magenta"] = "#FF00FF", ["gray"] = "#808080", ["grey"] = "#808080",
        ["clear"] = "#00000000",
    };

    // Colour names as HTML has them, or #RRGGBB / #RRGGBBAA.
    public static Color ParseColor(string text)
    {
        string hex = text.Trim();
        if (Names.TryGetValue(hex.ToLowerInvariant(), out string named))
        {
            hex = named;
        }
        if (hex.Length == 7)
        {
            hex += "FF";
        }
        if (hex.Length != 9 || hex[0] != '#' || !uint.TryParse(hex.Substring(1), NumberStyles.HexNumber, null, out uint v))
        {
            throw new FormatException("Unknown color " + text);
        }
        return new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
    }
}

public static class TextParser
{
    public static string MakeLogText(string text)
    {
        return Regex.Replace(text, "<[^<>]*>", "");
    }
}

public enum ErrorMsg
{
    UnknownVersion,
}

public static class LanguageErrorMsg
{
    public static string LocalizeTextFormat(ErrorMsg msg, params object[] args)
    {
        return string.Format(msg == ErrorMsg.UnknownVersion ? "Unknown version {0}" : msg.ToString(), args);
    }
}
