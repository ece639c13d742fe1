// The host example: plays Unity's and Utage's part for the game's scripts. It builds the scene in
// code (what the game's scene and prefabs would hold), then reads host events, one a line, and
// runs each through the game's own classes, printing what came of it. See ../README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALTADEX;
using CyriZa.GarmeVioExt;
using GarmeVio.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

/// <summary>
/// Reads host events from a file or standard input, dispatches each on its first word in Run and
/// prints what came of it; the scene and the list of parameter names set so far live in static
/// fields across lines.
/// </summary>
static class Program
{
    /// <summary>
    /// Built once in Main before any line runs; every command reads or drives its parts.
    /// </summary>
    static Scene scene;
    /// <summary>
    /// Names set by "param" lines, in order of last setting: a name set again moves to the end, so
    /// "send" prints each name once, the most recently set last.
    /// </summary>
    static List<string> parameters = new List<string>();

    static void Main(string[] args)
    {
        // With no argument, or "-", lines come from standard input; otherwise from the file the
        // first argument names.
        TextReader input = args.Length == 0 || args[0] == "-" ? Console.In : File.OpenText(args[0]);
        // The scene must exist before the first line, since Run uses it for every command.
        scene = new Scene();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // After trimming, blank lines and lines starting with '#' are comments in the event
            // file and are neither echoed nor run.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            // Echoing each line before its output ties the printed results to the event that
            // caused them.
            Console.WriteLine("> " + line);
            // A failing line, such as a bad number, a missing word or an unknown name, prints its
            // message and the loop goes on with the next line, so one bad event does not end the
            // run.
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Splits on spaces into at most count words, dropping the empty pieces that repeated spaces
    /// leave; the last word keeps the rest of the line, spaces and all. For example Words("text
    /// Alice hi there", 2) gives "text" and "Alice hi there".
    /// </summary>
    static string[] Words(string line, int count)
    {
        return line.Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Advances the player loop count times with the given frame time, one thirtieth of a second by
    /// default; a count of zero or less runs no frame.
    /// </summary>
    static void Frames(int count, float seconds = 1f / 30f)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.RunFrame(seconds);
        }
    }

