// The scene the host example builds in code: what the game's scene and prefabs would hold,
// joined as the game joins them. The tests build the same scene.
using CALTADEX;
using CALTADEX.GarmeVioExt;
using com.taptap.sdk;
using CyriZa.GarmeVioExt;
using DG.Tweening;
using GarmeVio.Core;
using UnityEngine;
using UnityEngine.UI;
using Utage;

/// <summary>
/// Holds every part the host's commands reach; the constructor builds them in order, leaving the
/// App inactive for "start" and activating the other objects once their fields are wired.
/// </summary>
public class Scene
{
    public App App;
    public AdvEngine Engine;
    public AdvEngineStarterEx Starter;
    public ChatDataManager Chat;
    public CallDataManager Call;
    public SpriteEffectDataManager Effects;
    public AdvChatMessageWindow ChatWindow, CallWindow;
    public AdvSelectionManagerEx Selections;
    public CanvasGroup Lucky, Trust;
    public Text LuckyText, MirrorSource, MirrorTarget;
    public Slider TrustSlider;
    public UguiView Gauges;
    public CompassWindow Compass;
    public CompassBar Bar;
    public Transform WaypointIcon;
    public SearchView SearchRow;
    public SetColor SetColor;
    /// <summary>
    /// The forum callbacks go to a TapTap object created with the scene rather than a component on
    /// any GameObject.
    /// </summary>
    public TapTapCallback TapTap = new TapTap();

    /// <summary>
    /// Makes a named GameObject with a RectTransform, parents it without keeping its world position
    /// and adds T; a null parent leaves it at the root. For example Add&lt;Text&gt;("LuckyText",
    /// Lucky.transform) puts the text under the lucky gauge.
    /// </summary>
    public static T Add<T>(string name, Transform parent) where T : Component
    {
        GameObject obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        return obj.AddComponent<T>();
    }

    public Scene()
    {
        // The framework, started by the host's "start".
        GameObject appObject = new GameObject("App");
        // While inactive, the App's components do not wake, so nothing of the framework runs
        // before the host activates the object.
        appObject.SetActive(false);
        App = appObject.AddComponent<App>();

        // The Utage engine with this game's components; inactive until its parts are set.
        GameObject engineObject = new GameObject("AdvEngine");
        // Components are added while inactive, so each one wakes only when the object is
        // activated, after every field is set; the starter's Awake then registers it and its
        // engine with ResourceModule.
        engineObject.SetActive(false);
        Engine = engineObject.AddComponent<AdvEngine>();
        Starter = engineObject.AddComponent<AdvEngineStarterEx>();
        Starter.RootResourceDir = "Norvatec";
        engineObject.AddComponent<AdvConfigEx>();
        Selections = engineObject.AddComponent<AdvSelectionManagerEx>();
        Chat = engineObject.AddComponent<ChatDataManager>();
        Call = engineObject.AddComponent<CallDataManager>();
        Effects = engineObject.AddComponent<SpriteEffectDataManager>();
        // All three managers share the one engine.
        Chat.engine = Call.engine = Effects.engine = Engine;
        // The chat window is made as AdvChatMessageWindow and the call window as its subclass
        // AdvCallMessageWindow, both under the engine.
        Chat.chatMessageWindow = ChatWindow = Add<AdvChatMessageWindow>("ChatMessageWindow", Engine.transform);
        CallWindow = Call.callMessageWindow = Add<AdvCallMessageWindow>("CallMessageWindow", Engine.transform);
        // Both managers hear every page text change, which is why "text" prints both windows.
        Engine.Page.onChangeText.AddListener(Chat.OnChangeText);
        Engine.Page.onChangeText.AddListener(Call.OnChangeText);
        // StartEffect listens on onPostLoad; it is the same call the effect command makes after
        // recording an effect.
        Engine.onPostLoad.AddListener(Effects.StartEffect);
        // The layer the host's "sprite" line shows sprites on.
        Engine.GraphicManager.CreateLayer("Layer");
        // A Camera under a CameraRoot named UICamera, both under the engine.
        Add<Camera>("Camera", Add<CameraRoot>("UICamera", Engine.transform).transform);
        engineObject.SetActive(true);

        // The object SendMessage commands go to, with the gauges' view.
        GameObject messages = new GameObject("Messages");
        // Inactive until the components' fields are set, so they wake with their references in
        // place.
        messages.SetActive(false);
        Engine.SendMessageTarget = messages;
        messages.AddComponent<CommandSendMessage>().engine = Engine;
        CommandSendUIMessage ui = messages.AddComponent<CommandSendUIMessage>();
        // Gauges and its children sit at the root, outside the messages object.
        Gauges = Add<UguiView>("Gauges", null);
        Lucky = Add<CanvasGroup>("Lucky", Gauges.transform);
        LuckyText = Add<Text>("LuckyText", Lucky.transform);
        Trust = Add<CanvasGroup>("Trust", Gauges.transform);
        TrustSlider = Add<Slider>("TrustSlider", Trust.transform);
        // Both gauges start hidden and fully transparent.
        Lucky.alpha = Trust.alpha = 0;
        Lucky.gameObject.SetActive(false);
        Trust.gameObject.SetActive(false);
        ui.engine = Engine;
        ui.uguiView = Gauges;
        ui.lucky = Lucky;
        ui.trust = Trust;
        ui.luckyText = LuckyText;
        ui.trustSlider = TrustSlider;
        messages.SetActive(true);

        BuildCompassWindow();
        BuildCompassBar();

        // The row is 200 wide and starts with no height.
        SearchRow = Add<SearchView>("SearchRow", null);
        ((RectTransform)SearchRow.transform).sizeDelta = new Vector2(200, 0);
        SearchRow.title = Add<UguiNovelText>("Title", SearchRow.transform);
        SearchRow.preview = Add<UguiNovelText>("Preview", SearchRow.transform);

        // SetColor is added beside an Image on the same object, the Image the host's "color" line
        // reads back.
        SetColor = Add<Image>("Image", null).gameObject.AddComponent<SetColor>();
        MirrorTarget = Add<Text>("UnifiedText", null);
        MirrorSource = Add<Text>("SourceText", null);
        // The source carries SetUnifiedText pointing at the target, which "mirror" reads after a
        // frame.
        MirrorSource.gameObject.AddComponent<SetUnifiedText>().unifiedText = MirrorTarget;
    }

