/*
 * Tests for the GarmeVio.Core framework, run against the stubbed Unity and Utage classes. Each
 * test gets its own temporary StreamingAssets and PersistentData folders and an empty player loop,
 * and it resets the resource module's static manifests through reflection. The tests then write
 * packaged bundles and a resource list, start an App, and drive frames by hand until a condition
 * holds. The assembly attribute runs the tests one at a time because the player loop and the
 * manifests are static and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarmeVio.Core;
using UnityEngine;
using Utage;
using FilePathUtil = GarmeVio.Core.FilePathUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests : IDisposable
{
    /// <summary>
    /// A fresh GUID folder per test instance, so no test sees another's files; Dispose deletes it.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// The platform name is both the bundle subfolder and the manifest's file name.
    /// </summary>
    readonly string stream, data, plat = FilePathUtil.GetPlatformName();
    App app;

    public FrameworkTests()
    {
        PlayerLoop.Clear();
        // Both Application paths point into the temp root, so the startup copy goes from stream to
        // data.
        Application.streamingAssetsPath = stream = Path.Combine(root, "StreamingAssets");
        Application.persistentDataPath = data = Path.Combine(root, "PersistentData");
        // Manifests an earlier test's App left in the statics would end the waits below early.
        typeof(ResourceModule).GetProperty("Manifest").SetValue(null, null);
        // The second manifest is held in a private static field, not the public property, so it is
        // reset by name.
        typeof(ResourceModule).GetField("utageAssetBundleManifest", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose()
    {
        PlayerLoop.Clear();
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
    }

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// For example, Bundles(stream, "a.bytes") gives
    /// root/StreamingAssets/Bundles/&lt;plat&gt;/a.bytes.
    /// </summary>
    string Bundles(string top, string file)
    {
        return Path.Combine(top, "Bundles", plat, file);
    }

    /// <summary>
    /// 'm' stands for the manifest, whose file has no extension and is named after the platform;
    /// 'a' gives "a.bytes".
    /// </summary>
    string FileOf(char c)
    {
        return c == 'm' ? plat : c + ".bytes";
    }

    // The packaged bundles: the manifest (m), a needing b, b, c, and their list.
    void Package(string list = null)
    {
        // Only a lists a dependency (b); b and c list none.
        Write(Bundles(stream, plat), "UnityFS\nAssetBundleManifest\na.bytes: b.bytes\nb.bytes:\nc.bytes:\n");
        foreach (char c in "abc")
        {
            Write(Bundles(stream, FileOf(c)), "UnityFS\nbundle " + c);
        }
        // The default list has version 1.1, then one row per file as name, hash and size; a's hash
        // is a2 and the others end in 1.
        Write(Bundles(stream, "ResourceInfo.csv"), list ?? $"1.1\n{plat},m1,10\na.bytes,a2,10\nb.bytes,b1,10\nc.bytes,c1,10\n");
    }

    /// <summary>
    /// Stops at the first frame where done holds, or after 200 frames, and then asserts, so a wait
    /// that never ends fails instead of hanging.
    /// </summary>
    static void Frames(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
        {
            PlayerLoop.RunFrame();
        }
        Assert.True(done());
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.RunFrame();
        }
    }

    void StartApp()
    {
        app = new GameObject("App").AddComponent<App>();
        // The procedure module's Init is the last, and all modules start in the same step.
        Frames(() => app.Get<ProcedureModule>().InitProgress >= 1);
    }

    [Fact]
    public void AppStartCopiesBundlesAndLoadsOneWithItsDependency()
    {
        Package();
        StartApp();
        foreach (string f in new[] { plat, "a.bytes", "b.bytes", "c.bytes", "ResourceInfo.csv" })
        {
            Assert.Equal(File.ReadAllText(Bundles(stream, f)), File.ReadAllText(Bundles(data, f)));
        }
        BundleRequest got = null;
        string text = null;
        app.Get<ResourceModule>().Load("A", r =>
        {
            got = r;
            r.LoadAsset(l => text = ((TextAsset)l.Asset).text);
        });
        Frames(() => text != null);
        Assert.Equal("bundle a", text);
        // Only a's own dependency is loaded with it, so c is absent.
        Assert.Equal(new[] { "b.bytes" }, got.Dependencies.Keys);
        Assert.True(got.Dependencies["b.bytes"].IsDone);
        // Again, from the finished loaders: each is released as often as it was taken.
        text = null;
        app.Get<ResourceModule>().Load("A", r => r.LoadAsset(l => text = "again"));
        Frames(() => text != null);
        // The loader key is the bundle file name followed by "Local".
        Assert.Equal((0, 0), (got.Dependencies["b.bytes"].RetainCount, app.Get<ResourceModule>().AllLoader["a.bytesLocal"].RetainCount));
    }

    [Fact]
    public void LoadEngineCopiesUtageBundlesAndLoadUtageAssetLoadsOne()
    {
        Package();
        string target = AssetBundleHelper.RuntimeAssetBundleTarget().ToString();
        // Utage bundles sit under RootResourceDir and then a folder named after the runtime
        // asset-bundle target, and that target also names the manifest file.
        string from = Path.Combine(stream, "Norvatec", target), to = Path.Combine(data, "Norvatec", target);
        Write(Path.Combine(from, target), "UnityFS\nAssetBundleManifest\nscenario.bytes: chara.bytes\nchara.bytes:\n");
        Write(Path.Combine(from, "scenario.bytes"), "UnityFS\n*Start");
        Write(Path.Combine(from, "chara.bytes"), "UnityFS\nsprites");
        Write(Path.Combine(from, "ResourceInfo.csv"), $"1.0\n{target},m1,50\nscenario.bytes,s1,38\nchara.bytes,c1,40\n");
        app = new GameObject("App").AddComponent<App>();
        GameObject engine = new GameObject("AdvEngine");
        engine.AddComponent<AdvEngine>();
        AdvEngineStarterEx starter = engine.AddComponent<AdvEngineStarterEx>();
        starter.Strage = AdvEngineStarter.StrageType.StreamingAssets;
        starter.RootResourceDir = "Norvatec";
        starter.LoadEngine();
        // The wait ends once LoadEngine's copy and manifest load have set the static manifest.
        Frames(() => ResourceModule.UtageAssetBundleManifest != null);
        Assert.Equal("UnityFS\n*Start", File.ReadAllText(Path.Combine(to, "scenario.bytes")));
        Assert.True(File.Exists(Path.Combine(to, "ResourceInfo.csv")));
        Assert.Equal(new[] { "scenario.bytes", "chara.bytes" }, ResourceModule.UtageAssetBundleManifest.GetAllAssetBundles());

        ResourceModule resources = app.Get<ResourceModule>();
        UtageBundleRequest got = null;
        string text = null, failed = null;
        app.StartCoroutine(resources.LoadUtageAsset(FilePathUtil.Combine(ResourceModule.GetDynamicStrageRoot(), "scenario.bytes"), r =>
        {
            got = r;
            r.LoadAsset(l => text = ((TextAsset)l.Asset).text);
        }, null));
        // No such bundle is packaged, so only the error callback runs, with a message that names
        // the file.
        app.StartCoroutine(resources.LoadUtageAsset(FilePathUtil.Combine(ResourceModule.GetDynamicStrageRoot(), "none.bytes"), null, e => failed = e));
        Frames(() => text != null && failed != null);
        Assert.Equal("*Start", text);
        Assert.True(got.Dependencies["chara.bytes"].IsDone);
        Assert.Contains("none.bytes", failed);
        // A later request for the same missing bundle shares the failed loader and hears of it too.
        failed = null;
        app.StartCoroutine(resources.LoadUtageAsset(FilePathUtil.Combine(ResourceModule.GetDynamicStrageRoot(), "none.bytes"), null, e => failed = e));
        Frames(() => failed != null);
    }

    [Fact]
    public void ProcedureChangesStateInItsUpdate()
    {
        Package();
        StartApp();
        IProcedureModule procedures = app.Get<IProcedureModule>();
        // The FSM module comes from the same App; the procedures are registered in the order
        // Launch, Splash, Menu.
        procedures.Initialize(app.Get<IFsmModule>(), new LaunchProcedure(), new SplashProcedure(), new MenuProcedure());
        procedures.StartProcedure<LaunchProcedure>();
        Assert.IsType<LaunchProcedure>(procedures.CurrentProcedure);
        // One frame gives one change: Launch moves to Splash during its update, and Splash moves
        // to Menu on the next frame.
        Frames(1);
        Assert.IsType<SplashProcedure>(procedures.CurrentProcedure);
        Frames(1);
        Assert.IsType<MenuProcedure>(procedures.CurrentProcedure);
    }

    [Fact]
    public void ProcedureCallsBeforeInitializeThrow()
    {
        // No frames are run and Initialize is never called, so every member is used before
        // initialization.
        IProcedureModule procedures = new GameObject("App").AddComponent<App>().Get<IProcedureModule>();
        Assert.Throws<Exception>(() => procedures.CurrentProcedure);
        Assert.Throws<Exception>(() => procedures.StartProcedure<MenuProcedure>());
        Assert.Throws<Exception>(() => procedures.StartProcedure(typeof(MenuProcedure)));
        Assert.Throws<Exception>(() => procedures.GetProcedure<MenuProcedure>());
        Assert.Throws<Exception>(() => procedures.GetProcedure(typeof(MenuProcedure)));
        Assert.Throws<Exception>(() => procedures.HasProcedure<MenuProcedure>());
        Assert.Throws<Exception>(() => procedures.HasProcedure(typeof(MenuProcedure)));
    }

    // The stored list: version, then the hashes of m, a, b, c (a missing one is not listed).
    [Theory]
    [InlineData("2.0 m0 a1 b0 c0", "")]
    [InlineData("1.1 m0 a1 b1 c1", "ma")]
    [InlineData("1.0 m1 a2 b1", "c")]
    public void AppStartCopiesOnlyWhatTheStoredListLacks(string stored, string copied)
    {
        Package();
        string[] parts = stored.Split(' ');
        // For example, "1.1 m0 a1" becomes "1.1\n<plat>,m0,10\na.bytes,a1,10\n".
        string list = parts[0] + "\n" + string.Concat(parts.Skip(1).Select(h => $"{FileOf(h[0])},{h},10\n"));
        Write(Bundles(data, "ResourceInfo.csv"), list);
        // The stored bundles all read "UnityFS\nold", so a file matches the packaged one only if
        // startup copied it.
        Write(Bundles(data, plat), "UnityFS\nAssetBundleManifest\na.bytes:\n");
        foreach (char c in "abc")
        {
            Write(Bundles(data, FileOf(c)), "UnityFS\nold");
        }
        StartApp();
        // The cases work out as follows. With stored version 2.0, above the packaged 1.1, nothing
        // is copied. With 1.1 and the stored hashes m0 and a1 against the packaged m1 and a2, m
        // and a are copied. With 1.0, where m, a and b match and c has no row, only c is copied.
        Assert.Equal(copied, string.Concat("mabc".Where(c => File.ReadAllText(Bundles(data, FileOf(c))) == File.ReadAllText(Bundles(stream, FileOf(c))))));
        string saved = File.ReadAllText(Bundles(data, "ResourceInfo.csv"));
        // When nothing is copied, the stored list is left as it was; otherwise the packaged list
        // replaces it.
        Assert.Equal(copied == "" ? list : File.ReadAllText(Bundles(stream, "ResourceInfo.csv")), saved);
    }

    [Fact]
    public void AppStartEndsWhenTheManifestIsMissing()
    {
        // The list has no row for the manifest file, yet startup must still finish, with Manifest
        // left null.
        Package("1.1\na.bytes,a2,10\n");
        StartApp();
        Assert.Null(ResourceModule.Manifest);
    }

    [Fact]
    public void RowOutsideTheBundleFolderIsRefusedAndTheListNotSaved()
    {
        // "../evil.bytes" would resolve to Bundles/evil.bytes, one folder above the platform
        // folder; the test expects the manifest to be copied, evil.bytes not to be, and no list to
        // be saved.
        Package($"1.1\n{plat},m1,10\n../evil.bytes,e1,10\n");
        Write(Path.Combine(stream, "Bundles", "evil.bytes"), "UnityFS\nevil");
        StartApp();
        Assert.True(File.Exists(Bundles(data, plat)));
        Assert.False(File.Exists(Path.Combine(data, "Bundles", "evil.bytes")));
        Assert.False(File.Exists(Bundles(data, "ResourceInfo.csv")));
    }

    [Fact]
    public void CompareVersionGoesNumberByNumber()
    {
        // Each part is compared as a number, so 10 > 9, and a missing part counts as 0, so "1.2"
        // equals "1.2.0".
        Assert.True(CommonUtil.CompareVersion("1.10", "1.9") > 0);
        Assert.True(CommonUtil.CompareVersion("1.2", "1.3") < 0);
        Assert.Equal(0, CommonUtil.CompareVersion("1.2", "1.2.0"));
        Assert.True(CommonUtil.CompareVersion("2", "1.9.9") > 0);
    }

    [Fact]
    public void IdleLoaderIsUnloadedAfterASecondAndAHeldOneKept()
    {
        Package();
        StartApp();
        ResourceModule resources = app.Get<ResourceModule>();
        AssetBundle idle = null;
        resources.Load("B", r =>
        {
            r.LoadAsset(l => idle = l.Bundle);
            r.LoadAsset(l => { });
        });
        // C is requested twice with no callback, so its loader is held twice and never released
        // here.
        resources.Load("C", null);
        resources.Load("C", null);
        Frames(() => idle != null);
        ILoader held = resources.AllLoader["c.bytesLocal"];
        Assert.Equal(2, held.RetainCount);
        // After 15 frames the idle b loader is still kept; after 30 more it is gone and its bundle
        // unloaded, while the held c loader is the same object.
        Frames(15);
        Assert.True(resources.AllLoader.ContainsKey("b.bytesLocal"));
        Frames(30);
        Assert.False(resources.AllLoader.ContainsKey("b.bytesLocal"));
        Assert.True(idle == null);
        Assert.Same(held, resources.AllLoader["c.bytesLocal"]);
    }
}