    /// <summary>
    /// Dispatches one trimmed, non-empty line on its first word; the rest of the line, or "" when
    /// there is none, is split again as each command needs. An unknown first word prints a line
    /// instead of throwing.
    /// </summary>
    static void Run(string line)
    {
        string[] w = Words(line, 2);
        string rest = w.Length > 1 ? w[1] : "";
        switch (w[0])
        {
            case "frames":
                // "frames 10 0.5" runs ten frames of half a second each; without a second word
                // each frame lasts one thirtieth of a second.
                w = Words(rest, 2);
                Frames(int.Parse(w[0]), w.Length > 1 ? float.Parse(w[1]) : 1f / 30f);
                break;
            case "param":
                w = Words(rest, 3);
                // The second word picks the type: "param luck int 3" stores the int 3, "float" and
                // "bool" parse likewise, and any other type word keeps the third word as a string.
                // A third word is needed in every case.
                object value = w[1] == "int" ? int.Parse(w[2]) : w[1] == "float" ? float.Parse(w[2]) : w[1] == "bool" ? bool.Parse(w[2]) : (object)w[2];
                scene.Engine.Param.SetParameter(w[0], value);
                // Removing before adding keeps each name once and moves a name set again to the
                // end of the printed list.
                parameters.Remove(w[0]);
                parameters.Add(w[0]);
                break;
            case "window":
                scene.Engine.MessageWindowManager.ChangeCurrentWindow(rest);
                break;
            case "text":
                w = Words(rest, 2);
                // The first word is the character's name and the rest of the line the text; both
                // windows are printed after, since the scene hands page text changes to both the
                // chat and the call manager.
                scene.Engine.Page.SetText(w[0], w[1]);
                PrintRows(scene.ChatWindow);
                PrintRows(scene.CallWindow);
                break;
            case "send":
                w = Words(rest, 3);
                // The command is built from a row holding the command name and up to three words;
                // missing words become empty cells.
                AdvCommandSendMessage command = new AdvCommandSendMessage(new StringGridRow(new[] { "SendMessage", w[0], w.ElementAtOrDefault(1) ?? "", w.ElementAtOrDefault(2) ?? "" }));
                command.DoCommand(scene.Engine);
                // IsWait is printed after the command has run, then every parameter set so far
                // with its current value, so changes the message made show up.
                Console.WriteLine("IsWait " + command.IsWait);
                Console.WriteLine(string.Join(", ", parameters.Select(p => p + "=" + scene.Engine.Param.GetParameter(p))));
                PrintGauges();
                break;
            case "open":
                // Opens the gauges' view directly, without a SendMessage, and prints their state.
                scene.Gauges.Open();
                PrintGauges();
                break;
            case "sprite":
                // Shows the named sprite on the layer named "Layer", which the scene creates.
                scene.Engine.GraphicManager.ShowSprite("Layer", rest);
                break;
            case "animation":
                w = Words(rest, 2);
                // Registers a named animation with the number given as the second word, for later
                // effect lines to name.
                scene.Engine.DataManager.SettingDataManager.AnimationSetting.Add(w[0], float.Parse(w[1]));
                break;
            case "effect":
                w = Words(rest, 4);
                // The words are target, effect type, then an optional animation and time; the
                // command's constructor treats the last two cells as optional, with no animation
                // and 0.2 seconds as defaults.
                new AdvCommandSpriteEffectBase(new StringGridRow(new[] { "SpriteEffect", w[0], w[1], w.ElementAtOrDefault(2) ?? "", w.ElementAtOrDefault(3) ?? "" })).DoCommand(scene.Engine);
                // Lists the component types on the target afterward, showing which components it
                // then has.
                PrintComponents(w[0]);
                break;
            case "endeffect":
                w = Words(rest, 2);
                // Passes CloseEffect a command built from just the target and effect type, then
                // lists the effects still recorded as target:type pairs.
                scene.Effects.CloseEffect(new AdvCommandSpriteEffectBase(new StringGridRow(new[] { "SpriteEffect", w[0], w[1] })));
                Console.WriteLine("effects " + string.Join(" ", scene.Effects.SpriteEffectData.Data.Select(d => d.Target + ":" + d.ImageEffectType)));
                break;
            case "save":
                // Creates the save file's folder first, since File.Create fails when the directory
                // is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(rest)));
                // The using block closes the file when writing ends, even on an exception, so a
                // later "load" can open it.
                using (BinaryWriter writer = new BinaryWriter(File.Create(rest)))
                {
                    scene.Engine.WriteSaveData(writer);
                }
                break;
            case "load":
                using (BinaryReader reader = new BinaryReader(File.OpenRead(rest)))
                {
                    scene.Engine.ReadSaveData(reader);
                }
                // Rows the load replaced are gone at the end of the frame.
                Frames(1);
                // Both windows and each recorded effect's target are printed after that frame, so
                // the output shows what the save restored.
                PrintRows(scene.ChatWindow);
                PrintRows(scene.CallWindow);
                foreach (var data in scene.Effects.SpriteEffectData.Data)
                {
                    PrintComponents(data.Target);
                }
                break;
            case "choice":
                w = Words(rest, 4);
                // The second and third words become expression parsers and the fourth word onward
                // the text; the other four arguments are left null. Every selection so far is
                // printed, not just the new one.
                scene.Selections.AddLuckySelection(w[0], w[3], new ExpressionParser(w[1]), new ExpressionParser(w[2]), null, null, null, null);
                foreach (AdvLuckySelection selection in scene.Selections.Selections)
                {
                    Console.WriteLine(selection.Label + " \"" + selection.Text + "\" lucky " + selection.LuckyExp.Exp + " if " + selection.Exp.Exp);
                }
                break;
            case "compass":
                // Activating the window's object opens the compass; its state is printed at once.
                scene.Compass.gameObject.SetActive(true);
                PrintCompass();
                break;
            case "gyro":
                // "gyro [heading]" makes the device report a gyroscope and sets the compass
                // heading, 0 when no number follows.
                SystemInfo.supportsGyroscope = true;
                Input.compass.magneticHeading = rest.Length > 0 ? float.Parse(rest) : 0;
                break;
            case "press":
            case "release":
                // "left" targets the handler named Left; any other word targets Right.
                ButtonEventHandler arrow = scene.Compass.GetUIComponent<ButtonEventHandler>(rest == "left" ? "Left" : "Right");
                // w still holds the words of the whole line here, so w[0] is "press" or "release".
                if (w[0] == "press")
                {
                    // A PointerEventData with no event system is enough, as the handler only
                    // raises its event and never reads the data.
                    arrow.OnPointerDown(new PointerEventData(null));
                }
                else
                {
                    arrow.OnPointerUp(new PointerEventData(null));
                }
                break;
            case "click":
                Click(rest);
                PrintCompass();
                break;
            case "player":
                w = Words(rest, 3);
                // "player x y angle" places the player and turns it about z by angle degrees; the
                // bar is printed after one frame.
                scene.Bar.player.position = new Vector3(float.Parse(w[0]), float.Parse(w[1]), 0);
                scene.Bar.player.localRotation = Quaternion.Euler(0, 0, float.Parse(w[2]));
                PrintBar();
                break;
            case "waypoint":
                // Up to four words: an action, a name and, for add, two coordinates; color takes a
                // name and a colour.
                Waypoints(Words(rest, 4));
                PrintBar();
                break;
            case "server":
                // Points the App's resource config at the given server URL; the App object is only
                // activated later, by "start".
                scene.App.AppConfig.resourceType = AppConfig.ResourceType.Server;
                scene.App.AppConfig.serverUrl = rest;
                break;
            case "start":
                // Activating the App object starts the framework; frames run until the resource
                // module's InitProgress reaches 1, files written meanwhile are listed, then the
                // asset bundle manifest.
                CopyAndWait(() => { scene.App.gameObject.SetActive(true); }, () => scene.App.Get<ResourceModule>().InitProgress >= 1);
                Console.WriteLine("manifest " + string.Join(" ", ResourceModule.Manifest.GetAllAssetBundles()));
                break;
            case "bundle":
                LoadBundle(rest);
                break;
            case "utage":
                w = Words(rest, 2);
                // The first word must match a StrageType name exactly, as Enum.Parse is
                // case-sensitive; the server URL is null when omitted.
                scene.Starter.Strage = Enum.Parse<AdvEngineStarter.StrageType>(w[0]);
                scene.Starter.ServerUrl = w.ElementAtOrDefault(1);
                // AdvEngineStarterEx.LoadEngine waits for the resource module's InitProgress to
                // reach 1, so this needs "start" to have run; RunUntil gives up after 300 frames.
                CopyAndWait(scene.Starter.LoadEngine, () => ResourceModule.UtageAssetBundleManifest != null);
                Console.WriteLine("utage manifest " + string.Join(" ", ResourceModule.UtageAssetBundleManifest.GetAllAssetBundles()));
                break;
            case "utagebundle":
                // Either callback sets ended, on success once the asset's text is printed or on
                // failure, so the frame loop stops as soon as the load finishes either way.
                bool ended = false;
                // The bundle name is taken relative to the dynamic storage root the resource
                // module reports.
                scene.App.StartCoroutine(scene.App.Get<ResourceModule>().LoadUtageAsset(Utage.FilePathUtil.Combine(ResourceModule.GetDynamicStrageRoot(), rest),
                    request => PrintBundle(rest, request, () => ended = true), error => { Console.WriteLine("failed: " + error); ended = true; }));
                RunUntil(() => ended);
                break;
            case "procedure":
                // Every word names a procedure class without its "Procedure" suffix, so "procedure
                // Launch Splash Menu" registers the three classes below, starting with Launch.
                StartProcedures(Words(rest, int.MaxValue));
                break;
            case "search":
                string[] parts = rest.Split('|');
                // "search title | preview": the part before the first bar is the title and the
                // second part the preview, empty when there is no bar; parts after a second bar
                // are ignored.
                SearchData row = new SearchData { title = parts[0].Trim(), preview = parts.ElementAtOrDefault(1)?.Trim() ?? "" };
                scene.SearchRow.SetData(row);
                // The row's cellSize is printed after SetData has had the data.
                Console.WriteLine("row height " + row.cellSize);
                break;
            case "color":
                // The whole rest of the line is passed as the colour string; the Image on the same
                // object is printed to show the result.
                scene.SetColor.SetGraphicColor(rest);
                Console.WriteLine("image color " + scene.SetColor.GetComponent<Image>().color);
                break;
            case "mirror":
                scene.MirrorSource.text = rest;
                // One frame runs before the target is read, giving the SetUnifiedText component on
                // the source its update.
                Frames(1);
                Console.WriteLine("mirrored \"" + scene.MirrorTarget.text + "\"");
                break;
            case "forum":
                // "forum appear" calls the appear callback; any other word calls the disappear
                // one.
                if (rest == "appear")
                {
                    scene.TapTap.OnForumAppear();
                }
                else
                {
                    scene.TapTap.OnForumDisappear();
                }
                break;
            default:
                Console.WriteLine("unknown line");
                break;
        }
    }

