// The parts of the example's scene (example/Program.cs, BuildScene) that the game tests use.
using CALTADEX;
using CALTADEX.GarmeVioExt;
using CyriZa.GarmeVioExt;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utage;

class Scene
{
    public AdvEngine Engine;
    public ChatDataManager Chat;
    public CallDataManager Call;
    public SpriteEffectDataManager Effects;
    public AdvChatMessageWindow ChatWindow, CallWindow;
    public AdvSelectionManagerEx Selections;
    public CanvasGroup Lucky, Trust;
    public Text LuckyText;
    public Slider TrustSlider;
    public UguiView Gauges;

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        GameObject obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        return obj.AddComponent<T>();
    }

    public Scene()
    {
        GameObject engineObject = new GameObject("AdvEngine");
        engineObject.SetActive(false);
        Engine = engineObject.AddComponent<AdvEngine>();
        engineObject.AddComponent<AdvEngineStarterEx>();
        engineObject.AddComponent<AdvConfigEx>();
        Selections = engineObject.AddComponent<AdvSelectionManagerEx>();
        Chat = engineObject.AddComponent<ChatDataManager>();
        Call = engineObject.AddComponent<CallDataManager>();
        Effects = engineObject.AddComponent<SpriteEffectDataManager>();
        Chat.engine = Call.engine = Effects.engine = Engine;
        Chat.chatMessageWindow = ChatWindow = Add<AdvChatMessageWindow>("ChatMessageWindow", Engine.transform);
        CallWindow = Call.callMessageWindow = Add<AdvCallMessageWindow>("CallMessageWindow", Engine.transform);
        Engine.Page.onChangeText.AddListener(Chat.OnChangeText);
        Engine.Page.onChangeText.AddListener(Call.OnChangeText);
        Engine.onPostLoad.AddListener(Effects.StartEffect);
        Engine.GraphicManager.CreateLayer("Layer");
        Add<Camera>("Camera", Add<CameraRoot>("UICamera", Engine.transform).transform);
        engineObject.SetActive(true);

        GameObject messages = new GameObject("Messages");
        messages.SetActive(false);
        Engine.SendMessageTarget = messages;
        messages.AddComponent<CommandSendMessage>().engine = Engine;
        CommandSendUIMessage ui = messages.AddComponent<CommandSendUIMessage>();
        Gauges = Add<UguiView>("Gauges", null);
        Lucky = Add<CanvasGroup>("Lucky", Gauges.transform);
        LuckyText = Add<Text>("LuckyText", Lucky.transform);
        Trust = Add<CanvasGroup>("Trust", Gauges.transform);
        TrustSlider = Add<Slider>("TrustSlider", Trust.transform);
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
    }

    public static CompassWindow CompassWindow()
    {
        GameObject compass = new GameObject("CompassWindow", typeof(RectTransform));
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
            button.gameObject.AddComponent<DOTweenAnimation>().tween = DOTween.To(x => charm.localScale = Vector3.one * x, 0, 1, 0.5f).Pause();
        }
        panel.transform.Find("SpiritBtn3").gameObject.AddComponent<DestroyedFX>();
        CanvasGroup light = Add<CanvasGroup>("Light", root);
        light.gameObject.AddComponent<DOTweenAnimation>().tween = light.DOFade(0, 1).SetLoops(-1, LoopType.Yoyo).Pause();
        Add<Button>("Tip", root);
        return compass.AddComponent<CompassWindow>();
    }

    public static CompassBar CompassBar(out Transform icon)
    {
        RectTransform barRect = new GameObject("CompassBar", typeof(RectTransform)).transform as RectTransform;
        barRect.sizeDelta = new Vector2(215, 30);
        barRect.gameObject.SetActive(false);
        CompassBar bar = barRect.gameObject.AddComponent<CompassBar>();
        bar.player = new GameObject("Player").transform;
        Transform[] poles = new Transform[8];
        for (int i = 0; i < 8; i++)
        {
            poles[i] = Add<CanvasGroup>("Pole" + i, barRect).transform;
        }
        bar.north = poles[0]; bar.south = poles[1]; bar.east = poles[2]; bar.west = poles[3];
        bar.northEast = poles[4]; bar.northWest = poles[5]; bar.southEast = poles[6]; bar.southWest = poles[7];
        bar.container = Add<RectTransform>("Container", barRect);
        icon = Add<CanvasGroup>("WaypointIcon", null).transform;
        barRect.gameObject.SetActive(true);
        return bar;
    }
}
