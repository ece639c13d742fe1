// The host example: plays Unity's and Utage's part for the game's scripts. It builds the scene in
// code (what the game's scene and prefabs would hold), then reads host events, one a line, and
// runs each through the game's own classes, printing what came of it. See ../README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALTADEX;
using CALTADEX.GarmeVioExt;
using CyriZa.GarmeVioExt;
using DG.Tweening;
using GarmeVio.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

static class Program
{
    static App app;
    static AdvEngine engine;
    static AdvEngineStarterEx starter;
    static AdvChatMessageWindow chatWindow, callWindow;
    static AdvSelectionManagerEx selections;
    static CanvasGroup lucky, trust;
    static Text luckyText, mirrorSource, mirrorTarget;
    static Slider trustSlider;
    static UguiView gauges;
    static GameObject compass;
    static CompassBar bar;
    static Transform waypointIcon;
    static SearchView searchRow;
    static SetColor setColor;
    static TapTap tapTap = new TapTap();
    static List<string> parameters = new List<string>();

    static void Main(string[] args)
    {
        TextReader input = args.Length == 0 || args[0] == "-" ? Console.In : File.OpenText(args[0]);
        BuildScene();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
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

    static T Add<T>(string name, Transform parent) where T : Component
    {
        GameObject obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        return obj.AddComponent<T>();
    }

    static void BuildScene()
    {
        GameObject appObject = new GameObject("App");
        appObject.SetActive(false);
        app = appObject.AddComponent<App>();

        // The Utage engine with this game's components; inactive until its parts are set.
        GameObject engineObject = new GameObject("AdvEngine");
        engineObject.SetActive(false);
        engine = engineObject.AddComponent<AdvEngine>();
        starter = engineObject.AddComponent<AdvEngineStarterEx>();
        starter.RootResourceDir = "Norvatec";
        engineObject.AddComponent<AdvConfigEx>();
        selections = engineObject.AddComponent<AdvSelectionManagerEx>();
        ChatDataManager chat = engineObject.AddComponent<ChatDataManager>();
        CallDataManager call = engineObject.AddComponent<CallDataManager>();
        SpriteEffectDataManager effects = engineObject.AddComponent<SpriteEffectDataManager>();
        chat.engine = call.engine = effects.engine = engine;
        chat.chatMessageWindow = chatWindow = Add<AdvChatMessageWindow>("ChatMessageWindow", engine.transform);
        callWindow = call.callMessageWindow = Add<AdvCallMessageWindow>("CallMessageWindow", engine.transform);
        engine.Page.onChangeText.AddListener(chat.OnChangeText);
        engine.Page.onChangeText.AddListener(call.OnChangeText);
        engine.onPostLoad.AddListener(effects.StartEffect);
        engine.GraphicManager.CreateLayer("Layer");
        Add<Camera>("Camera", Add<CameraRoot>("UICamera", engine.transform).transform);
        engineObject.SetActive(true);

        // The object SendMessage commands go to, with the gauges' view.
        GameObject messages = new GameObject("Messages");
        messages.SetActive(false);
        engine.SendMessageTarget = messages;
        messages.AddComponent<CommandSendMessage>().engine = engine;
        CommandSendUIMessage ui = messages.AddComponent<CommandSendUIMessage>();
        gauges = Add<UguiView>("Gauges", null);
        lucky = Add<CanvasGroup>("Lucky", gauges.transform);
        luckyText = Add<Text>("LuckyText", lucky.transform);
        trust = Add<CanvasGroup>("Trust", gauges.transform);
        trustSlider = Add<Slider>("TrustSlider", trust.transform);
        lucky.gameObject.SetActive(false);
        trust.gameObject.SetActive(false);
        ui.engine = engine;
        ui.uguiView = gauges;
        ui.lucky = lucky;
        ui.trust = trust;
        ui.luckyText = luckyText;
        ui.trustSlider = trustSlider;
        messages.SetActive(true);

        BuildCompassWindow();
        BuildCompassBar();

        searchRow = Add<SearchView>("SearchRow", null);
        ((RectTransform)searchRow.transform).sizeDelta = new Vector2(200, 0);
        searchRow.title = Add<UguiNovelText>("Title", searchRow.transform);
        searchRow.preview = Add<UguiNovelText>("Preview", searchRow.transform);

        setColor = Add<Image>("Image", null).gameObject.AddComponent<SetColor>();
        mirrorTarget = Add<Text>("UnifiedText", null);
        mirrorSource = Add<Text>("SourceText", null);
        mirrorSource.gameObject.AddComponent<SetUnifiedText>().unifiedText = mirrorTarget;
    }

    static void BuildCompassWindow()
    {
        compass = new GameObject("CompassWindow", typeof(RectTransform));
        compass.SetActive(false);
        Transform root = compass.transform;
        ToggleGroup group = Add<ToggleGroup>("Compass", root);
        Add<Toggle>("GyroToggle", group.transform).group = group;
        Add<Toggle>("BtnToggle", group.transform).group = group;
        Add<Image>("Pointer", root);
        GameObject panel = Add<RectTransform>("Panel", root).gameObject;
        Add<CanvasGroup>("Hint", root);
        Add<ButtonEventHandler>("Left", root);
        Add<ButtonEventHandler>("Right", root);
        for (int i = 1; i <= 3; i++)
        {
            Button button = Add<Button>("SpiritBtn" + i, panel.transform);
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<TiltDown>();
            Transform charm = button.transform;
            // The charm grows in when its animation plays.
            button.gameObject.AddComponent<DOTweenAnimation>().tween = DOTween.To(x => charm.localScale = Vector3.one * x, 0, 1, 0.5f).Pause();
        }
        panel.transform.Find("SpiritBtn3").gameObject.AddComponent<DestroyedFX>();
        CanvasGroup light = Add<CanvasGroup>("Light", root);
        light.gameObject.AddComponent<DOTweenAnimation>().tween = light.DOFade(0, 1).SetLoops(-1, LoopType.Yoyo).Pause();
        Add<Button>("Tip", root);
        compass.AddComponent<CompassWindow>();
    }

    static void BuildCompassBar()
    {
        RectTransform barRect = new GameObject("CompassBar", typeof(RectTransform)).transform as RectTransform;
        barRect.sizeDelta = new Vector2(215, 30);
        barRect.gameObject.SetActive(false);
        bar = barRect.gameObject.AddComponent<CompassBar>();
        bar.player = new GameObject("Player").transform;
        Transform[] poles = new Transform[8];
        string[] names = { "N", "S", "E", "W", "NE", "NW", "SE", "SW" };
        for (int i = 0; i < 8; i++)
        {
            poles[i] = Add<CanvasGroup>(names[i], barRect).transform;
        }
        bar.north = poles[0]; bar.south = poles[1]; bar.east = poles[2]; bar.west = poles[3];
        bar.northEast = poles[4]; bar.northWest = poles[5]; bar.southEast = poles[6]; bar.southWest = poles[7];
        bar.container = Add<RectTransform>("Container", barRect);
        waypointIcon = Add<CanvasGroup>("WaypointIcon", null).transform;
        waypointIcon.gameObject.AddComponent<Text>().text = "*";
        barRect.gameObject.SetActive(true);
    }

    static string[] Words(string line, int count)
    {
        return line.Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
    }

    static void Frames(int count, float seconds = 1f / 30f)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.RunFrame(seconds);
        }
    }

    static void Run(string line)
    {
        string[] w = Words(line, 2);
        string rest = w.Length > 1 ? w[1] : "";
        switch (w[0])
        {
            case "frames":
                w = Words(rest, 2);
                Frames(int.Parse(w[0]), w.Length > 1 ? float.Parse(w[1]) : 1f / 30f);
                break;
            case "param":
                w = Words(rest, 3);
                object value = w[1] == "int" ? int.Parse(w[2]) : w[1] == "float" ? float.Parse(w[2]) : w[1] == "bool" ? bool.Parse(w[2]) : (object)w[2];
                engine.Param.SetParameter(w[0], value);
                parameters.Remove(w[0]);
                parameters.Add(w[0]);
                break;
            case "window":
                engine.MessageWindowManager.ChangeCurrentWindow(rest);
                break;
            case "text":
                w = Words(rest, 2);
                engine.Page.SetText(w[0], w[1]);
                PrintRows(chatWindow);
                PrintRows(callWindow);
                break;
            case "send":
                w = Words(rest, 3);
                AdvCommandSendMessage command = new AdvCommandSendMessage(new StringGridRow(null, 0, new[] { "SendMessage", w[0], w.ElementAtOrDefault(1) ?? "", w.ElementAtOrDefault(2) ?? "" }));
                command.DoCommand(engine);
                Console.WriteLine("IsWait " + command.IsWait);
                Console.WriteLine(string.Join(", ", parameters.Select(p => p + "=" + engine.Param.GetParameter(p))));
                PrintGauges();
                break;
            case "open":
                gauges.Open();
                PrintGauges();
                break;
            case "sprite":
                engine.GraphicManager.ShowSprite("Layer", rest);
                break;
            case "animation":
                w = Words(rest, 2);
                engine.DataManager.SettingDataManager.AnimationSetting.Add(w[0], float.Parse(w[1]));
                break;
            case "effect":
                w = Words(rest, 4);
                new AdvCommandSpriteEffectBase(new StringGridRow(null, 0, new[] { "SpriteEffect", w[0], w[1], w.ElementAtOrDefault(2) ?? "", w.ElementAtOrDefault(3) ?? "" })).DoCommand(engine);
                PrintComponents(w[0]);
                break;
            case "save":
                using (BinaryWriter writer = new BinaryWriter(File.Create(rest)))
                {
                    engine.WriteSaveData(writer);
                }
                break;
            case "load":
                using (BinaryReader reader = new BinaryReader(File.OpenRead(rest)))
                {
                    engine.ReadSaveData(reader);
                }
                Console.WriteLine("chat log " + string.Join(" / ", engine.GetComponent<ChatDataManager>().ChatList.Select(c => c.MainCharacterNameText + ": " + c.Text)));
                Console.WriteLine("call log " + string.Join(" / ", engine.GetComponent<CallDataManager>().CallList.Select(c => c.MainCharacterNameText + ": " + c.Text)));
                foreach (var data in engine.GetComponent<SpriteEffectDataManager>().SpriteEffectData.Data)
                {
                    PrintComponents(data.Target);
                }
                break;
            case "choice":
                w = Words(rest, 4);
                selections.AddLuckySelection(w[0], w[3], new ExpressionParser(w[1]), new ExpressionParser(w[2]), null, null, null, null);
                foreach (AdvLuckySelection selection in selections.Selections)
                {
                    Console.WriteLine(selection.Label + " \"" + selection.Text + "\" lucky " + selection.LuckyExp.Exp + " if " + selection.Exp.Exp);
                }
                break;
            case "compass":
                compass.SetActive(true);
                PrintCompass();
                break;
            case "gyro":
                SystemInfo.supportsGyroscope = true;
                Input.compass.magneticHeading = rest.Length > 0 ? float.Parse(rest) : 0;
                break;
            case "press":
            case "release":
                ButtonEventHandler arrow = compass.GetComponent<CompassWindow>().GetUIComponent<ButtonEventHandler>(rest == "left" ? "Left" : "Right");
                if (w[0] == "press")
                {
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
                bar.player.position = new Vector3(float.Parse(w[0]), float.Parse(w[1]), 0);
                bar.player.localRotation = Quaternion.Euler(0, 0, float.Parse(w[2]));
                PrintBar();
                break;
            case "waypoint":
                Waypoints(Words(rest, 4));
                PrintBar();
                break;
            case "server":
                app.AppConfig.resourceType = AppConfig.ResourceType.Server;
                app.AppConfig.serverUrl = rest;
                break;
            case "start":
                CopyAndWait(() => { app.gameObject.SetActive(true); }, () => app.Get<ResourceModule>().InitProgress >= 1);
                Console.WriteLine("manifest " + string.Join(" ", ResourceModule.Manifest.GetAllAssetBundles()));
                break;
            case "bundle":
                LoadBundle(rest);
                break;
            case "utage":
                w = Words(rest, 2);
                starter.Strage = Enum.Parse<AdvEngineStarter.StrageType>(w[0]);
                starter.ServerUrl = w.ElementAtOrDefault(1);
                CopyAndWait(starter.LoadEngine, () => ResourceModule.UtageAssetBundleManifest != null);
                Console.WriteLine("utage manifest " + string.Join(" ", ResourceModule.UtageAssetBundleManifest.GetAllAssetBundles()));
                break;
            case "procedure":
                StartProcedures(Words(rest, int.MaxValue));
                break;
            case "search":
                string[] parts = rest.Split('|');
                SearchData row = new SearchData { title = parts[0].Trim(), preview = parts.ElementAtOrDefault(1)?.Trim() ?? "" };
                searchRow.SetData(row);
                Console.WriteLine("row height " + row.cellSize);
                break;
            case "color":
                setColor.SetGraphicColor(rest);
                Console.WriteLine("image color " + setColor.GetComponent<Image>().color);
                break;
            case "mirror":
                mirrorSource.text = rest;
                Frames(1);
                Console.WriteLine("mirrored \"" + mirrorTarget.text + "\"");
                break;
            case "forum":
                if (rest == "appear")
                {
                    tapTap.OnForumAppear();
                }
                else
                {
                    tapTap.OnForumDisappear();
                }
                break;
            default:
                Console.WriteLine("unknown line");
                break;
        }
    }

    static void PrintRows(AdvChatMessageWindow window)
    {
        foreach (Transform row in window.transform)
        {
            Console.WriteLine(window.name + ": " + row.Find("Name").GetComponent<Text>().text + ": " + row.Find("Text").GetComponent<Text>().text);
        }
    }

    static void PrintGauges()
    {
        Console.WriteLine("lucky " + (lucky.gameObject.activeSelf ? "shown" : "hidden") + " alpha " + lucky.alpha + " text \"" + luckyText.text + "\"; trust "
            + (trust.gameObject.activeSelf ? "shown" : "hidden") + " alpha " + trust.alpha + " value " + trustSlider.value);
    }

    static void PrintComponents(string target)
    {
        GameObject obj = engine.GraphicManager.FindObjectOrLayer(target);
        Console.WriteLine(target + ": " + (obj == null ? "not found" : string.Join(" ", obj.GetComponents<Component>().Select(c => c.GetType().Name))));
    }

    static void Click(string what)
    {
        CompassWindow window = compass.GetComponent<CompassWindow>();
        string[] w = Words(what, 2);
        string name = w[0] == "tip" ? "Tip" : w[0] == "gyro" ? "GyroToggle" : w[0] == "buttons" ? "BtnToggle" : "SpiritBtn" + w[1];
        GameObject target = window.GetUIObject(name);
        // A tap reaches only what is shown.
        if (!compass.activeSelf || !target.activeInHierarchy)
        {
            Console.WriteLine(name + " is not shown");
        }
        else if (target.GetComponent<Toggle>() != null)
        {
            target.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            target.GetComponent<Button>().onClick.Invoke();
        }
    }

    static void PrintCompass()
    {
        CompassWindow window = compass.GetComponent<CompassWindow>();
        string shown = string.Join(" ", new[] { "Tip", "Left", "Right", "Panel", "SpiritBtn1", "SpiritBtn2", "SpiritBtn3", "Light" }.Where(n => window.GetUIObject(n).activeInHierarchy));
        Console.WriteLine("compass " + (compass.activeSelf ? "open" : "closed") + ", mode " + PlayerPrefs.GetInt("CompassMode") + ", pointer " + window.GetUIObject("Pointer").transform.localEulerAngles.z.ToString("0.0")
            + ", shown [" + shown + "], " + UIAsset.paramJson + "=" + engine.Param.GetParameter(UIAsset.paramJson));
    }

    static void Waypoints(string[] w)
    {
        switch (w[0])
        {
            case "add":
                Transform target = new GameObject(w[1]).transform;
                target.position = new Vector3(float.Parse(w[2]), float.Parse(w[3]), 0);
                Console.WriteLine("added " + bar.Add(w[1], new Waypoint { icon = waypointIcon, target = target }));
                break;
            case "remove":
                Console.WriteLine("removed " + bar.Remove(w[1]));
                break;
            case "clear":
                bar.Clear();
                break;
            case "color":
                bar.SetColor(w[1], ColorUtil.ParseColor(w[2]));
                Console.WriteLine(w[1] + " color " + bar.Get(w[1]).obj.GetComponent<Text>().color);
                break;
        }
    }

    static void PrintBar()
    {
        Frames(1);
        foreach (var pair in bar.poles.Concat(bar.waypoints))
        {
            Console.WriteLine(pair.Key + " x " + pair.Value.obj.localPosition.x.ToString("0.0") + " alpha " + pair.Value.grp.alpha.ToString("0.##"));
        }
    }

    // Runs frames until done says so, then prints the files written under PersistentData.
    static void CopyAndWait(Action start, Func<bool> done)
    {
        Dictionary<string, DateTime> before = Files();
        start();
        for (int i = 0; i < 300 && !done(); i++)
        {
            // Frames take real time, so a server's replies arrive while they run.
            System.Threading.Thread.Sleep(10);
            Frames(1);
        }
        foreach (var file in Files().Where(f => !before.TryGetValue(f.Key, out DateTime time) || time != f.Value))
        {
            Console.WriteLine("copied " + Path.GetRelativePath(Application.persistentDataPath, file.Key).Replace('\\', '/'));
        }
    }

    static Dictionary<string, DateTime> Files()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        return Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc);
    }

    static void LoadBundle(string name)
    {
        bool loaded = false;
        IAssetRequest<BundleRequest> request = app.Get<ResourceModule>().Load(name, bundle =>
        {
            Console.WriteLine("dependencies [" + string.Join(" ", bundle.Dependencies.Keys) + "]");
            bundle.LoadAsset(loader =>
            {
                Console.WriteLine(name + ": " + ((TextAsset)loader.Asset).text);
                loaded = true;
            });
        });
        for (int i = 0; i < 300 && request != null && !loaded && request.Error == null; i++)
        {
            System.Threading.Thread.Sleep(10);
            Frames(1);
        }
    }

    static void StartProcedures(string[] names)
    {
        ProcedureBase[] procedures = names.Select(n => (ProcedureBase)Activator.CreateInstance(Type.GetType(n + "Procedure", true))).ToArray();
        IProcedureModule module = app.Get<IProcedureModule>();
        module.Initialize(app.Get<IFsmModule>(), procedures);
        module.StartProcedure(procedures[0].GetType());
        for (int i = 0; i < 4; i++)
        {
            Frames(1);
            Console.WriteLine("procedure " + module.CurrentProcedure.GetType().Name);
        }
    }
}

// The example's procedures, as the framework's caller supplies them: Launch goes on to Splash,
// Splash to Menu, each after one update.
class LaunchProcedure : ProcedureBase
{
    protected override void OnUpdate(IFsm<IProcedure> fsm, float elapseSeconds)
    {
        ChangeState<SplashProcedure>(fsm);
    }
}

class SplashProcedure : ProcedureBase
{
    protected override void OnUpdate(IFsm<IProcedure> fsm, float elapseSeconds)
    {
        ChangeState<MenuProcedure>(fsm);
    }
}

class MenuProcedure : ProcedureBase
{
}