    /// <summary>
    /// Prints one line per child row, as AddRow makes them: window name, then the row's Name and
    /// Text. Rows destroyed this frame are still children, and still print, until the frame ends.
    /// </summary>
    static void PrintRows(AdvChatMessageWindow window)
    {
        foreach (Transform row in window.transform)
        {
            Console.WriteLine(window.name + ": " + row.Find("Name").GetComponent<Text>().text + ": " + row.Find("Text").GetComponent<Text>().text);
        }
    }

    static void PrintGauges()
    {
        // Each gauge's shown state is its own activeSelf, so it does not depend on whether the
        // Gauges parent is active.
        Console.WriteLine("lucky " + (scene.Lucky.gameObject.activeSelf ? "shown" : "hidden") + " alpha " + scene.Lucky.alpha + " text \"" + scene.LuckyText.text + "\"; trust "
            + (scene.Trust.gameObject.activeSelf ? "shown" : "hidden") + " alpha " + scene.Trust.alpha + " value " + scene.TrustSlider.value);
    }

    static void PrintComponents(string target)
    {
        // A null result from the lookup prints "not found" instead of the component list.
        GameObject obj = scene.Engine.GraphicManager.FindObjectOrLayer(target);
        Console.WriteLine(target + ": " + (obj == null ? "not found" : string.Join(" ", obj.GetComponents<Component>().Select(c => c.GetType().Name))));
    }

