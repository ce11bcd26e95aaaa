// The start: plays the game on the stand-in engine doing only the host's part. It builds the scenes of the
// build list in code as their scene files hold them, feeds the accelerometer and the microphone, advances
// frames and prints what the game's own events report.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using RAIN.Entities;
using RAIN.Entities.Aspects;
using RAIN.Perception.Sensors;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const int Instructions = 0, Loading = 2, FirstStage = 3, Dive = 4;
    static readonly System.Random air = new System.Random(7); // the breath hiss, the same every run
    static readonly List<GameObject> sleeping = new List<GameObject>();
    static InitScene init;
    static InstructionsPanel shown;
    static Button next, start;
    static Text loadingText;
    static TextMeshProUGUI loaderText;
    static SharkAI shark;
    static int steps, breaths, printedOxygen;
    static float lastBreath = -1f;

    static int Active { get { return SceneManager.GetActiveScene().buildIndex; } }

    static int Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Host.Reset();
        PlayerPrefs.DeleteAll(); // a fresh install: nothing finished, nothing purchased
        Host.SetMicrophoneDevices("mic");
        Host.SetAcceleration(Vector3.down);
        Host.RegisterScene("Instructions", BuildInstructions);
        Host.RegisterScene("Credits", () => { }); // not reached in this run
        Host.RegisterScene("Loading", BuildLoading);
        Host.RegisterScene("FirstStage", BuildStage);
        Host.RegisterScene("Dive", BuildStage);
        SceneManager.sceneLoaded += (scene, mode) => Say("scene loaded: " + scene.name + " (" + scene.buildIndex + ")");
        SceneManager.LoadScene(Instructions);
        // The instructions: continue, breathe until the breath bar is full, walk eight steps, start the dive.
        Feed(60, None, None);
        Click(next);
        Feed(60, None, None);
        while (shown is BreathInstructionsPanel && Time.time < 120) Feed(210, None, Breathing);
        Feed(60, None, None);
        while (shown is StepsInstructionsPanel && Time.time < 120) Feed(30, Walking, None);
        Feed(30, None, None);
        Say("loading panel: " + loadingText.text);
        while (!start.interactable && Time.time < 120) Feed(1, None, None);
        Say("loading panel: " + loadingText.text);
        Click(start);
        Feed(60, None, None); // stops once the first stage is loaded
        Say("shark: " + shark.Alert);
        // Swim to the exit: walking on the spot and breathing, until the stage is finished and left.
        while (Active == FirstStage && Time.time < 180) Feed(210, Walking, Breathing);
        Feed(1, None, None); // the loading screen's first frame
        if (Active == Loading) Say("loading screen: " + loaderText.text.Replace("\n", " | "));
        while (Active != Dive && Time.time < 180) Feed(1, None, None);
        Feed(60, None, None);
        Say("first stage grade: " + ScorePersistor.Instance.ScoreToGrade("FirstStage") + "; " + steps + " steps, " + breaths + " breaths in all");
        return Active == Dive && steps > 0 && breaths > 0 ? 0 : 1;
    }

    static void Say(string text) { Console.WriteLine("[" + Time.time.ToString("F1").PadLeft(5) + " s] " + text); }

    // Device input for some frames: the head bobs by bob(i) g on the accelerometer (gravity is -1 g on y)
    // and the microphone hears hiss of amplitude breath(i). It stops early when another scene loads.
    static void Feed(int frames, Func<int, float> bob, Func<int, float> breath)
    {
        int scene = Active;
        for (int i = 0; i < frames && Active == scene; i++)
        {
            if (breath(i) > 0)
            {
                var samples = new float[735]; // 1/60 s at 44.1 kHz
                for (int k = 0; k < samples.Length; k++) samples[k] = breath(i) * (float)(air.NextDouble() * 2 - 1);
                Host.FeedMicrophone(samples);
            }
            Host.SetAcceleration(new Vector3(0, -1 + bob(i), 0));
            Host.Step(1f / 60f);
            InstructionsPanel now = init != null ? init.panels.Find(p => p.GetComponent<CanvasGroup>().interactable) : null;
            if (now != null && now != shown) Say("panel shown: " + now.GetType().Name);
            shown = now;
        }
    }

    static float None(int frame) { return 0f; }
    static float Walking(int frame) { return -0.15f * Mathf.Cos(2 * Mathf.PI * frame / 30f); } // a step each 0.5 s
    static float Breathing(int frame) { return frame % 210 < 150 ? 0.6f : 0f; } // 2.5 s exhale, 1 s pause

    // A gaze click from the event system.
    static void Click(Button button) { Say("click: " + button.name); button.OnPointerClick(new PointerEventData(null)); }

    // What the example prints: steps, breaths (one line per exhale) and the oxygen level each 5%.
    static void Watch(Pedometer pedometer, BreathDetector breather, OxygenTank tank)
    {
        pedometer.OnStep += step => Say("step " + ++steps + " (strength " + step.strenght.ToString("F2") + ")");
        breather.OnBreathDetected += (breathy, noisy) =>
        {
            if (Time.time - lastBreath > 0.5f) Say("breath " + ++breaths + " (breathiness " + breathy.ToString("F2") + ")");
            lastBreath = Time.time;
        };
        if (tank == null) return;
        printedOxygen = 100;
        tank.OnOxygenLevelChanged += level => { if (level * 100 <= printedOxygen - 5) Say("oxygen " + (printedOxygen = Mathf.RoundToInt(level * 100)) + "%"); };
    }

    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    // Scene objects are built inactive with their inspector fields set, then woken together as a load does.
    static GameObject Off(string name, Vector3 position = default(Vector3))
    {
        var go = Make(name, position); go.SetActive(false); sleeping.Add(go); return go;
    }

    static void Wake() { foreach (var go in sleeping) go.SetActive(true); sleeping.Clear(); }

    static T Child<T>(Transform parent) where T : Component
    {
        var go = Make(typeof(T).Name, parent.position, parent);
        return go.GetComponent<T>() ?? go.AddComponent<T>(); // a Transform is there already
    }

    static T Panel<T>(Transform parent) where T : InstructionsPanel { return Child<CanvasGroup>(parent).gameObject.AddComponent<T>(); }

    static Button Btn(Transform parent, string name, UnityAction onClick)
    {
        var button = Child<Button>(parent);
        button.name = name; button.onClick.AddListener(onClick);
        return button;
    }

    static AnimationCurve NoSteam() { return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)); }

    // Scene 0: the managers kept across loads, and the instructions canvas with its panels.
    static void BuildInstructions()
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<BackButton>(); // first: SceneSequencer.OnEnable reads BackButton.Instance
        managers.AddComponent<SceneSequencer>();
        managers.AddComponent<LevelAvailable>();
        managers.AddComponent<ScorePersistor>();
        Transform canvas = Off("Canvas").transform;
        Child<Camera>(canvas).tag = "MainCamera";
        var texts = Child<TranslationProvider>(canvas);
        var projector = Child<Light>(canvas).gameObject.AddComponent<SlideProyector>();
        projector.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("Click", 4410, 1, 44100, false);
        typeof(SlideProyector).GetField("backgroundImage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(projector, Child<Image>(canvas));
        var detector = Child<BreathDetector>(canvas);
        var pedometer = Child<Pedometer>(canvas);
        var earphones = Panel<EarphonesInstructionsPanel>(canvas);
        earphones.microphone = detector.GetComponent<MicrophoneLinker>(); earphones.textProvider = texts;
        earphones.earphonesMessage = Child<TextMeshProUGUI>(earphones.transform);
        earphones.breatherMessage = Child<TextMeshProUGUI>(earphones.transform);
        next = Btn(earphones.transform, "Continue", earphones.Continue);
        var breath = Panel<BreathInstructionsPanel>(canvas);
        breath.breath = detector; breath.textProvider = texts;
        breath.breatherMessage = Child<TextMeshProUGUI>(breath.transform);
        var gauge = Child<CircularProgressBar>(breath.transform);
        gauge.Needle = Child<Transform>(gauge.transform);
        breath.breathProgressBar = gauge;
        breath.breathCalibrator = Child<BreathDynamicCalibrator>(breath.transform);
        breath.breathCalibrator.detector = detector; breath.breathCalibrator.enabled = false;
        breath.tank = Child<OxygenTank>(breath.transform);
        breath.tank.breathDetector = detector; breath.tank.steamPower = NoSteam();
        var walk = Panel<StepsInstructionsPanel>(canvas);
        walk.pedometer = pedometer; walk.textProvider = texts;
        walk.walkMessage = Child<TextMeshProUGUI>(walk.transform);
        walk.walkProgressBar = Child<StepsProgressBar>(walk.transform);
        walk.stepnoise = Child<StepNoise>(walk.transform);
        walk.stepnoise.pedometer = pedometer;
        walk.stepnoise.stepAudio = walk.stepnoise.gameObject.AddComponent<AudioSource>();
        walk.stepnoise.stepClip = AudioClip.Create("Step", 4410, 1, 44100, false);
        var loading = Panel<LoadingInstructionsPanel>(canvas);
        loading.textProvider = texts;
        loading.loadingText = loadingText = Child<Text>(loading.transform);
        loading.loadingButton = start = Btn(loading.transform, "Start", loading.StartAdventure);
        init = Child<InitScene>(canvas);
        init.panels = new List<InstructionsPanel> { earphones, breath, walk, loading }; init.projector = projector;
        init.SkippButton = Btn(canvas, "Skip", init.SkipAll).gameObject;
        foreach (var panel in init.panels) panel.OnPanelFinished += p => Say("panel finished: " + p.GetType().Name);
        Watch(pedometer, detector, null);
        Wake();
    }

    // Scene 2: the loading screen's message.
    static void BuildLoading()
    {
        var message = Off("Message").AddComponent<LoaderMessage>();
        message.textProvider = Child<TranslationProvider>(message.transform);
        message.text = loaderText = Child<TextMeshProUGUI>(message.transform);
        Wake();
    }

    // An entity the shark can sense, with one aspect.
    static AspectInterest Entity(GameObject go, string aspect, float maxInterest)
    {
        var interest = go.AddComponent<AspectInterest>(); // adds the RAIN entity it requires
        go.GetComponent<EntityRig>().Entity.AddAspect(new RAINAspect(aspect));
        interest.maxInterest = maxInterest;
        return interest;
    }

    // Scenes 3 and 4, a stage: game manager, ground, the diver (steps, breaths, tank, noise and body for the
    // shark, the camera as head), a shark wandering its route past the exit, and the exit 9 m ahead.
    static void BuildStage()
    {
        var manager = Off("GameManager").AddComponent<GameManager>();
        Off("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
        var noise = Entity(Off("Noise", new Vector3(0, 1, 0)), "Noise", 3); // starts before NoiseGenerator silences it
        var player = Off("Player", new Vector3(0, 1, 0));
        player.tag = "Player"; noise.transform.SetParent(player.transform, true);
        player.AddComponent<CharacterController>();
        var body = Entity(player, "Body", 5); body.canBeEaten = true;
        var pedometer = player.AddComponent<Pedometer>();
        player.AddComponent<PlayerController>();
        Make("Head", new Vector3(0, 1.7f, 0), player.transform).AddComponent<Camera>().gameObject.tag = "MainCamera";
        var breather = player.AddComponent<BreathDetector>();
        var tank = player.AddComponent<OxygenTank>();
        tank.breathDetector = breather; tank.OxygenIncomeFactor = 0.5f; tank.steamPower = NoSteam();
        var generator = player.AddComponent<NoiseGenerator>();
        generator.pedometer = pedometer; generator.breathDetector = breather;
        generator.noiseEntity = noise; generator.bodyEntity = body;
        var route = Off("SharkRoute").AddComponent<NavigationPath>();
        route.loopMode = NavigationLoopMode.Loop;
        route.interestingControlPoints = new List<Transform>(); route.controlPoints = new List<Transform>();
        foreach (var p in new[] { new Vector3(0, 1, 10), new Vector3(10, 1, 14), new Vector3(0, 1, 18), new Vector3(-10, 1, 14) })
            route.controlPoints.Add(Make("Point", p, route.transform).transform);
        var sharkObject = Off("Shark", new Vector3(-10, 1, 14));
        var turns = sharkObject.AddComponent<SharkTurnAnimation>();
        turns.animator = sharkObject.AddComponent<Animator>();
        turns.bodyjoins = new Transform[0]; // no body joints to ripple in this short dive
        turns.multipliers = new float[0];
        shark = sharkObject.AddComponent<SharkAI>();
        shark.sharkAnimator = turns; shark.navArea = route;
        shark.mouth = Make("Mouth", new Vector3(-10, 1, 15), sharkObject.transform).transform;
        var perception = sharkObject.AddComponent<SharkPerception>();
        perception.bodySensor = sharkObject.AddComponent<VisualSensor>(); perception.bodySensor.Range = 5;
        perception.noiseSensor = sharkObject.AddComponent<SharkNoiseSensor>(); perception.noiseSensor.Range = 7;
        var exit = Off("Exit", new Vector3(0, 1, 9)).AddComponent<BoxCollider>();
        exit.size = new Vector3(4, 2, 2); exit.isTrigger = true; exit.gameObject.AddComponent<Exit>();
        manager.gameEntities = new[] { player, sharkObject };
        Watch(pedometer, breather, tank);
        shark.OnAlertChanged += alert => Say("shark: " + alert);
        manager.OnFinish += () => Say("exit reached: stage finished");
        Wake();
    }
}
