// Does Unity's part of loading the scenes: builds the objects and components that the scene files
// would hold, with their serialized fields set as the inspector would. Sprites, textures and sounds are blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jackpot.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    public static readonly string[] Backgrounds = Enum.GetNames(typeof(BackgroundScenes));

    /// <summary>Registers every scene and builds the main one, which stays for the whole run.</summary>
    public static void Load(bool testing, string testingMac, string version = "1.4.2")
    {
        SceneManager.Register("Loading", BuildLoading);
        SceneManager.Register("UI", BuildUI);
        SceneManager.Register("Update", () => Make<UpdateSequence>("UpdateSequence", null, ("messages", Text("Messages"))));
        SceneManager.Register("Jackpot", BuildJackpot);
        foreach (var name in Backgrounds) SceneManager.Register(name, () => BuildBackground(name));
        BuildMain(testing, testingMac, version);
    }

    private static GameObject Obj(string name, Transform parent = null, string tag = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        if (tag != null) go.tag = tag;
        go.SetActive(active);
        return go;
    }

    /// <summary>Adds T to a new object, sets its fields, then activates it, so Awake sees them set.</summary>
    private static T Make<T>(string name, Transform parent, params (string field, object value)[] fields) where T : Component
    {
        var go = Obj(name, parent, null, false);
        var component = go.AddComponent<T>();
        Set(component, fields);
        go.SetActive(true);
        return component;
    }

    private static T Set<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            var type = target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType) field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(target, value);
        }
        return target;
    }

    private static TextMeshProUGUI Text(string name, Transform parent = null, string text = "") => Set(Obj(name, parent).AddComponent<TextMeshProUGUI>(), ("text", text));
    private static RectTransform Point(string name, float x, float y, Transform parent = null, string tag = null)
    {
        var rect = (RectTransform)Obj(name, parent, tag).transform;
        rect.position = new Vector3(x, y, 0);
        return rect;
    }

    private static T Comp<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();
    private static List<Sprite> Sprites(int count) => Enumerable.Range(0, count).Select(i => new Sprite { name = "frame" + i }).ToList();

    private static void BuildMain(bool testing, string testingMac, string version)
    {
        Make<StartupEnvLoader>("StartupEnvLoader", null);
        var tests = Make<TestsController>("TestsController", null, ("IsTesting", testing), ("testingMAC", testingMac));
        tests.tag = GameManager.TESTING_CONTROLLER_TAG;
        Make<LocalizationController>("LocalizationController", null);
        Make<GameManager>("GameManager", null);

        var framesCanvas = Obj("FramesCanvas", null, GameManager.FRAMES_CANVAS_TAG);
        var layout = framesCanvas.AddComponent<VerticalLayoutGroup>();
        var prefabs = Obj("Prefabs", null, null, false).transform;
        var frame = Obj("JackpotFrame", prefabs, "Frame", false);
        Set(frame.AddComponent<JackpotFrame>(), ("textTitle", Text("Title", frame.transform)), ("textValue", Text("Value", frame.transform)), ("rawImage", Comp<RawImage>("Image", frame.transform)));
        var jackpotBackdrop = Obj("JackpotBackdrop", null, null, false);
        Make<AssetManager>("AssetManager", null, ("macAddressTMP", Text("MacAddress")), ("gameVersionTMP", Text("GameVersion")),
            ("frameTemplate", frame), ("jackpotElements", new List<GameObject> { jackpotBackdrop }));

        Make<MacController>("MacController", null);
        Make<GameVersion>("GameVersion", null, ("version", version));
        Make<APIHandler>("APIHandler", null);
        var background = Make<BackgroundManager>("BackgroundManager", null);
        Set(tests, ("backgroundManager", background));
        var jackpots = Make<JackpotManager>("JackpotManager", null, ("blink", new Material { name = "Blink" }), ("winSong", Comp<AudioSource>("WinSong")), ("verticalLayout", layout));
        Make<SceneController>("SceneController", null, ("backgroundManager", background), ("jackpotManager", jackpots));
        Make<ConnectionMonitor>("ConnectionMonitor", null);
        Make<MqttNetService>("MqttNetService", null);
        Make<MQTTManager>("MQTTManager", null);
        Make<MqttGameRestarter>("MqttGameRestarter", null);

        var hide = Point("ErrorHide", 960, -200);
        var error = Make<ErrorNotificationBehavior>("ErrorNotification", null, ("textMessage", Text("ErrorText")), ("hidePosition", hide), ("showPosition", Point("ErrorShow", 960, 100)));
        error.transform.position = hide.position;
    }

    private static void BuildLoading()
    {
        var canvas = Obj("LoadingCanvas").transform;
        Make<LoadingTextIInfo>("Info", canvas, ("macAddress_TMP", Text("LoadingMac", canvas)), ("gameVersion_TMP", Text("LoadingVersion", canvas)));
        var message = Obj("ErrorMessage", canvas, null, false);
        message.AddComponent<TextMeshProUGUI>();
        message.AddComponent<ShowErrorMessage>();
        message.SetActive(true);
    }

    private static void BuildUI()
    {
        var canvas = Point("UICanvas", 0, 0);
        canvas.sizeDelta = new Vector2(1920, 1080);
        var rows = Enumerable.Range(0, 5).Select(row => new PrizeRecords
        {
            listTextValues = Enumerable.Range(0, 5).Select(column => Text($"History{row}.{column}", canvas)).ToList()
        }).ToList();
        var historyObject = Obj("JackpotHistory", canvas, null, false);
        historyObject.AddComponent<AudioSource>();
        var history = Set(historyObject.AddComponent<JackpotHistory>(), ("logo", Comp<Image>("Logo", canvas)), ("historyPrizes", rows),
            ("prizeBlinking", Obj("PrizeBlinking", canvas)), ("showPosition", Point("HistoryShow", 960, 540)), ("hidePosition", Point("HistoryHide", 3000, 540)));
        historyObject.SetActive(true);

        var message = Text("ScrollingMessage", canvas);
        message.enabled = false;
        var scrollBackground = Comp<Image>("ScrollingBackground", canvas);
        scrollBackground.enabled = false;
        Make<TextScroller>("TextScroller", canvas, ("scrollingMessageBackground", scrollBackground), ("message", message), ("canvas", canvas),
            ("container", Point("Container", 0, 0, canvas)), ("startPoint", Point("StartPoint", 0, 0, canvas)), ("hidePoint", Point("HidePoint", -2000, 0, canvas)));

        var advert = Point("Advert", 0, 0, canvas);
        Make<ImageNotification>("ImageNotification", canvas, ("notificationPrize", advert), ("rawImage", Comp<RawImage>("AdvertImage", advert)),
            ("showPoint", Point("AdvertShow", 960, 540)), ("hidePoint", Point("AdvertHide", 960, -600)), ("history", history));
    }

    private static void BuildJackpot()
    {
        var canvas = Obj("JackpotCanvas").transform;
        var score = Obj("ScorePanel", canvas).transform;
        FireworksController Fireworks(string name) => Make<FireworksController>(name, canvas, ("particleSystems", new List<ParticleSystem> { Comp<ParticleSystem>(name + "Particles", canvas) }));
        Make<JackpotWin>("JackpotWin", canvas, ("winScreenCG", canvas.gameObject.AddComponent<CanvasGroup>()), ("scorePanel", score),
            ("fireworksController", Fireworks("Fireworks")), ("confettiController", Fireworks("Confetti")),
            ("jackpotText", Make<SetValueWithExtraText>("JackpotValue", score, ("text", Text("JackpotValueText", score)))),
            ("coinRewardPS", Comp<ParticleSystem>("CoinReward", canvas)), ("coinRainAudio", Comp<AudioSource>("CoinRain", canvas)), ("coinExplodeAudio", Comp<AudioSource>("CoinExplode", canvas)));
    }

    /// <summary>Each themed background with the animations that belong to it.</summary>
    private static void BuildBackground(string name)
    {
        var root = Obj(name + "Background").transform;
        var prefabs = Obj("Prefabs", root, null, false).transform;
        Make<TextByBackgroundColor>("ThemeText", root).gameObject.AddComponent<TextMeshProUGUI>();
        RectTransform Moving(string prefab, string endTag, float endX)
        {
            Point(endTag, endX, 0, root, endTag);
            var rect = Point(prefab, 0, 0, prefabs);
            Set(rect.gameObject.AddComponent<MoveSpawnObjects>(), ("tagName", endTag));
            return rect;
        }
        switch (name)
        {
            case "default":
                Make<OscillationMovement>("Coin", root, ("oscillationTrayectory", 40f), ("oscillationSeconds", 2f));
                Make<FadeOutAnim>("Glow", root, ("frames", Sprites(3)), ("spawnTime", 2f), ("alphaFadeIn", 1f));
                var music = Obj("Music", root);
                music.AddComponent<AudioSource>();
                music.AddComponent<DontDestroyOnLoadObject>();
                break;
            case "deporte":
                var player = Obj("Player", root, null, false);
                Set(player.AddComponent<OscillationMovement>(), ("oscillationTrayectory", 30f), ("oscillationSeconds", 1.5f)).enabled = false;
                Set(player.AddComponent<DeportePlayerBehaviour>(), ("finalPosition", Point("PlayerFinal", 400, 0, root)));
                player.SetActive(true);
                Point("Goal", 1800, 300, root, "Goal");
                Make<LinearMovement>("Ball", root, ("tagName", "Goal"));
                break;
            case "desierto":
                Make<SandstromController>("Sandstorm", root, ("sandstormLeft", Comp<ParticleSystem>("SandLeft", root)), ("sandstormRigth", Comp<ParticleSystem>("SandRight", root)));
                Make<BoolAnimationTrigger>("Camel", root, ("secondsAnimateMin", 3), ("secondsAnimateMax", 8), ("boolAnimName", "Blink")).gameObject.AddComponent<Animator>();
                var elephant = Moving("Elephant", "ElephantEnd", 2200).gameObject;
                elephant.SetActive(false);
                Make<SpawnElephant>("ElephantSpawner", root, ("elephant", elephant), ("parent", Point("ElephantStart", -300, 200, root)));
                Make<SpawnFish>("Oasis", root, ("fish", Moving("Fish", "FishEnd", 1500).gameObject), ("spawnPointList", new List<RectTransform> { Point("FishStart", 200, -300, root) }));
                break;
            case "invierno":
                Make<SnowCarMovement>("SnowCars", root, ("snowCar", Moving("SnowCar", "SnowEnd", 2000).gameObject), ("instantiateSeconds", 4f), ("amountToPool", 5));
                var wheel = Make<RotationMovement>("CableWheel", root, ("speed", 20f), ("angle", 360f));
                Make<CabinRotation>("Cabin", wheel.transform);
                break;
            case "oeste":
                Make<OscillationMovement>("Cowboy", root, ("leftRight", true), ("oscillationTrayectory", 600f), ("oscillationSeconds", 6f)).gameObject.AddComponent<FlipImage>().leftRight = true;
                Make<BoolAnimationTrigger>("Saloon", root, ("secondsAnimateMin", 4), ("secondsAnimateMax", 10), ("boolAnimName", "Open")).gameObject.AddComponent<Animator>();
                break;
            case "ruleta":
                Make<RotationMovement>("Wheel", root, ("speed", 8f), ("angle", -360f));
                Make<AdjustToResolution>("Layout", root, ("ScorePanel", Point("Score", 0, 0, root)), ("textMessage", Point("Message", 0, 0, root)), ("textMessage2", Point("Message2", 0, 0, root)));
                break;
            case "vegas":
                Make<FadeOutAnim>("Lights", root, ("frames", Sprites(4)), ("spawnTime", 1f), ("alphaFadeIn", 0.8f));
                Make<OscillationMovement>("Sign", root, ("oscillationTrayectory", 15f), ("oscillationSeconds", 1f));
                break;
            case "zeus":
                Make<LightingBoltAnimation>("Lightning", root, ("frames", Sprites(5)), ("blankImage", new Sprite { name = "blank" }), ("spawnTimeSecondsMinLimit", 2f),
                    ("spawnTimeSecondsMaxLimit", 6f), ("framesRateMax", 0.2f)).gameObject.AddComponent<Image>();
                break;
        }
    }
}