    /// <summary>
    /// "click tip", "click gyro" and "click buttons" reach Tip, GyroToggle and BtnToggle; any other
    /// first word needs a number, so "click spirit 2" reaches SpiritBtn2.
    /// </summary>
    static void Click(string what)
    {
        CompassWindow window = scene.Compass;
        string[] w = Words(what, 2);
        string name = w[0] == "tip" ? "Tip" : w[0] == "gyro" ? "GyroToggle" : w[0] == "buttons" ? "BtnToggle" : "SpiritBtn" + w[1];
        GameObject target = window.GetUIObject(name);
        // A tap reaches only what is shown.
        if (!scene.Compass.gameObject.activeSelf || !target.activeInHierarchy)
        {
            Console.WriteLine(name + " is not shown");
        }
        else if (target.GetComponent<Toggle>() != null)
        {
            // Setting isOn to true raises onValueChanged only when the toggle was off, and its
            // ToggleGroup turns the other toggle off, as a tap would.
            target.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            // Anything else is taken to be a Button, and its onClick listeners are called
            // directly.
            target.GetComponent<Button>().onClick.Invoke();
        }
    }

    static void PrintCompass()
    {
        CompassWindow window = scene.Compass;
        // A child counts as shown only when active in the hierarchy, so one under an inactive
        // parent is left out.
        string shown = string.Join(" ", new[] { "Tip", "Left", "Right", "Panel", "SpiritBtn1", "SpiritBtn2", "SpiritBtn3", "Light" }.Where(n => window.GetUIObject(n).activeInHierarchy));
        // The mode is PlayerPrefs' CompassMode, 0 when unset; the pointer's z angle prints to one
        // decimal, and the paramJson parameter shows what the window wrote to the scenario.
        Console.WriteLine("compass " + (scene.Compass.gameObject.activeSelf ? "open" : "closed") + ", mode " + PlayerPrefs.GetInt("CompassMode") + ", pointer " + window.GetUIObject("Pointer").transform.localEulerAngles.z.ToString("0.0")
            + ", shown [" + shown + "], " + UIAsset.paramJson + "=" + scene.Engine.Param.GetParameter(UIAsset.paramJson));
    }

    static void Waypoints(string[] w)
    {
        // An action other than these four does nothing.
        switch (w[0])
        {
            case "add":
                // "add name x y" makes a new GameObject at (x, y) as the waypoint's target, with
                // the scene's shared icon template; what Add returns is printed.
                Transform target = new GameObject(w[1]).transform;
                target.position = new Vector3(float.Parse(w[2]), float.Parse(w[3]), 0);
                Console.WriteLine("added " + scene.Bar.Add(w[1], new Waypoint { icon = scene.WaypointIcon, target = target }));
                break;
            case "remove":
                Console.WriteLine("removed " + scene.Bar.Remove(w[1]));
                break;
            case "clear":
                scene.Bar.Clear();
                break;
            case "color":
                scene.Bar.SetColor(w[1], ColorUtil.ParseColor(w[2]));
                // The Text on the placed icon is read back to show the colour it now has.
                Console.WriteLine(w[1] + " color " + scene.Bar.Get(w[1]).obj.GetComponent<Text>().color);
                break;
        }
    }

