// Stand-in for Unity's WWW, AsyncOperation, AssetBundle, AssetBundleManifest and TextAsset.
// WWW reads a file:// address or a plain path from disk and fetches an http(s):// address with HttpClient in the
// background; it is done when the read or the download ends.
// Stand-in bundle format: UTF-8 text whose first line is "UnityFS". If the second line is "AssetBundleManifest",
// each further line "name: dep1 dep2" lists a bundle and its dependencies and the bundle's asset is an
// AssetBundleManifest; otherwise the asset is a TextAsset holding the rest of the text after the first line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine;

public class WWW : CustomYieldInstruction, IDisposable
{
    static readonly HttpClient http = new();
    readonly Task task;
    byte[] data;
    AssetBundle bundle;

    public WWW(string url)
    {
        this.url = url;
        task = Fetch();
    }

    async Task Fetch()
    {
        try
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                using (var r = await http.GetAsync(url))
                {
                    if (!r.IsSuccessStatusCode)
                    {
                        error = (int)r.StatusCode + " " + r.ReasonPhrase;
                        return;
                    }
                    data = await r.Content.ReadAsByteArrayAsync();
                }
            }
            else
            {
                data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
            }
        }
        catch (Exception e)
        {
            error = e.Message;
        }
    }

    public string url { get; }
    public string error { get; private set; }
    public bool isDone => task.IsCompleted;
    public override bool keepWaiting => !isDone;
    public byte[] bytes => isDone ? data : null;
    public AssetBundle assetBundle => bundle ?? (bundle = bytes == null ? null : AssetBundle.LoadFromMemory(data));

    public void Dispose()
    {
    }
}

public class AsyncOperation
{
    public bool isDone { get; internal set; }
}

public class AssetBundleRequest : AsyncOperation
{
    public Object asset { get; internal set; }
}

public class AssetBundle : Object
{
    Object asset;

    // Null when the bytes are not a stand-in bundle.
    public static AssetBundle LoadFromMemory(byte[] binary)
    {
        var lines = Encoding.UTF8.GetString(binary ?? new byte[0]).TrimStart('\uFEFF').Split('\n');
        if (lines[0].TrimEnd('\r') != "UnityFS")
        {
            return null;
        }
        if (lines.Length > 1 && lines[1].Trim() == "AssetBundleManifest")
        {
            var m = new AssetBundleManifest();
            foreach (var p in lines.Skip(2).Select(l => l.Split(':', 2)).Where(p => p[0].Trim() != ""))
            {
                m.deps[p[0].Trim()] = p.Length > 1 ? p[1].Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            }
            return new AssetBundle { asset = m };
        }
        return new AssetBundle { asset = new TextAsset(string.Join("\n", lines.Skip(1))) };
    }

    public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest { asset = asset, isDone = true };

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects && asset)
        {
            asset.dead = true;
        }
        dead = true;
    }
}

public class AssetBundleManifest : Object
{
    internal Dictionary<string, string[]> deps = new();

    public string[] GetAllAssetBundles() => deps.Keys.ToArray();

    // Direct and indirect dependencies; none for an unknown bundle.
    public string[] GetAllDependencies(string assetBundleName)
    {
        var all = new List<string> { assetBundleName };
        for (int i = 0; i < all.Count; i++)
        {
            all.AddRange(deps.TryGetValue(all[i], out var d) ? d.Where(x => !all.Contains(x)).Distinct() : new string[0]);
        }
        return all.Skip(1).ToArray();
    }
}

public class TextAsset : Object
{
    public TextAsset(string text)
    {
        this.text = text;
    }

    public string text { get; }
}