    // The window and the children it looks up by name; inactive until opened.
    void BuildCompassWindow()
    {
        // Built inactive, so CompassWindow wakes only when "compass" activates it, after every
        // child it looks up by name exists.
        GameObject compass = new GameObject("CompassWindow", typeof(RectTransform));
        compass.SetActive(false);
        Transform root = compass.transform;
        // GyroToggle and BtnToggle share one ToggleGroup, so turning one on turns the other off.
        ToggleGroup group = Add<ToggleGroup>("Compass", root);
        Add<Toggle>("GyroToggle", group.transform).group = group;
        Add<Toggle>("BtnToggle", group.transform).group = group;
        Add<Image>("Pointer", root);
        GameObject panel = Add<RectTransform>("Panel", root).gameObject;
        Add<CanvasGroup>("Hint", root);
        // Left and Right are the held buttons the host's press and release lines drive.
        Add<ButtonEventHandler>("Left", root);
        Add<ButtonEventHandler>("Right", root);
        for (int i = 1; i <= 3; i++)
        {
            // Three buttons, SpiritBtn1 to SpiritBtn3, under Panel, each with an Image, a TiltDown
            // that rocks it while enabled, and a paused tween.
            Button button = Add<Button>("SpiritBtn" + i, panel.transform);
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<TiltDown>();
            // charm is declared inside the loop, so each tween's setter scales its own button.
            Transform charm = button.transform;
            // The charm grows in when its animation plays.
            button.gameObject.AddComponent<DOTweenAnimation>().tween = DOTween.To(x => charm.localScale = Vector3.one * x, 0, 1, 0.5f).Pause();
        }
        // Only the third button gets DestroyedFX; having no CanvasGroup, it fades that button's
        // Image as Destroyed rises.
        panel.transform.Find("SpiritBtn3").gameObject.AddComponent<DestroyedFX>();
        CanvasGroup light = Add<CanvasGroup>("Light", root);
        // Light fades to 0 and back over one second each way, looping without end; it stays paused
        // until played.
        light.gameObject.AddComponent<DOTweenAnimation>().tween = light.DOFade(0, 1).SetLoops(-1, LoopType.Yoyo).Pause();
        Add<Button>("Tip", root);
        // Added last, once all its children exist.
        Compass = compass.AddComponent<CompassWindow>();
    }

    // The bar, 215 wide, with its player, the eight poles, a container and a waypoint icon.
    void BuildCompassBar()
    {
        // Built inactive and activated at the end, so CompassBar wakes with player, poles and
        // container already set.
        RectTransform barRect = new GameObject("CompassBar", typeof(RectTransform)).transform as RectTransform;
        barRect.sizeDelta = new Vector2(215, 30);
        barRect.gameObject.SetActive(false);
        Bar = barRect.gameObject.AddComponent<CompassBar>();
        Bar.player = new GameObject("Player").transform;
        Transform[] poles = new Transform[8];
        // The names follow the order of the pole fields assigned below: N, S, E, W, then NE, NW,
        // SE, SW.
        string[] names = { "N", "S", "E", "W", "NE", "NW", "SE", "SW" };
        for (int i = 0; i < 8; i++)
        {
            // Each pole is a CanvasGroup, whose alpha the host prints.
            poles[i] = Add<CanvasGroup>(names[i], barRect).transform;
        }
        Bar.north = poles[0]; Bar.south = poles[1]; Bar.east = poles[2]; Bar.west = poles[3];
        Bar.northEast = poles[4]; Bar.northWest = poles[5]; Bar.southEast = poles[6]; Bar.southWest = poles[7];
        Bar.container = Add<RectTransform>("Container", barRect);
        // The icon template stays at the root, outside the bar; every waypoint the host adds
        // shares it.
        WaypointIcon = Add<CanvasGroup>("WaypointIcon", null).transform;
        WaypointIcon.gameObject.AddComponent<Text>().text = "*";
        barRect.gameObject.SetActive(true);
    }
}
