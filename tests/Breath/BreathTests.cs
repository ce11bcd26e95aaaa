/*
 * Drives the breath features on the simulated engine: synthetic microphone samples and
 * accelerometer readings go to Host, the host runs for a set time, and each test then checks the
 * detector's reports, the saved calibration, and the tank, needle, fade and diver. Objects are
 * built inactive through Off, given their inspector fields and woken together by Wake, so no
 * component starts with a reference still unset. BuildDive wires up a whole dive and waits out its
 * opening fade before a test acts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class BreathTests : EngineTest, IDisposable
{
    private GameObject player, breather;
    private BreathDetector detector;
    private GameManager gameManager;
    private OxygenTank tank;
    private OxygenNeedle needle;
    private MessageProbe probe;
    private AutomaticBreath automatic;
    private ScreenFade fade;
    private ParticleSystem blood, bubbles;
    private AudioSource bubblesSound;
    /// <summary>
    /// xUnit builds a new instance for every test, so these lists start empty each time; breaths
    /// holds the time of each report and strengths the first argument of that report.
    /// </summary>
    private readonly List<float> breaths = new List<float>(), strengths = new List<float>();

    public BreathTests() { Pedometer.MasterEnableDetection = true; }

    // Microphone sound at 44.1 kHz: a breath is a broadband hiss, the room a faint one, maybe under a faint hum; a hum is a pure tone.
    private static void Hear(float seconds, float amplitude, int seed = 1, float hum = 0f)
    {
        // A fixed seed makes the hiss repeat exactly between runs; C2 passes different seeds so
        // its four breaths and four quiet spells differ.
        var random = new System.Random(seed);
        // The sample count is seconds times 44100, truncated: 1.5 s gives 66150 samples.
        var samples = new float[(int)(seconds * 44100)];
        // Each sample is uniform noise in [-amplitude, amplitude] plus a 200 Hz sine of height
        // hum; with hum 0, only the noise remains.
        for (int i = 0; i < samples.Length; i++) samples[i] = amplitude * (float)(random.NextDouble() * 2 - 1) + hum * Mathf.Sin(2 * Mathf.PI * 200f * i / 44100f);
        Host.FeedMicrophone(samples);
    }
    private static void Breathe(float seconds, int seed = 1) { Hear(seconds, 0.3f, seed); }
    private static void Silence(float seconds) { Host.FeedMicrophone(new float[(int)(seconds * 44100)]); }
    private static void Hum(float seconds)
    {
        var samples = new float[(int)(seconds * 44100)];
        for (int i = 0; i < samples.Length; i++) samples[i] = 0.5f * Mathf.Sin(2 * Mathf.PI * 200f * i / 44100f);
        Host.FeedMicrophone(samples);
    }

    // Steps as the phone's accelerometer feels them: the head bobs twice a second for the given time.
    private static void Walk(float seconds)
    {
        // One host step per 1/60 s, so 20 s of walking is about 1200 steps.
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            // Vertical acceleration swings between -1.1 and -0.9 at 2 Hz around the resting -1.
            Host.SetAcceleration(new Vector3(0, -1 + 0.1f * Mathf.Sin(2 * Mathf.PI * 2f * t), 0));
            Host.Step(1f / 60f);
        }
        Host.SetAcceleration(new Vector3(0, -1, 0));
    }

    // Objects are built inactive, their inspector fields set, then woken together as a scene load does.
    private readonly List<GameObject> scene = new List<GameObject>();
    private GameObject Off(string name, Vector3 position = default(Vector3))
    {
        // Deactivated right after creation so that no component starts before Wake; the list keeps
        // the order of creation.
        var go = Make(name, position);
        go.SetActive(false);
        scene.Add(go);
        return go;
    }
    /// <summary>
    /// Activates objects in creation order, so in BuildDive the GameManager wakes first and the
    /// Needle last; objects made with Make directly, such as Ground and RestartPoint, are never
    /// deactivated.
    /// </summary>
    private void Wake() { foreach (var go in scene) go.SetActive(true); scene.Clear(); }

    private BreathDetector Breather()
    {
        Host.SetMicrophoneDevices("mic");
        breather = Off("Breather");
        detector = breather.AddComponent<BreathDetector>();
        detector.OnBreathDetected += (b, n) => { breaths.Add(Time.time); strengths.Add(b); };
        return detector;
    }

    // A dive as its scene holds it: game manager, camera with the fade quad, breather, the diver with tank and needle.
    private void BuildDive()
    {
        gameManager = Off("GameManager").AddComponent<GameManager>();
        var head = Off("Head", new Vector3(0, 1.6f, 0));
        head.tag = "MainCamera";
        head.AddComponent<Camera>();
        // The quad hangs under the camera head; EyesFade and OxygenTank both drive this one
        // ScreenFade.
        var quad = Make("Fade", default(Vector3), head.transform);
        quad.AddComponent<MeshRenderer>();
        fade = quad.AddComponent<ScreenFade>();
        var eyes = Off("Eyes").AddComponent<EyesFade>();
        eyes.screenFades = new[] { fade };
        Breather();
        player = Off("Player", new Vector3(0, 1, 0));
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        var pedometer = player.AddComponent<Pedometer>();
        var controller = player.AddComponent<PlayerController>();
        probe = player.AddComponent<MessageProbe>();
        tank = player.AddComponent<OxygenTank>();
        tank.breathDetector = detector;
        tank.steamPower = AnimationCurve.Linear(0, 0, 1, 1);
        tank.glassMaterial = new Material(Shader.Find("Standard"));
        tank.glassColor = Color.white;
        tank.dropsCount = AnimationCurve.Linear(0, 0, 1, 50);
        tank.drops = Make("Drops", default(Vector3), player.transform).AddComponent<PAParticleField>();
        tank.bubbles = bubbles = Make("Bubbles", default(Vector3), player.transform).AddComponent<ParticleSystem>();
        tank.bubblesScale = 0.1f;
        tank.bubblesSound = bubblesSound = Make("BubblesSound", default(Vector3), player.transform).AddComponent<AudioSource>();
        bubblesSound.volume = 0;
        tank.screenFade = fade;
        var diver = player.AddComponent<Diver>();
        diver.blood = blood = Make("Blood", default(Vector3), player.transform).AddComponent<ParticleSystem>();
        blood.Stop();
        diver.playerTransform = player.transform;
        diver.restartTransform = Make("RestartPoint", new Vector3(0, 1, -5)).transform;
        diver.eyesFader = eyes;
        diver.player = controller;
        needle = Off("Needle").AddComponent<OxygenNeedle>();
        needle.minRotation = -120;
        needle.maxRotation = 120;
        needle.oxygenTank = tank;
        automatic = breather.AddComponent<AutomaticBreath>();
        automatic.breather = detector;
        automatic.pedometer = pedometer;
        automatic.exhalationLenghtOverTireness = AnimationCurve.Linear(0, 1, 1, 0.5f);
        automatic.exhalationStrenghtOverTireness = AnimationCurve.Linear(0, 1, 1, 3);
        automatic.restingFactor = 0.02f;
        automatic.exhaustionFactor = 1f;
        automatic.oxygenConsumptionFactor = 1f;
        gameManager.gameEntities = new[] { player };
        // A 50 by 1 by 50 box centred at y -0.5, so its top lies at y 0, under the player.
        Box(Make("Ground", new Vector3(0, -0.5f, 0)), new Vector3(50, 1, 50), false);
        Host.SetAcceleration(new Vector3(0, -1, 0));
        Wake();
        Host.Run(2.1f); // the screen fades in from black
    }

    // A calibration run: the calibrator watches the breather while the microphone hears, then stops.
    private void Calibrate(float seconds, Action hear)
    {
        Breather();
        var calibrator = Off("Calibrator").AddComponent<BreathDynamicCalibrator>();
        calibrator.detector = detector;
        Wake();
        // The sound is fed before the run so the calibrator hears it within the given seconds;
        // callers match the two, as in C2, where 4 × (1.5 + 1) = 10 s.
        hear();
        Host.Run(seconds);
        calibrator.enabled = false;
    }

    /// <summary>
    /// Alpha of the fade quad's material: 0 after the fade-in, and 1 once the eyes have closed in
    /// C5.
    /// </summary>
    private float FadeAlpha { get { return fade.GetComponent<Renderer>().material.color.a; } }

    [Fact]
    public void C1_BreathNoiseIsDetectedSilenceIsNot()
    {
        Breather();
        Wake();
        Silence(2f);
        Host.Run(2f);
        Assert.Empty(breaths);
        Breathe(1.5f);
        Host.Run(1.5f);
        Assert.True(breaths.Count >= 3, "breaths: " + breaths.Count);
    }

    // Exhale onsets since the given time: reports more than half a second after the previous one.
    private int Exhales(float since)
    {
        // A report counts when it comes after since and more than 0.5 s after the report before it
        // in the whole list; the first report always counts. Reports at 1.0, 1.1, 1.2 and 2.0 give
        // 2.
        return breaths.Where((t, i) => t > since && (i == 0 || t - breaths[i - 1] > 0.5f)).Count();
    }

    private static void Press(string button)
    {
        // Holds the button for one step and releases it for one, so each call is a single press;
        // C3 calls it twice to switch automatic breathing on and then off.
        Host.SetButton(button, true);
        Host.Step();
        Host.SetButton(button, false);
        Host.Step();
    }

    [Fact]
    public void C2_CalibrationSavesThresholdsTheDetectorTakes()
    {
        // Breaths first, each followed by the quiet room (hiss under a hum: noisiness 0.13 to 0.33).
        Calibrate(10f, () => { for (int i = 0; i < 4; i++) { Breathe(1.5f, i); Hear(1f, 0.0003f, 10 + i, 0.002f); } });

        var saved = SavedCalibrations.breathData;
        Assert.True(PlayerPrefs.HasKey("Breath.breathThresold"));
        Assert.InRange(saved.breathThresold, 0.9f, 1.5f);
        Assert.InRange(saved.resetThresold, 0.13f, 0.2f); // from the quiet samples, not the breaths heard first
        // The detector present during calibration takes the saved thresholds directly, and a
        // detector added later reads the same reset threshold.
        Assert.Equal(new[] { saved.noiseThresold, saved.breathThresold, saved.resetThresold },
                     new[] { detector.noiseThresold, detector.breathThresold, detector.resetThresold });
        var sent = Analytics.Events.Single(e => e.Key == "BreathCalibration").Value;
        Assert.Equal(saved.breathThresold, (float)sent["volume"]);
        var later = Add<BreathDetector>("LaterBreather");
        Assert.Equal(saved.resetThresold, later.resetThresold);
    }

    [Fact]
    public void C3_AutomaticBreathingSimulatesExhalesWhenOxygenRunsOut()
    {
        BuildDive();
        // Ten times the BuildDive value, so resting exhales show up within 20 s.
        automatic.restingFactor = 0.2f;
        Press("Fire2");
        Assert.True(AutomaticBreath.Automatic);
        Assert.False(detector.enabled);
        Breathe(20f);
        Host.Run(20f);
        int resting = Exhales(0);
        Assert.InRange(resting, 2, 4);
        Assert.All(strengths, s => Assert.Equal(1.3f, s, 3)); // simulated at rest, never the hiss heard

        float walkStart = Time.time;
        Walk(20f);
        Assert.True(Exhales(walkStart) > resting + 3, "walking: " + Exhales(walkStart));

        Host.Run(10f);
        float hideStart = Time.time;
        gameManager.BroadcastPlayerIsHidden();
        Host.Run(20f);
        Assert.True(Exhales(hideStart) < resting, "hidden: " + Exhales(hideStart));

        Press("Fire2");
        Assert.True(detector.enabled);
    }

    [Fact]
    public void C4_BreathsDrainTheTankUntilTheDiverDies()
    {
        BuildDive();
        // C4 and OxygenFloor set it to 5; with this value, one second of breathing must leave the
        // tank between 50 and 95.
        tank.OxygenIncomeFactor = 5f;
        Assert.Equal(120f, needle.transform.localEulerAngles.y, 3);
        Breathe(1f);
        Host.Run(1.1f);

        Assert.InRange(tank.OxygenLevel, 50f, 95f);
        float needleAngle = needle.transform.localEulerAngles.y;
        Assert.InRange(needleAngle, 10f, 115f);
        Assert.True(tank.glassMaterial.color.a > 0f);
        Assert.True(FadeAlpha > 0f);
        Assert.True(tank.drops.particleCount > 0);
        Assert.True(bubbles.isPlaying && bubbles.main.startSize.constant > tank.bubblesScale);
        Assert.True(bubblesSound.volume > 0f && bubblesSound.pitch > 0.3f);

        Breathe(3f);
        // Waits at most 3 s for the tank to reach 0, while 3 s of hiss keeps the detector
        // reporting.
        RunUntil(() => tank.OxygenLevel <= 0f, 3f);
        Assert.Equal(0f, tank.OxygenLevel);
        // After 2.1 s the diver has restarted: the tank is full again and the needle is back at
        // 120.
        Host.Run(2.1f);
        Assert.Contains("Restart", probe.received);
        Assert.Equal(100f, tank.OxygenLevel);
        Assert.Equal(120f, needle.transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void C5_BleedingClosesTheEyesAndRestartsTheDiver()
    {
        BuildDive();
        player.transform.position = new Vector3(3, 1, 3);
        player.SendMessage("Bleed");
        Assert.True(blood.isPlaying);
        // Timeline from Bleed: at 1.9 s the screen is still clear, at 3.5 s it is covered, at 3.9
        // s the player has neither moved nor restarted, and by 4.1 s Restart has moved the player
        // to the restart point.
        Host.Run(1.9f);
        Assert.Equal(0f, FadeAlpha);
        Host.Run(1.6f);
        Assert.Equal(1f, FadeAlpha);
        Walk(0.4f);
        Assert.Equal(new Vector3(3, 1, 3), player.transform.position);
        Assert.DoesNotContain("Restart", probe.received);
        Host.Run(0.2f);
        Assert.Contains("Restart", probe.received);
        Assert.False(blood.isPlaying);
        Assert.Equal(new Vector3(0, 1, -5), player.transform.position);
        Walk(2f);
        Assert.True(player.transform.position.z > -4.9f);
        Assert.Equal(0f, FadeAlpha);

        gameManager.BroadcastFinish();
        Host.Run(1.1f);
        Assert.Equal(1f, FadeAlpha);
    }

    [Fact]
    public void SmoothSpectrumHoldsBreathsBackForAResetGap()
    {
        Breather();
        float lastSmooth = -1f;
        var loud = new List<float>();
        detector.OnAnyBreath += (b, n) =>
        {
            // The pure hum gives reports whose second argument is below resetThresold; lastSmooth
            // ends as the time of the last of them, near the end of the hum.
            if (n < detector.resetThresold) lastSmooth = Time.time;
            else if (b > detector.breathThresold && n > detector.noiseThresold) loud.Add(Time.time);
        };
        Wake();
        Breathe(1f);
        Hum(0.6f);
        Breathe(1f, 2);
        Host.Run(2.6f);
        // Breaths are reported before the hum; after it, loud reports arrive that go unreported as
        // breaths for 0.3 s, and breath reports resume later.
        Assert.True(lastSmooth > 1f);
        Assert.Contains(breaths, t => t < lastSmooth);
        Assert.Contains(loud, t => t > lastSmooth && !breaths.Contains(t));
        Assert.Contains(breaths, t => t > lastSmooth + 0.3f);
        Assert.DoesNotContain(breaths, t => t > lastSmooth && t <= lastSmooth + 0.3f);
    }

    [Fact]
    public void TooFewCalibrationSamplesSaveNothing()
    {
        // Five seconds of breathing alone, with no quiet room heard, must save nothing and send no
        // event, leaving the detector at its 0.9 default.
        Calibrate(5f, () => Breathe(5f));
        Assert.False(PlayerPrefs.HasKey("Breath.breathThresold"));
        Assert.Empty(Analytics.Events);
        Assert.Equal(0.9f, detector.breathThresold);
    }

    [Fact]
    public void CalibrationOfAMutedMicrophoneSavesNothingAndLetsTheDetectorGo()
    {
        Calibrate(10f, () => Silence(10f));
        Assert.False(PlayerPrefs.HasKey("Breath.breathThresold"));
        // With nothing saved, the calibrator still lets go of the detector: no OnAnyBreath handler
        // remains.
        Assert.Null(detector.OnAnyBreath);
    }

    [Fact]
    public void OxygenFloorKeepsTheDiverAlive()
    {
        BuildDive();
        tank.OxygenIncomeFactor = 5f;
        tank.NormalizedMinOxygenLevel = 0.2f;
        Breathe(4f);
        Host.Run(4.5f);
        Assert.Equal(20f, tank.OxygenLevel);
        Assert.DoesNotContain("Restart", probe.received);
    }
}