    static void PrintBar()
    {
        // One frame runs first, so the bar's update has seen the latest player and waypoints
        // before positions are read.
        Frames(1);
        foreach (var pair in scene.Bar.poles.Concat(scene.Bar.waypoints))
        {
            // Each entry prints its name, the placed icon's local x to one decimal and its group's
            // alpha to at most two decimals; poles come before waypoints.
            Console.WriteLine(pair.Key + " x " + pair.Value.obj.localPosition.x.ToString("0.0") + " alpha " + pair.Value.grp.alpha.ToString("0.##"));
        }
    }

    // Runs frames until done says so, then prints the files written under PersistentData.
    static void CopyAndWait(Action start, Func<bool> done)
    {
        // Files are compared by path and last write time, so a file rewritten during the wait
        // counts as copied even if it existed before.
        Dictionary<string, DateTime> before = Files();
        start();
        RunUntil(done);
        foreach (var file in Files().Where(f => !before.TryGetValue(f.Key, out DateTime time) || time != f.Value))
        {
            // Paths print relative to persistentDataPath with forward slashes, the same on every
            // platform.
            Console.WriteLine("copied " + Path.GetRelativePath(Application.persistentDataPath, file.Key).Replace('\\', '/'));
        }
    }

    static Dictionary<string, DateTime> Files()
    {
        // Creating the folder first keeps GetFiles from throwing before anything has been written
        // there.
        Directory.CreateDirectory(Application.persistentDataPath);
        return Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc);
    }

    static void LoadBundle(string name)
    {
        bool loaded = false;
        // A null request ends the wait at once; otherwise it ends when the asset's text has
        // printed or the request reports an error.
        IAssetRequest<BundleRequest> request = scene.App.Get<ResourceModule>().Load(name, bundle => PrintBundle(name, bundle, () => loaded = true));
        RunUntil(() => request == null || loaded || request.Error != null);
    }

    // Prints the bundle's dependencies, then its text once its asset is loaded.
    static void PrintBundle(string name, BundleRequest bundle, Action loaded)
    {
        // Dependencies print at once, the text only when LoadAsset calls back, which may be frames
        // later; the asset is cast to TextAsset, so any other type throws inside the callback.
        Console.WriteLine("dependencies [" + string.Join(" ", bundle.Dependencies.Keys) + "]");
        bundle.LoadAsset(loader =>
        {
            Console.WriteLine(name + ": " + ((TextAsset)loader.Asset).text);
            loaded();
        });
    }

    // Runs frames, 300 at most, until done says so. Frames take real time, so a server's replies
    // arrive while they run.
    static void RunUntil(Func<bool> done)
    {
        // done is checked before each frame, so a condition already met runs no frame; 300 rounds
        // of a 10 ms sleep come to at least three seconds before it gives up, silently.
        for (int i = 0; i < 300 && !done(); i++)
        {
            System.Threading.Thread.Sleep(10);
            Frames(1);
        }
    }

    static void StartProcedures(string[] names)
    {
        // Type.GetType with throwOnError true looks up, for example, "LaunchProcedure" by its
        // plain name and throws when no such type is found, so the classes below are found by name
        // without a namespace.
        ProcedureBase[] procedures = names.Select(n => (ProcedureBase)Activator.CreateInstance(Type.GetType(n + "Procedure", true))).ToArray();
        IProcedureModule module = scene.App.Get<IProcedureModule>();
        // The module gets the FSM module and every procedure before the first listed one is
        // started.
        module.Initialize(scene.App.Get<IFsmModule>(), procedures);
        module.StartProcedure(procedures[0].GetType());
        // Launch and Splash each change state in their update, so with Launch, Splash and Menu
        // given, the four printed names move on to Menu.
        for (int i = 0; i < 4; i++)
        {
            Frames(1);
            Console.WriteLine("procedure " + module.CurrentProcedure.GetType().Name);
        }
    }
}

// The example's procedures, as the framework's caller supplies them (the tests use them too):
// Launch goes on to Splash, Splash to Menu, each after one update.
public class LaunchProcedure : ProcedureBase
{
    protected override void OnUpdate(IFsm<IProcedure> fsm, float elapseSeconds)
    {
        ChangeState<SplashProcedure>(fsm);
    }
}

public class SplashProcedure : ProcedureBase
{
    protected override void OnUpdate(IFsm<IProcedure> fsm, float elapseSeconds)
    {
        ChangeState<MenuProcedure>(fsm);
    }
}

/// <summary>
/// It overrides nothing, so once reached the procedure stays in Menu.
/// </summary>
public class MenuProcedure : ProcedureBase
{
}
