/*
 * Tests the step pipeline from a synthetic accelerometer signal, fed one 1/60 s frame at a time,
 * through the Pedometer's peak detection to what reacts to steps. The checks cover the enable
 * switches, the normalized peak strength, calibration saving and the calibration phases, movement
 * along the head's facing, capped falling, and step and fall sounds by floor zone. They also cover
 * wind setting the controller's wind factor. Every detected step lands in one list that the
 * asserts count and inspect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StepTests : EngineTest, IDisposable
{
    private GameObject player;
    private Transform head;
    private Pedometer pedometer;
    private PlayerController controller;
    /// <summary>
    /// Collects every PeakInformation raised by the diver's Pedometer, in order.
    /// </summary>
    private readonly List<PeakInformation> steps = new List<PeakInformation>();

    // A dive as its scene holds it: a floor (top at y 0) and the diver standing on it, with its Pedometer,
    // PlayerController and the main camera as its head; `extra` adds components before the diver wakes.
    private void BuildDiver(Action<GameObject> extra = null)
    {
        Box(Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(50, 1, 50), false);
        player = Make("Player", new Vector3(0, 1, 0));
        player.tag = "Player";
        player.SetActive(false);
        pedometer = player.AddComponent<Pedometer>();
        controller = player.AddComponent<PlayerController>();
        // The head carries the main camera; D3 turns this transform to change the direction the
        // steps push the diver.
        head = Make("Head", new Vector3(0, 1.7f, 0), player.transform).transform;
        head.gameObject.tag = "MainCamera";
        head.gameObject.AddComponent<Camera>();
        if (extra != null) extra(player);
        player.SetActive(true);
        pedometer.OnStep += steps.Add;
        // This switch is static and D1 turns it off, so every build turns it back on.
        Pedometer.MasterEnableDetection = true;
        // Twelve still frames at exactly -1 g give the detector a resting signal before any walk.
        Feed(i => 0f, 12);
    }

    // The phone's accelerometer (in g, gravity along -y) with the head bobbing by g(frame) on top.
    private static void Feed(Func<int, float> g, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.SetAcceleration(new Vector3(0, -1 + g(i), 0));
            Host.Step(1f / 60f);
        }
    }

    // A whole sine of `g` each 0.6 s, then 1 s still: periods - 1 steps (the first peak has no dip before it).
    private static void Walk(int periods, float g = 0.3f, int frames = 36)
    {
        // With the defaults, 6 periods make 216 frames of sine followed by 60 still frames, 276
        // frames in all.
        Feed(i => i < periods * frames ? g * Mathf.Sin(2 * Mathf.PI * i / frames) : 0f, periods * frames + 60);
    }

    [Fact]
    public void D1_AccelerometerStepsRaiseOnStepWithTheNormalizedPeak()
    {
        BuildDiver();
        Walk(6);
        // Six periods give five steps.
        Assert.Equal(5, steps.Count);
        // 0.3 g * 9.8 * 2 (vertical weight) = 5.88 in the default range 0.7..12 -> 0.05..1.
        Assert.Equal(0.05f + (5.88f - 0.7f) / 11.3f * 0.95f, steps[0].strenght, 3);

        // With the master switch off and then the local switch off, eight more periods add no
        // steps, so detection needs both switches on.
        Pedometer.MasterEnableDetection = false;
        Walk(4);
        Pedometer.MasterEnableDetection = true;
        pedometer.LocalEnableDetection = false;
        Walk(4);
        Assert.Equal(5, steps.Count);

        // Dips twice as deep as the peaks, past the acceptable 1.5 times the peak: no steps.
        pedometer.LocalEnableDetection = true;
        // The first half of each 36-frame period keeps the 0.3 g peak, and the second half doubles
        // the dip to 0.6 g.
        Feed(i => i < 216 ? 0.3f * Mathf.Sin(2 * Mathf.PI * i / 36) * (i % 36 < 18 ? 1 : 2) : 0f, 276);
        Assert.Equal(5, steps.Count);
    }

    // The calibration rig: a calibrating Pedometer watched by a PedometerDynamicCalibrator.
    private static PedometerDynamicCalibrator BuildCalibration()
    {
        var rig = Make("StepsCalibration");
        // The rig stays inactive until the calibrating flag and the detector are set.
        rig.SetActive(false);
        var calibrating = rig.AddComponent<Pedometer>();
        calibrating.calibrating = true;
        var calibrator = rig.AddComponent<PedometerDynamicCalibrator>();
        calibrator.detector = calibrating;
        rig.SetActive(true);
        return calibrator;
    }

    [Fact]
    public void D2_CalibrationStepsSaveANewCalibrationAndCalibratorRunsItsPhases()
    {
        BuildDiver();
        // 0.045 g * 9.8 * 2 gives 0.88, which counts in the default range; three periods give two
        // steps.
        Walk(3, 0.045f); // peak 0.88, inside the default range
        Assert.Equal(2, steps.Count);
        var rig = BuildCalibration();
        Walk(41); // 40 steps, the first one isolated
        // The saved range is read once the calibrator is disabled;
        // TooFewCalibrationStepsSaveNothing shows that 20 steps save nothing.
        rig.enabled = false;
        // Strength 5.88 in 1..18 -> 0.323, into 0.25..0.5 -> 0.331, into 1..18 -> 6.62; saved x0.15..x3.
        Assert.Equal(0.993f, SavedCalibrations.pedometerData.peakRange[0], 2);
        // 6.62 * 3 = 19.86, and 6.62 * 0.15 = 0.993 above.
        Assert.Equal(19.86f, SavedCalibrations.pedometerData.peakRange[1], 1);
        steps.Clear();
        // 0.88 now lies below the new lower bound of 0.993, so the same walk that counted before
        // adds nothing.
        Walk(5, 0.045f); // peak 0.88: in the default range, below the new one
        Assert.Empty(steps);

        var phases = player.AddComponent<Calibrator>();
        phases.pedometer = pedometer;
        phases.requiredSteps = 3;
        phases.StartCalibration();
        var seen = new List<Calibrator.CalibrationState>();
        // Each entry is the phase after the Calibrator has counted the step. With 3 required
        // steps, the third step of a phase already shows the next phase, which is why Normal
        // appears only twice.
        pedometer.OnStep += s => seen.Add(phases.currentCalibrationStep);
        Walk(11);
        Assert.Equal("Normal Normal Stealth Stealth Stealth Run Run Run None None",
            string.Join(" ", seen).Replace("CalibrationStateStep", "").Replace("CalibrationState", ""));
        phases.StartCalibration();
        Walk(3);
        // Stopping partway through a phase returns the state to None.
        phases.StopCalibration(); // during the normal phase
        Assert.Equal(Calibrator.CalibrationState.CalibrationStateNone, phases.currentCalibrationStep);
    }

    [Fact]
    public void D3_StepsAndTouchpadMoveTheDiverAlongTheHeadSinkingNoFasterThanTerminalVelocity()
    {
        BuildDiver();
        // Four periods give three steps of 0.1 / 0.3 each, 1 unit along +z, and the diver stays
        // standing at y 1.
        Walk(4);
        // Each step pushes by Acceleration 0.1, damped by 1 + 0.3 a frame: 0.1 / 0.3 per step.
        Assert.Equal(1f, player.transform.position.z, 2);
        Assert.Equal(1f, player.transform.position.y, 3);

        controller.Acceleration = 0.2f;
        controller.windFactor = 1.5f;
        head.localRotation = Quaternion.Euler(0, 90, 0);
        // The head now faces +x. Acceleration 0.2 times wind factor 1.5, over 0.3, is 1 unit per
        // step, and two steps give x = 2.
        Walk(3);
        Assert.Equal(2f, player.transform.position.x, 2);

        // Touches the touchpad, then moves the touch point while it stays held for half a second.
        Host.SetGvrTouch(true, new Vector2(0.5f, 0.5f));
        Host.Step();
        Host.SetGvrTouchPos(new Vector2(0.5f, 0f));
        Host.Run(0.5f);
        Assert.True(player.transform.position.x > 2.2f);

        // While movement is halted, neither steps nor the held touch move the diver.
        controller.SetHaltUpdateMovement(true);
        Vector3 halted = player.transform.position;
        Walk(3);
        Assert.Equal(halted, player.transform.position);
        Host.SetGvrTouch(false, Vector2.zero);
        controller.SetHaltUpdateMovement(false);

        // Dropped from 4 units above its resting height, the diver falls at most 0.02 per frame
        // and comes to rest grounded on the floor.
        player.transform.position = new Vector3(0, 5, 0);
        float fastest = 0f;
        for (int i = 0; i < 300; i++)
        {
            float y = player.transform.position.y;
            Host.Step();
            fastest = Mathf.Max(fastest, y - player.transform.position.y);
        }
        Assert.Equal(0.02f, fastest, 4);
        Assert.Equal(1f, player.transform.position.y, 3);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
    }

    private AudioSource stepAudio, fallAudio;
    private ParticleSystem dirt;
    private StepNoiseMaterial sand, metal;

    /// <summary>
    /// A mono clip of 4410 samples at 44100 Hz, 0.1 s long.
    /// </summary>
    private static AudioClip Clip(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

    // The diver's sounds: StepNoise with a sand default and a Metal floor material, and FallNoise with dirt.
    private void BuildSoundingDiver()
    {
        sand = new StepNoiseMaterial { clip = Clip("sand"), pitchFactor = 1, volumeFactor = 1, acceleration = 0.1f };
        // On Metal the step clip, pitch factor 1.5, volume factor 0.5 and acceleration 0.05
        // replace sand's.
        metal = new StepNoiseMaterial { tagName = "Metal", clip = Clip("metal"), pitchFactor = 1.5f, volumeFactor = 0.5f, acceleration = 0.05f };
        BuildDiver(go =>
        {
            stepAudio = go.AddComponent<AudioSource>();
            var noise = go.AddComponent<StepNoise>();
            noise.pedometer = go.GetComponent<Pedometer>();
            noise.stepAudio = stepAudio;
            var floors = go.AddComponent<StepsMaterialSound>();
            floors.defaultStepMaterial = sand;
            floors.stepMaterials = new List<StepNoiseMaterial> { metal };
            floors.playerController = go.GetComponent<PlayerController>();
            floors.stepNoiseGenerator = noise;
            var fallObject = Make("Fall", Vector3.zero, go.transform);
            fallAudio = fallObject.AddComponent<AudioSource>();
            fallAudio.clip = Clip("fall");
            // The dirt particles and the fall sound are children of the diver.
            dirt = Make("Dirt", Vector3.zero, go.transform).AddComponent<ParticleSystem>();
            var fall = fallObject.AddComponent<FallNoise>();
            fall.controller = go.GetComponent<CharacterController>();
            fall.dirtParticles = dirt;
        });
    }

    private GameObject MetalZone(float z)
    {
        var zone = Make("MetalFloor", new Vector3(0, 1, z));
        zone.tag = "Metal";
        // A 4-unit by 2-unit box centred on z, so it covers z - 1 to z + 1.
        Box(zone, new Vector3(4, 2, 2), true);
        return zone;
    }

    [Fact]
    public void D4_StepsSoundByThePeakFloorZonesSwitchClipAndLandingPlaysTheFall()
    {
        BuildSoundingDiver();
        MetalZone(2);
        Walk(3);
        PeakInformation last = steps[steps.Count - 1];
        // Volume follows the peak strength and pitch falls by half the step duration, scaled by
        // the material's factors.
        Assert.Equal("sand", stepAudio.lastOneShot.name);
        Assert.Equal(last.strenght, stepAudio.volume, 4);
        Assert.Equal(1f - 0.5f * last.duration, stepAudio.pitch, 4);
        // The diver is already in the zone by now: the acceleration has switched to metal's 0.05
        // even though the last step still played sand.
        Assert.Equal(0.05f, controller.Acceleration);

        Walk(2);
        last = steps[steps.Count - 1];
        Assert.Equal("metal", stepAudio.lastOneShot.name);
        // Metal halves the volume and multiplies the pitch by 1.5.
        Assert.Equal(last.strenght * 0.5f, stepAudio.volume, 4);
        Assert.Equal(1.5f * (1f - 0.5f * last.duration), stepAudio.pitch, 4);

        // Placing the diver at z -3 takes it out of the zone, which restores sand and its 0.1
        // acceleration.
        player.transform.position = new Vector3(0, 1, -3);
        Walk(2);
        Assert.Equal("sand", stepAudio.lastOneShot.name);
        Assert.Equal(0.1f, controller.Acceleration);

        var body = player.GetComponent<CharacterController>();
        player.transform.position = new Vector3(0, 3, -3);
        // The time of falling is counted from the frame after the lift.
        Host.Step();
        float left = Time.time;
        RunUntil(() => body.isGrounded);
        Assert.True(fallAudio.isPlaying);
        // The fall volume is the time spent falling divided by 4, and the dirt burst is 50
        // particles per unit of that volume, truncated.
        Assert.Equal((Time.time - left) / 4f, fallAudio.volume, 3);
        Assert.Equal((int)(50 * fallAudio.volume), dirt.particleCount);
    }

    [Fact]
    public void D5_WindAgainstTheFacingSetsTheControllersWindFactor()
    {
        BuildDiver(go => go.AddComponent<WindEffectPedometer>());
        var weather = Make("Weather").AddComponent<WeatherManager>();
        weather.windDirection = Mathf.PI / 2; // toward +z, where the diver faces
        weather.Wind = 1f;
        // A gust factor that swings between 0.2 and 1.0 with time.
        Func<float> dynamic = () => Mathf.Sin(Time.time * 0.5f) * 0.4f + 0.6f;
        Host.Step();
        // With the wind along the facing, the factor rises by half the gust; facing away it drops
        // by the same amount, and facing across the wind it stays at 1.
        Assert.Equal(1f + 0.5f * dynamic(), controller.windFactor, 4);
        player.transform.rotation = Quaternion.Euler(0, 180, 0);
        Host.Step();
        Assert.Equal(1f - 0.5f * dynamic(), controller.windFactor, 4);
        player.transform.rotation = Quaternion.Euler(0, 90, 0);
        Host.Step();
        Assert.Equal(1f, controller.windFactor, 4);
    }

    [Fact]
    public void PeaksOutsideTheTimeOrStrengthRangeAreNoSteps()
    {
        BuildDiver();
        Walk(4, 0.02f);      // peak 0.39 < 0.7
        Walk(4, 0.7f);       // peak 13.7 > 12
        Walk(3, 0.3f, 120);  // 2 s a step: dips too far apart for the 0.8 s window
        Assert.Empty(steps);
    }

    [Fact]
    public void APeakNeedsAHollowOnEachSide()
    {
        BuildDiver();
        Func<int, float> bump = i => i < 18 ? 0.3f * Mathf.Sin(Mathf.PI * i / 18) : 0f;
        // Each 96-frame cycle is an 18-frame half-sine bump and an 18-frame dip, then 60 still
        // frames; the second feed puts the dip first. Every peak has a hollow on one side only.
        Feed(i => bump(i % 96) - bump(i % 96 - 18), 96 * 4); // bump then dip, then still
        Feed(i => bump(i % 96 - 18) - bump(i % 96), 96 * 4); // dip then bump, then still
        Assert.Empty(steps);
    }

    [Fact]
    public void TooFewCalibrationStepsSaveNothing()
    {
        BuildDiver();
        var rig = BuildCalibration();
        // Twenty calibration steps are too few, while the forty in D2 saved a range.
        Walk(21);
        rig.enabled = false;
        Assert.False(PlayerPrefs.HasKey("Pedometer.peakMin"));
        Walk(3, 0.045f);
        // With no range saved, the default range still counts the 0.88 peaks: 20 steps plus 2
        // gives 22.
        Assert.Equal(22, steps.Count);
    }

    [Fact]
    public void OverlappingFloorZonesKeepTheMaterialUntilTheLastIsLeft()
    {
        BuildSoundingDiver();
        // The two zones overlap, and the diver starts inside both.
        GameObject first = MetalZone(0), second = MetalZone(0.5f);
        Walk(2);
        Assert.Equal("metal", stepAudio.lastOneShot.name);
        // Moving one zone away still leaves the diver inside the other, so metal stays.
        first.transform.position = new Vector3(0, 1, 20);
        Walk(2);
        Assert.Equal(0.05f, controller.Acceleration);
        Assert.Equal("metal", stepAudio.lastOneShot.name);
        // Only after the last overlapping zone is gone does sand return, with acceleration 0.1.
        second.transform.position = new Vector3(0, 1, 20);
        Walk(2);
        Assert.Equal(0.1f, controller.Acceleration);
        Assert.Equal("sand", stepAudio.lastOneShot.name);
    }
}
