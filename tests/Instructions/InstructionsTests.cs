/*
 * Builds the instructions scene in code and plays its five panels through simulated microphone,
 * accelerometer, magnet, permission and click input. BuildScene wires every panel to shared
 * providers and sensors under an inactive root, then activates it so each component wakes with its
 * fields set. StartScene registers that builder and loads the scene. Each test then advances time,
 * using Current to assert that exactly one panel is fully shown. Breathe and Walk synthesise
 * sensor data, and the last tests check that widgets work alone and that hidden panels ignore
 * input.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class InstructionsTests : EngineTest
{
    /// <summary>
    /// References kept from BuildScene so tests can press its buttons and read its panels, bars and
    /// sensors directly.
    /// </summary>
    InitScene init;
    EarphonesInstructionsPanel earphones;
    BreathInstructionsPanel breathPanel;
    StepsInstructionsPanel stepsPanel;
    PermissionsPanel permissions;
    LoadingInstructionsPanel loading;
    TranslationProvider texts;
    BreathDetector detector;
    Pedometer pedometer;
    ProgressUpdater breathBar, walkBar;
    Button skip, next, toggleBreather, toggleBreath, toggleWalk, askButton, startButton;

    // The instructions scene as its file holds it: camera, texts, projector, microphone, player, five panels.
    void BuildScene()
    {
        Transform r = Inactive();
        Child<Camera>(r).tag = "MainCamera";
        texts = Child<TranslationProvider>(r);
        var projector = Child<Light>(r).gameObject.AddComponent<SlideProyector>();
        projector.gameObject.AddComponent<AudioSource>();
        // backgroundImage is private, so it is set through reflection.
        typeof(SlideProyector).GetField("backgroundImage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(projector, Child<Image>(r));
        detector = Child<BreathDetector>(r);
        pedometer = Child<Pedometer>(r);

        var e = earphones = Panel<EarphonesInstructionsPanel>(r);
        e.microphone = detector.GetComponent<MicrophoneLinker>();
        e.textProvider = texts;
        e.earphonesMessage = Child<TextMeshProUGUI>(e.transform);
        e.breatherMessage = Child<TextMeshProUGUI>(e.transform);
        next = Btn(e.transform, e.Continue);
        toggleBreather = Btn(e.transform, e.ToggleBreather);

        var b = breathPanel = Panel<BreathInstructionsPanel>(r);
        b.breath = detector;
        b.textProvider = texts;
        b.breatherMessage = Child<TextMeshProUGUI>(b.transform);
        toggleBreath = Btn(b.transform, b.ToggleBreather);
        var gauge = Child<CircularProgressBar>(b.transform);
        gauge.Needle = Child<Transform>(gauge.transform);
        b.breathProgressBar = breathBar = gauge;
        b.breathCalibrator = Child<BreathDynamicCalibrator>(b.transform);
        b.breathCalibrator.enabled = false;
        b.tank = Child<OxygenTank>(b.transform);
        b.tank.breathDetector = detector;
        b.tank.steamPower = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));

        var s = stepsPanel = Panel<StepsInstructionsPanel>(r);
        s.pedometer = pedometer;
        s.textProvider = texts;
        s.walkMessage = Child<TextMeshProUGUI>(s.transform);
        s.walkProgressBar = walkBar = Child<StepsProgressBar>(s.transform);
        walkBar.DecreaseProgressRate = 0.02f;
        // Four image children act as the bar's pips. B8 shows each pip covering a quarter of the
        // progress.
        for (int i = 0; i < 4; i++) Child<Image>(walkBar.transform);
        s.stepnoise = Child<StepNoise>(s.transform);
        s.stepnoise.pedometer = pedometer;
        s.stepnoise.stepAudio = s.stepnoise.gameObject.AddComponent<AudioSource>();
        toggleWalk = Btn(s.transform, s.ToggleWalk);

        permissions = Panel<PermissionsPanel>(r);
        permissions.label = Child<Transform>(permissions.transform).gameObject;
        permissions.permissionsButton = askButton = Btn(permissions.transform, permissions.RequestPermissions);

        var l = loading = Panel<LoadingInstructionsPanel>(r);
        l.textProvider = texts;
        l.loadingText = Child<Text>(l.transform);
        l.loadingButton = startButton = Btn(l.transform, l.StartAdventure);

        init = Child<InitScene>(r);
        // This list order is the order in which panels are offered. A panel may decline, as the
        // breath panel does when breathing is automatic.
        init.panels = new List<InstructionsPanel> { earphones, breathPanel, stepsPanel, permissions, loading };
        init.projector = projector;
        init.SkippButton = (skip = Btn(r, init.SkipAll)).gameObject;
        // Activated last so every component wakes with its fields already assigned.
        r.gameObject.SetActive(true);
    }

    // A scene root that wakes its objects only when activated, once the inspector fields are set.
    static Transform Inactive()
    {
        var root = new GameObject("Canvas");
        root.SetActive(false);
        return root.transform;
    }

    /// <summary>
    /// GetComponent comes first because some types are already present. Every object has a
    /// Transform, so Child&lt;Transform&gt; returns that one instead of adding another.
    /// </summary>
    static T Child<T>(Transform parent) where T : Component
    {
        var go = Make(typeof(T).Name, Vector3.zero, parent);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Each panel sits on a CanvasGroup, whose alpha and interactable flag Current reads.
    /// </summary>
    static T Panel<T>(Transform parent) where T : InstructionsPanel { return Child<CanvasGroup>(parent).gameObject.AddComponent<T>(); }

    static Button Btn(Transform parent, UnityAction onClick)
    {
        var button = Child<Button>(parent);
        button.onClick.AddListener(onClick);
        return button;
    }

    // A pointer click from the event system: every click handler on the object gets it.
    static void Click(Component target)
    {
        foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData(null));
    }

    // The one panel on view (faded in, interactable); every other one is faded out and not interactable.
    InstructionsPanel Current()
    {
        // While two panels cross-fade, both match and Assert.Single fails, so callers wait out the
        // 1.5 s transition before asking.
        var groups = init.panels.ConvertAll(p => p.GetComponent<CanvasGroup>()).FindAll(g => g.alpha > 0.01f || g.interactable);
        Assert.Single(groups);
        Assert.True(groups[0].interactable && groups[0].alpha > 0.99f);
        return groups[0].GetComponent<InstructionsPanel>();
    }

    void StartScene(bool microphone, bool granted = false)
    {
        // The microphone list, the permission answer and the resting acceleration are set before
        // loading, so panels see them when they wake.
        if (microphone) Host.SetMicrophoneDevices("mic");
        Host.SetGvrPermissionGranted("android.permission.RECORD_AUDIO", granted);
        Host.SetAcceleration(Vector3.down);
        RegisterBuildList(instructions: BuildScene);
        MakeManagers();
        SceneManager.LoadScene(Instructions);
        Host.Step();
    }

    // Without a microphone the breath panel is skipped; walking off finishes the steps panel.
    void OpenPermissionsPanel(bool granted)
    {
        StartScene(false, granted);
        Click(next);
        Host.Run(1.5f);
        Click(toggleWalk);
    }

    // Breath-like noise (uniform, of this amplitude) heard by the microphone for the given time.
    static void Breathe(float amplitude, float seconds)
    {
        var random = new System.Random(7);
        // 44100 samples per second come from seed 7, so every call feeds the same noise.
        var samples = new float[(int)(seconds * 44100)];
        for (int i = 0; i < samples.Length; i++) samples[i] = amplitude * (float)(random.NextDouble() * 2 - 1);
        Host.FeedMicrophone(samples);
        Host.Run(seconds);
    }

    // The phone's accelerometer with the head upright (rest reads -1 g on y): one bob of the head a step.
    static void Walk(int steps)
    {
        // The y reading swings between -1.15 and -0.85 g, one full cosine cycle per 30 frames. It
        // then holds at -1 g for the remaining frames.
        for (int i = 0; i < steps * 30 + 30; i++)
        {
            float bob = i <= steps * 30 ? -0.15f * Mathf.Cos(2 * Mathf.PI * i / 30f) : 0f;
            Host.SetAcceleration(new Vector3(0, -1 + bob, 0));
            Host.Step();
        }
    }

    [Fact]
    public void B1_PanelsFollowInTurnAndSkipAllLoadsTheFirstStage()
    {
        StartScene(true, true);
        Host.Run(0.1f);
        Assert.Same(earphones, Current());
        Assert.False(skip.gameObject.activeSelf);
        var spot = init.projector.GetComponent<Light>();

        Click(next);
        Host.Run(0.5f);
        // Halfway through the change the projector light is out. By 1.5 s it is back at full
        // intensity.
        Assert.True(spot.intensity < 0.01f);
        Host.Run(1f);
        Assert.Equal(1f, spot.intensity, 3);
        Assert.Same(breathPanel, Current());
        // The skip button appears only once the first panel has finished.
        Assert.True(skip.gameObject.activeSelf);

        // The magnet pull moves on from the breath panel.
        Host.PullMagnet();
        Host.Run(0.5f);
        Click(toggleWalk); // the steps panel, left before it faded in, must stay hidden
        Host.Run(1.5f);
        Assert.Same(permissions, Current());
        // With the permission already granted, the label stays hidden and the panel gives way to
        // loading within five seconds.
        Assert.False(permissions.label.activeSelf);
        Host.Run(5f);
        Assert.Same(loading, Current());

        Click(skip);
        Host.Step();
        // Skip goes through the loading scene first, then on to the first stage.
        Assert.Equal(Loading, SceneManager.GetActiveScene().buildIndex);
        RunUntil(() => SceneManager.GetActiveScene().buildIndex != Loading);
        Assert.Equal(FirstStage, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void B1_WhenEveryLaterPanelDeclinesTheFinishedOneStays()
    {
        StartScene(false); // automatic breathing: the breath panel declines to show
        // Removing from index 2 leaves earphones and breath. Breath declines under automatic
        // breathing, so nothing follows the earphones panel.
        init.panels.RemoveRange(2, 3);
        Host.Run(0.1f);
        Click(next);
        Host.Run(1.5f);
        Assert.Same(earphones, Current());
        Assert.True(skip.gameObject.activeSelf);
    }

    [Fact]
    public void B2_EarphonesPanelFollowsTheMicrophoneAndTheToggle()
    {
        StartScene(false);
        Host.Run(0.1f);
        // With no microphone at start, the lost message shows and automatic breathing is on.
        Assert.Equal(texts["earphones_lost"], earphones.earphonesMessage.text);
        Assert.True(AutomaticBreath.Automatic);
        Assert.Equal("Automatic breathing: ON", earphones.breatherMessage.text);

        Click(toggleBreather);
        Assert.False(AutomaticBreath.Automatic);
        Assert.Equal("Automatic breathing: OFF", earphones.breatherMessage.text);

        Click(toggleBreather);
        Host.SetMicrophoneDevices("mic");
        // A microphone that appears later is picked up within 1.1 s, yet the OFF choice made by
        // hand is kept.
        Host.Run(1.1f);
        Assert.Equal(texts["earphones_found"], earphones.earphonesMessage.text);
        Assert.False(AutomaticBreath.Automatic);
        Assert.Equal("Automatic breathing: OFF", earphones.breatherMessage.text);
    }

    [Fact]
    public void B3_LoudBreathsFillTheBreathBarUntilThePanelFinishes()
    {
        StartScene(true);
        Click(next);
        Host.Run(1.5f);
        int loud = 0;
        // A breath counts as loud when its breathy level exceeds 0.9 × 1.5 = 1.35.
        detector.OnAnyBreath += (breathy, noisy) => { if (breathy > 0.9f * 1.5f) loud++; };

        Breathe(0.15f, 2f);
        Assert.Equal(0, loud);
        // Quiet noise of amplitude 0.15 gives no loud breaths and no progress.
        Assert.Equal(0f, breathBar.Progress);
        Breathe(0.6f, 2f);
        Assert.True(loud >= 8);
        // Each loud breath adds exactly 0.01 to the bar.
        Assert.Equal(loud * 0.01f, breathBar.Progress, 4);

        // A further 19 s of loud breathing finishes the panel; 1.5 s later the steps panel is
        // shown.
        Breathe(0.6f, 19f);
        Host.Run(1.5f);
        Assert.Same(stepsPanel, Current());
    }

    [Fact]
    public void B4_EightStepsFinishTheStepsPanel()
    {
        StartScene(false);
        Click(next);
        Host.Run(1.5f);
        Assert.Same(stepsPanel, Current());
        int steps = 0;
        pedometer.OnStep += s => steps++;

        Walk(3);
        Assert.Equal(3, steps);
        // Eight steps fill the bar, so three steps read 3/8, which rounds back to 3.
        Assert.Equal(3, Mathf.RoundToInt(walkBar.Progress * 8));
        Walk(5);
        Assert.Equal(8, steps);
        Host.Run(1.5f);
        Assert.Same(permissions, Current());
    }

    [Fact]
    public void B5_PermissionsPanelContinuesOnlyAfterAGrant()
    {
        OpenPermissionsPanel(false);
        Host.Run(1.5f);
        Assert.Same(permissions, Current());
        Assert.True(permissions.label.activeSelf && askButton.gameObject.activeSelf);

        Click(askButton);
        // The request stays pending until the host answers it.
        Assert.True(Host.GvrPermissionRequestPending);
        Host.AnswerGvrPermissionRequest(false);
        Host.Run(6f);
        // A denial leaves the panel on view even 6 s later.
        Assert.Same(permissions, Current());

        Click(askButton);
        Host.AnswerGvrPermissionRequest(true);
        Assert.False(permissions.label.activeSelf || askButton.gameObject.activeSelf);
        // After a grant the label and button hide at once, but the panel waits. It is still shown
        // at 4.9 s and replaced by 6.5 s, which includes the 1.5 s fade.
        Host.Run(4.9f);
        Assert.Same(permissions, Current());
        Host.Run(1.6f);
        Assert.Same(loading, Current());
    }

    [Fact]
    public void B6_LoadingPanelHoldsTheFirstStageUntilStart()
    {
        OpenPermissionsPanel(true);
        Host.Run(5.1f);
        // At first the loading text reads its loading message and start cannot be pressed.
        Assert.Equal("Loading...", loading.loadingText.text);
        Assert.False(startButton.interactable);

        Host.Run(1.5f);
        Assert.Equal("Ready! Press start to begin the dive.", loading.loadingText.text);
        Assert.True(startButton.interactable);
        Host.Run(1f);
        // Becoming ready does not leave the scene; only the start button does.
        Assert.Equal(Instructions, SceneManager.GetActiveScene().buildIndex);

        Click(startButton);
        Host.Step();
        Assert.Equal(FirstStage, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void B7_TextPopulatorFillsTextsFromTheTranslations()
    {
        var root = Inactive();
        texts = Child<TranslationProvider>(root);
        T Populated<T>(string key) where T : Component
        {
            var text = Child<T>(root);
            var populator = text.gameObject.AddComponent<TextPopulator>();
            populator.reader = texts;
            populator.key = key;
            return text;
        }
        var plain = Populated<Text>("loading");
        var mesh = Populated<TextMeshProUGUI>("walk_ON");
        var unknown = Populated<Text>("nokey");
        root.gameObject.SetActive(true);
        Host.Step();

        Assert.Equal("Loading...", plain.text);
        Assert.Equal("Walking: ON", mesh.text);
        // An unknown key shows the key after a fixed prefix.
        Assert.Equal("Missing String: nokey", unknown.text);
    }

    [Fact]
    public void B8_ProgressWidgetsDrainTurnColourAndClickWhenGazed()
    {
        var root = Inactive();
        var gauge = Child<CircularProgressBar>(root);
        gauge.Needle = Child<Transform>(gauge.transform);
        gauge.DecreaseProgressRate = 0.05f;
        var bar = Child<StepsProgressBar>(root);
        for (int i = 0; i < 4; i++) Child<Image>(bar.transform);
        int clicks = 0, completed = 0;
        var filler = Child<Image>(Btn(root, () => clicks++).transform);
        filler.gameObject.AddComponent<ProgressGazeButton>().fillSpeed = 0.5f;
        root.gameObject.SetActive(true);
        gauge.OnProgressCompeted += () => completed++;

        gauge.Progress = 0.5f;
        Host.Run(2f);
        // The gauge drains 0.05 per second, so 0.5 − 2 × 0.05 = 0.4 after two seconds.
        Assert.Equal(0.4f, gauge.Progress, 2);
        Assert.Equal(14f, Mathf.DeltaAngle(0, gauge.Needle.eulerAngles.z), 0);
        Assert.Equal(0, completed);
        gauge.Progress = 1.2f;
        // A progress past 1 fires the completion event once.
        Assert.Equal(1, completed);

        bar.enabledColor = Color.white;
        bar.Progress = 0.625f;
        // 0.625 of four pips is 2.5: two full, one at half alpha, one empty.
        Assert.Equal(new[] { 1f, 1f, 0.5f, 0f }, Array.ConvertAll(bar.GetComponentsInChildren<Image>(), p => p.color.a));

        var gaze = filler.GetComponentInParent<EventTrigger>();
        var gazed = new PointerEventData(null);
        gaze.OnPointerEnter(gazed);
        Host.Run(1f);
        // At fillSpeed 0.5, one second of gaze fills half of the image.
        Assert.Equal(0.5f, filler.fillAmount, 1);
        gaze.OnPointerExit(gazed);
        // Looking away empties the fill at once.
        Assert.Equal(0f, filler.fillAmount);
        gaze.OnPointerEnter(gazed);
        Host.Run(2.1f);
        // A full fill takes 2 s at this speed, so 2.1 s of gaze clicks the button once.
        Assert.Equal(1, clicks);
    }

    // Automatic breathing chosen before the breath panel skips it; chosen on it, finishes it.
    [Theory, InlineData(false), InlineData(true)]
    public void AutomaticBreathingSkipsOrFinishesTheBreathPanel(bool onBreathPanel)
    {
        StartScene(true);
        // Choosing automatic breathing on the earphones panel makes the breath panel decline.
        // Choosing it on the breath panel finishes it. Either way, the steps panel comes next.
        Click(onBreathPanel ? next : toggleBreather);
        Host.Run(1.5f);
        Click(onBreathPanel ? toggleBreath : next);
        Assert.True(AutomaticBreath.Automatic);
        Host.Run(1.5f);
        Assert.Same(stepsPanel, Current());
    }

    [Fact]
    public void InputForAHiddenPanelIsIgnored()
    {
        StartScene(true);
        int loud = 0, steps = 0;
        detector.OnAnyBreath += (breathy, noisy) => { if (breathy > 0.9f * 1.5f) loud++; };
        pedometer.OnStep += s => steps++;

        // Magnet, breath, steps and clicks all arrive while the earphones panel is shown. The
        // sensors register them, but no other panel may act on them.
        Host.PullMagnet();
        Breathe(0.6f, 2f);
        Walk(3);
        Click(toggleWalk);
        Click(askButton);

        Assert.True(loud > 0 && steps == 3);
        Assert.Same(earphones, Current());
        Assert.Equal(0f, breathBar.Progress);
        Assert.Equal(0f, walkBar.Progress);
        // The walk toggle had no effect, so detection stays on, and the ask button sent no
        // permission request.
        Assert.True(Pedometer.MasterEnableDetection);
        Assert.False(Host.GvrPermissionRequestPending);
    }
}
