using System;
using System.IO;
using UnityEngine;

namespace GarmeVio.Core
{
    /// <summary>
    /// Builds paths and addresses for the resource folders and writes downloaded files.
    /// </summary>
    public static class FilePathUtil
    {
        public static string Combine(params string[] parts)
        {
            string path = string.Empty;
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                path = path.Length == 0 ? part : path.TrimEnd('/', '\\') + "/" + part.TrimStart('/', '\\');
            }
            return path;
        }

        /// <summary>
        /// A local path becomes a file:// address of its full path; an address with a scheme stays.
        /// </summary>
        public static string AddFileProtocol(string path)
        {
            return path.Contains("://") ? path : "file://" + Path.GetFullPath(path);
        }

        public static string Format(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// The platform's bundle folder: Android, iOS, Windows, OSX, Linux or WebGL.
        /// </summary>
        public static string GetPlatformName()
        {
            string name = Application.platform.ToString().Replace("Player", string.Empty).Replace("Editor", string.Empty);
            return name == "IPhone" ? "iOS" : name;
        }

        public static void SaveBytes(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
        }
    }

    /// <summary>
    /// Small helpers shared by the modules.
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>
        /// Dotted versions compared number by number, a missing part counting 0: above 0 when a is
        /// newer, below 0 when older, 0 when equal ("1.2" equals "1.2.0", "1.10" is newer than "1.9").
        /// </summary>
        public static int CompareVersion(string a, string b)
        {
            string[] x = a.Split('.');
            string[] y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                long m, n;
                long.TryParse(i < x.Length ? x[i] : "0", out m);
                long.TryParse(i < y.Length ? y[i] : "0", out n);
                if (m != n)
                {
                    return m.CompareTo(n);
                }
            }
            return 0;
        }
    }
}
