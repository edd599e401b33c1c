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
    /// <summary>
    /// Names of the BackgroundScenes members, in declaration order; each is registered as a scene
    /// below and matched by the switch in BuildBackground, so a name with no case there gets only
    /// its root, prefab holder and theme text.
    /// </summary>
    public static readonly string[] Backgrounds = Enum.GetNames(typeof(BackgroundScenes));

    /// <summary>Registers every scene and builds the main one, which stays for the whole run.</summary>
    public static void Load(bool testing, string testingMac, string version = "1.4.2")
    {
        // Registering only stores each builder under its scene name; the main scene is the only
        // one built during Load, and it is built after all the others are registered.
        SceneManager.Register("Loading", BuildLoading);
        SceneManager.Register("UI", BuildUI);
        SceneManager.Register("Update", () => Make<UpdateSequence>("UpdateSequence", null, ("messages", At(Text("Messages"), 960, 540))));
        SceneManager.Register("Jackpot", BuildJackpot);
        // Since C# 5 a foreach variable is fresh on each pass, so every lambda builds its own
        // background rather than the one for the last name.
        foreach (var name in Backgrounds) SceneManager.Register(name, () => BuildBackground(name));
        BuildMain(testing, testingMac, version);
    }

    /// <summary>
    /// Builds a bare UI object, kept inactive while its RectTransform, parent and tag are set, then
    /// switched to the requested state. SetParent with worldPositionStays false keeps local values,
    /// and a null parent leaves the object at the scene root. A tag must be defined in the project,
    /// or Unity rejects it.
    /// </summary>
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
        // Awake and OnEnable of an inactive object are put off until it is activated, which is why
        // the object is made inactive here. Arguments are evaluated before the call, so the
        // objects passed as field values already exist and have woken when this one is made.
        var go = Obj(name, parent, null, false);
        var component = go.AddComponent<T>();
        Set(component, fields);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Sets fields by name through reflection, private ones included, and returns the target so
    /// calls can be chained. Each boxed value must be assignable to its field, so literal suffixes
    /// matter: 3 is an int and 3f is a float.
    /// </summary>
    private static T Set<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            // The search starts again from the most derived type for every field.
            var type = target.GetType();
            FieldInfo field = null;
            // GetField with NonPublic does not return private fields declared in a base class, so
            // the search climbs through BaseType; the most derived declaration of a name is found
            // first.
            for (; field == null && type != null; type = type.BaseType) field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A name found on no type in the chain leaves field null, and the call then throws.
            field.SetValue(target, value);
        }
        return target;
    }

    /// <summary>
    /// New object with a TextMeshProUGUI whose text field is set through Set, empty unless a text
    /// is given.
    /// </summary>
    private static TextMeshProUGUI Text(string name, Transform parent = null, string text = "") => Set(Obj(name, parent).AddComponent<TextMeshProUGUI>(), ("text", text));
    /// <summary>
    /// Sets the world position, unlike At, which sets the local one; Point("Container", 960, 540,
    /// canvas) lands at the screen centre whatever its parent.
    /// </summary>
    private static RectTransform Point(string name, float x, float y, Transform parent = null, string tag = null)
    {
        var rect = (RectTransform)Obj(name, parent, tag).transform;
        rect.position = new Vector3(x, y, 0);
        return rect;
    }

    private static T Comp<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

    /// <summary>
    /// Local position, relative to the parent; for an object with no parent it equals the world
    /// position.
    /// </summary>
    private static T At<T>(T component, float x, float y) where T : Component
    {
        component.transform.localPosition = new Vector3(x, y, 0);
        return component;
    }

    /// <summary>Places the object (within its parent) and gives it a picture: a blank sprite named after it, as the scene's art.</summary>
    private static T Shown<T>(T component, float x, float y) where T : Component
    {
        At(component, x, y);
        // An object holds only one Graphic, so an Image already there, as from Comp<Image>, is
        // reused rather than added a second time.
        var image = component.GetComponent<Image>() ?? component.gameObject.AddComponent<Image>();
        // The name is lower-cased: "Coin" gives a sprite named "coin".
        image.sprite = new Sprite { name = component.name.ToLowerInvariant() };
        return component;
    }

    /// <summary>
    /// Blank frames named frame0 up to frame(count-1): Sprites(3) gives frame0, frame1 and frame2.
    /// </summary>
    private static List<Sprite> Sprites(int count) => Enumerable.Range(0, count).Select(i => new Sprite { name = "frame" + i }).ToList();

    /// <summary>
    /// Each Make activates its object at once, so the Awake methods run in the order the objects
    /// are made here.
    /// </summary>
    private static void BuildMain(bool testing, string testingMac, string version)
    {
        Make<StartupEnvLoader>("StartupEnvLoader", null);
        var tests = Make<TestsController>("TestsController", null, ("IsTesting", testing), ("testingMAC", testingMac));
        // The tag is set after Make has activated the object, so it is in place for lookups after
        // its Awake, not during it.
        tests.tag = GameManager.TESTING_CONTROLLER_TAG;
        Make<LocalizationController>("LocalizationController", null);
        Make<GameManager>("GameManager", null);

        // The frames are anchored at the top left of the screen.
        var framesCanvas = Point("FramesCanvas", 0, 1080, null, GameManager.FRAMES_CANVAS_TAG).gameObject;
        // This layout group is handed to JackpotManager below.
        var layout = framesCanvas.AddComponent<VerticalLayoutGroup>();
        // Templates live under an inactive root, and the frame is inactive itself, so its
        // JackpotFrame does not wake here and clones made from it start inactive; AssetManager
        // activates each clone after setting its order and texture.
        var prefabs = Obj("Prefabs", null, null, false).transform;
        var frame = Obj("JackpotFrame", prefabs, "Frame", false);
        ((RectTransform)frame.transform).anchoredPosition = new Vector2(960, -200);
        Set(frame.AddComponent<JackpotFrame>(), ("textTitle", Text("Title", frame.transform)), ("textValue", Text("Value", frame.transform)), ("rawImage", Comp<RawImage>("FrameImage", frame.transform)));
        // Starts hidden; AssetManager shows and hides it as one of its jackpot elements.
        var jackpotBackdrop = Obj("JackpotBackdrop", null, null, false);
        // The MAC and version texts are root-level objects at the bottom corners: (200, 40) and
        // (1800, 40).
        Make<AssetManager>("AssetManager", null, ("macAddressTMP", At(Text("MacAddress"), 200, 40)), ("gameVersionTMP", At(Text("GameVersion"), 1800, 40)),
            ("frameTemplate", frame), ("jackpotElements", new List<GameObject> { jackpotBackdrop }));

        Make<MacController>("MacController", null);
        Make<GameVersion>("GameVersion", null, ("version", version));
        Make<APIHandler>("APIHandler", null);
        // TestsController was made before BackgroundManager existed, so its backgroundManager
        // field is filled in afterwards, once both have woken.
        var background = Make<BackgroundManager>("BackgroundManager", null);
        Set(tests, ("backgroundManager", background));
        // The WinSong AudioSource is a separate root-level object, made before JackpotManager and
        // passed in as a field.
        var jackpots = Make<JackpotManager>("JackpotManager", null, ("blink", new Material { name = "Blink" }), ("winSong", Comp<AudioSource>("WinSong")), ("verticalLayout", layout));
        Make<SceneController>("SceneController", null, ("backgroundManager", background), ("jackpotManager", jackpots));
        Make<ConnectionMonitor>("ConnectionMonitor", null);
        Make<MqttNetService>("MqttNetService", null);
        Make<MQTTManager>("MQTTManager", null);
        Make<MqttGameRestarter>("MqttGameRestarter", null);

        // The hide point lies below the bottom edge of the 1080-high screen and the show point is
        // 100 above it; both are root-level, so these are world positions.
        var hide = Point("ErrorHide", 960, -200);
        var error = Obj("ErrorNotification", null, null, false);
        Set(error.AddComponent<ErrorNotificationBehavior>(), ("textMessage", Text("ErrorText", error.transform)), ("hidePosition", hide), ("showPosition", Point("ErrorShow", 960, 100)));
        // The notification is moved to its hide point before it is activated, so it starts
        // off-screen.
        error.transform.position = hide.position;
        error.SetActive(true);
    }

    private static void BuildLoading()
    {
        // Canvas centred at (960, 540); the loading texts are its children.
        var canvas = Point("LoadingCanvas", 960, 540);
        Make<LoadingTextIInfo>("Info", canvas, ("macAddress_TMP", Text("LoadingMac", canvas)), ("gameVersion_TMP", Text("LoadingVersion", canvas)));
        // Kept inactive until both components are on it, so ShowErrorMessage finds its
        // TextMeshProUGUI when it wakes.
        var message = Obj("ErrorMessage", canvas, null, false);
        message.AddComponent<TextMeshProUGUI>();
        message.AddComponent<ShowErrorMessage>();
        message.SetActive(true);
    }

    private static void BuildUI()
    {
        var canvas = Point("UICanvas", 960, 540);
        canvas.sizeDelta = new Vector2(1920, 1080);
        // An x of 3000 puts the hidden panel past the right edge of a 1920-wide screen.
        var historyHide = Point("HistoryHide", 3000, 540);
        var historyObject = Obj("JackpotHistory", canvas, null, false);
        var panel = historyObject.transform;
        panel.position = historyHide.position;
        // A 5 by 5 grid of texts, local to the panel: column c sits at x = 300c - 600 and row r at
        // y = 200 - 100r, so History2.3 lands at (300, 0).
        var rows = Enumerable.Range(0, 5).Select(row => new PrizeRecords
        {
            listTextValues = Enumerable.Range(0, 5).Select(column => At(Text($"History{row}.{column}", panel), 300 * column - 600, 200 - 100 * row)).ToList()
        }).ToList();
        // The AudioSource is added before JackpotHistory, so it is present when the panel is
        // activated.
        historyObject.AddComponent<AudioSource>();
        var history = Set(historyObject.AddComponent<JackpotHistory>(), ("logo", At(Comp<Image>("Logo", panel), 0, 350)), ("historyPrizes", rows),
            ("prizeBlinking", Obj("PrizeBlinking", panel)), ("showPosition", Point("HistoryShow", 960, 540)), ("hidePosition", historyHide));
        historyObject.SetActive(true);

        // The scrolling text and its 1920 by 100 background both start disabled.
        var message = Text("ScrollingMessage", canvas);
        message.enabled = false;
        var scrollBackground = Shown(Comp<Image>("ScrollingBackground", canvas), 0, 0);
        scrollBackground.rectTransform.sizeDelta = new Vector2(1920, 100);
        scrollBackground.enabled = false;
        // The hide point at x -1040 is 2000 to the left of the start point at 960.
        Make<TextScroller>("TextScroller", canvas, ("scrollingMessageBackground", scrollBackground), ("message", message), ("canvas", canvas),
            ("container", Point("Container", 960, 540, canvas)), ("startPoint", Point("StartPoint", 960, 540, canvas)), ("hidePoint", Point("HidePoint", -1040, 540, canvas)));

        // The advert starts at its hide point, 600 below the bottom edge; the show and hide points
        // are root-level, so their positions are world positions.
        var advert = Point("Advert", 960, -600, canvas);
        // history is the JackpotHistory built above, so both refer to the same panel.
        Make<ImageNotification>("ImageNotification", canvas, ("notificationPrize", advert), ("rawImage", Comp<RawImage>("AdvertImage", advert)),
            ("showPoint", Point("AdvertShow", 960, 540)), ("hidePoint", Point("AdvertHide", 960, -600)), ("history", history));
    }

    private static void BuildJackpot()
    {
        var canvas = Point("JackpotCanvas", 960, 540);
        var score = Obj("ScorePanel", canvas).transform;
        // Each controller gets a list holding one ParticleSystem, named after it with "Particles"
        // appended.
        FireworksController Fireworks(string name) => Make<FireworksController>(name, canvas, ("particleSystems", new List<ParticleSystem> { Comp<ParticleSystem>(name + "Particles", canvas) }));
        // The arguments are evaluated before Make runs, so the fireworks, confetti, value text and
        // coin particle and audio objects are made and woken before JackpotWin's object; the
        // CanvasGroup is put on the canvas itself.
        Make<JackpotWin>("JackpotWin", canvas, ("winScreenCG", canvas.gameObject.AddComponent<CanvasGroup>()), ("scorePanel", score),
            ("fireworksController", Fireworks("Fireworks")), ("confettiController", Fireworks("Confetti")),
            ("jackpotText", Make<SetValueWithExtraText>("JackpotValue", score, ("text", Text("JackpotValueText", score)))),
            ("coinRewardPS", Comp<ParticleSystem>("CoinReward", canvas)), ("coinRainAudio", Comp<AudioSource>("CoinRain", canvas)), ("coinExplodeAudio", Comp<AudioSource>("CoinExplode", canvas)));
    }

    /// <summary>Each themed background with the animations that belong to it, anchored at the bottom left of the screen.</summary>
    private static void BuildBackground(string name)
    {
        // The root is named after the scene, such as "vegasBackground".
        var root = Obj(name + "Background").transform;
        var prefabs = Obj("Prefabs", root, null, false).transform;
        // The TextMeshProUGUI is added after Make has activated TextByBackgroundColor, so it is
        // there by Start but not during Awake.
        Make<TextByBackgroundColor>("ThemeText", root).gameObject.AddComponent<TextMeshProUGUI>();
        // Makes an end marker, named and tagged endTag, at (endX, 0) under the root, and an
        // inactive template under the prefab holder whose MoveSpawnObjects carries that tag.
        RectTransform Moving(string prefab, string endTag, float endX)
        {
            Point(endTag, endX, 0, root, endTag);
            var rect = Shown((RectTransform)Obj(prefab, prefabs).transform, 0, 0);
            Set(rect.gameObject.AddComponent<MoveSpawnObjects>(), ("tagName", endTag));
            return rect;
        }
        switch (name)
        {
            case "default":
                Shown(Make<OscillationMovement>("Coin", root, ("oscillationTrayectory", 40f), ("oscillationSeconds", 2f)), 960, 900);
                At(Make<FadeOutAnim>("Glow", root, ("frames", Sprites(3)), ("spawnTime", 2f), ("alphaFadeIn", 1f)), 960, 540);
                // Music is root-level, not under the background root.
                var music = Obj("Music");
                music.AddComponent<AudioSource>();
                music.AddComponent<DontDestroyOnLoadObject>();
                break;
            case "deporte":
                // Built inactive so that both components wake only after their fields are set; the
                // disabled OscillationMovement still gets Awake but no Update until it is enabled.
                var player = Obj("Player", root, null, false);
                Shown(player.transform, -200, 200);
                Set(player.AddComponent<OscillationMovement>(), ("oscillationTrayectory", 30f), ("oscillationSeconds", 1.5f)).enabled = false;
                Set(player.AddComponent<DeportePlayerBehaviour>(), ("finalPosition", Point("PlayerFinal", 400, 200, root)));
                player.SetActive(true);
                // Tagged "Goal", the tag the Ball's LinearMovement is given.
                Point("Goal", 1800, 300, root, "Goal");
                Shown(Make<LinearMovement>("Ball", root, ("tagName", "Goal")), 200, 300);
                break;
            case "desierto":
                Make<SandstromController>("Sandstorm", root, ("sandstormLeft", Comp<ParticleSystem>("SandLeft", root)), ("sandstormRigth", Comp<ParticleSystem>("SandRight", root)));
                // The camel's bounds are ints; the Animator is added after Make has activated the
                // object.
                Shown(Make<BoolAnimationTrigger>("Camel", root, ("secondsAnimateMin", 3), ("secondsAnimateMax", 8), ("boolAnimName", "Blink")), 1500, 300).gameObject.AddComponent<Animator>();
                var elephant = Moving("Elephant", "ElephantEnd", 2200).gameObject;
                // The template is already inactive in the hierarchy under the prefab holder; this
                // also clears its own active flag.
                elephant.SetActive(false);
                Make<SpawnElephant>("ElephantSpawner", root, ("elephant", elephant), ("parent", Point("ElephantStart", -300, 200, root)));
                Make<SpawnFish>("Oasis", root, ("fish", Moving("Fish", "FishEnd", 2100).gameObject), ("spawnPointList", new List<RectTransform> { Point("FishStart", -200, 150, root) }));
                break;
            case "invierno":
                // Five snow cars pooled, one made every 4 seconds, starting from local (-200,
                // 800).
                At(Make<SnowCarMovement>("SnowCars", root, ("snowCar", Moving("SnowCar", "SnowEnd", 2000).gameObject), ("instantiateSeconds", 4f), ("amountToPool", 5)), -200, 800);
                var wheel = Shown(Make<RotationMovement>("CableWheel", root, ("speed", 20f), ("angle", 360f)), 1500, 850);
                // The cabin is a child of the rotating wheel, 150 below its centre.
                Shown(Make<CabinRotation>("Cabin", wheel.transform), 0, -150);
                break;
            case "oeste":
                // FlipImage's leftRight is a public field set directly, matching the cowboy's
                // left-right oscillation.
                Shown(Make<OscillationMovement>("Cowboy", root, ("leftRight", true), ("oscillationTrayectory", 600f), ("oscillationSeconds", 6f)), 300, 250).gameObject.AddComponent<FlipImage>().leftRight = true;
                Shown(Make<BoolAnimationTrigger>("Saloon", root, ("secondsAnimateMin", 4), ("secondsAnimateMax", 10), ("boolAnimName", "Open")), 1500, 400).gameObject.AddComponent<Animator>();
                break;
            case "ruleta":
                Shown(Make<RotationMovement>("Wheel", root, ("speed", 8f), ("angle", -360f)), 500, 540);
                // The three layout points all start at the root's origin.
                Make<AdjustToResolution>("Layout", root, ("ScorePanel", Point("Score", 0, 0, root)), ("textMessage", Point("Message", 0, 0, root)), ("textMessage2", Point("Message2", 0, 0, root)));
                break;
            case "vegas":
                At(Make<FadeOutAnim>("Lights", root, ("frames", Sprites(4)), ("spawnTime", 1f), ("alphaFadeIn", 0.8f)), 960, 540);
                Shown(Make<OscillationMovement>("Sign", root, ("oscillationTrayectory", 15f), ("oscillationSeconds", 1f)), 960, 900);
                break;
            case "zeus":
                // Five lightning frames plus a blank sprite, spawned every 2 to 6 seconds.
                Shown(Make<LightingBoltAnimation>("Lightning", root, ("frames", Sprites(5)), ("blankImage", new Sprite { name = "blank" }), ("spawnTimeSecondsMinLimit", 2f),
                    ("spawnTimeSecondsMaxLimit", 6f), ("framesRateMax", 0.2f)), 960, 700);
                break;
        }
    }
}
