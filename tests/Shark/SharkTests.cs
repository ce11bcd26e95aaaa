/*
 * Runs the shark's behaviour end to end in a simulated scene. It covers the routes and areas the
 * shark wanders, the diver's steps and breaths that become noise it hears, the body it sees and
 * attacks, hiding, biting, zone replacement, turn animation and interest bookkeeping. Each fact
 * builds its own objects with Route, Entity, MakeShark and BuildSea, then advances time with
 * Host.Step, Host.Run or RunUntil and checks the resulting state. The fields are filled by
 * BuildSea and MakeShark, so a test reads them only after calling those builders. Every MakeShark
 * call reassigns voice, so it always belongs to the most recently made shark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RAIN.Entities;
using RAIN.Entities.Aspects;
using RAIN.Perception.Sensors;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using Alert = SharkAI.AlertMode;

public class SharkTests : EngineTest
{
    /// <summary>
    /// One frame at 60 per second; Step and ShowBody advance time in these units, and the
    /// frame-counted interest check depends on it.
    /// </summary>
    const float Frame = 1f / 60f;
    GameObject player;
    AspectInterest body, noise;
    Pedometer pedometer;
    BreathDetector breather;
    SharkAI shark;
    AudioSource voice;
    /// <summary>
    /// Created once per test instance; tests compare them by reference with Assert.Same against the
    /// last one-shot the shark's AudioSource played.
    /// </summary>
    AudioClip curiousClip = AudioClip.Create("Curious", 1, 1, 44100, false), attackClip = AudioClip.Create("Attack", 1, 1, 44100, false);

    /// <summary>
    /// Point i sits at (10 * i, 0, z), so the default four points run from x 0 to x 30; Closest
    /// maps arrival positions back to these indices.
    /// </summary>
    static NavigationPath Route(NavigationLoopMode mode, float z, int count = 4)
    {
        var nav = Make("Route").AddComponent<NavigationPath>();
        nav.loopMode = mode;
        nav.controlPoints = Enumerable.Range(0, count).Select(i => Make("Point", new Vector3(10 * i, 0, z), nav.transform).transform).ToList();
        return nav;
    }

    /// <summary>
    /// The aspect is registered on the EntityRig found on the same object; maxInterest caps how
    /// high a shark's interest in it can climb, which is why the noise interest check is capped at
    /// 3.
    /// </summary>
    static AspectInterest Entity(GameObject go, string aspectName, float maxInterest)
    {
        var interest = go.AddComponent<AspectInterest>();
        interest.GetComponent<EntityRig>().Entity.AddAspect(new RAINAspect(aspectName));
        interest.maxInterest = maxInterest;
        return interest;
    }

    // A shark as its prefab holds it: path follower on a Seeker, turn animation, mouth, senses and voice.
    SharkAI MakeShark(Navigatable nav, Vector3 position)
    {
        var go = Make("Shark", position);
        // Components are added while the object is inactive, so their Awake and OnEnable run only
        // at SetActive(true), after every reference below is wired.
        go.SetActive(false);
        var ai = go.AddComponent<SharkAI>();
        ai.sharkAnimator = go.AddComponent<SharkTurnAnimation>();
        ai.sharkAnimator.animator = go.AddComponent<Animator>();
        // With no joints the turn animation has nothing to bend; E6 assigns its own joints
        // afterwards.
        ai.sharkAnimator.bodyjoins = new Transform[0];
        ai.navArea = nav;
        ai.mouth = Make("Mouth", position + Vector3.forward, go.transform).transform;
        var perception = go.AddComponent<SharkPerception>();
        (perception.bodySensor = go.AddComponent<VisualSensor>()).Range = 5;
        (perception.noiseSensor = go.AddComponent<SharkNoiseSensor>()).Range = 7;
        var sounds = go.AddComponent<SharkSounds>();
        // Keeps this shark's AudioSource in voice so tests can read which clip it played last.
        sounds.source = voice = go.AddComponent<AudioSource>();
        sounds.shark = ai;
        sounds.curiousClip = curiousClip; sounds.attackClip = attackClip;
        go.SetActive(true);
        return ai;
    }

    // Game manager, main camera, the diver (body, noise, steps, breaths, NoiseGenerator), a shark on a route along x.
    void BuildSea(Vector3 playerPosition)
    {
        // A straight-down acceleration is the resting reading that Step departs from and returns
        // to.
        Host.SetMicrophoneDevices("Microphone");
        Host.SetAcceleration(Vector3.down);
        Pedometer.MasterEnableDetection = true;
        var manager = Make("GameManager").AddComponent<GameManager>();
        Make("Camera", playerPosition).AddComponent<Camera>().gameObject.tag = "MainCamera";
        // The noise entity starts before NoiseGenerator, which silences it in its Start.
        noise = Entity(Make("Noise", playerPosition), "Noise", 3);
        (player = Make("Player", playerPosition)).tag = "Player";
        // worldPositionStays keeps the noise at the diver's position, and parenting makes it
        // follow when tests move the player.
        noise.transform.SetParent(player.transform, true);
        player.AddComponent<CharacterController>();
        (body = Entity(player, "Body", 5)).canBeEaten = true;
        var generator = player.AddComponent<NoiseGenerator>();
        generator.pedometer = pedometer = player.AddComponent<Pedometer>();
        generator.breathDetector = breather = player.AddComponent<BreathDetector>();
        generator.noiseEntity = noise; generator.bodyEntity = body;
        // The shark starts at the origin on a looping route along z 0, so the diver positions the
        // tests pass are offsets from it.
        shark = MakeShark(Route(NavigationLoopMode.Loop, 0), Vector3.zero);
        manager.gameEntities = new[] { player, shark.gameObject };
    }

    // One step as the headset's accelerometer feels it: dip, rise, dip.
    static void Step()
    {
        // The vertical reading is -1 - 3cos(4πt)/9.8. It is about -1.31 at t 0, -0.69 at t 0.25,
        // and back near -1.31 at t 0.5, which makes one full period and one step.
        for (float t = 0; t < 0.5f; t += Frame) { Host.SetAcceleration(new Vector3(0, -1 - 3f * Mathf.Cos(4 * Mathf.PI * t) / 9.8f, 0)); Host.Step(Frame); }
        Host.SetAcceleration(Vector3.down);
    }

    void Is(Alert alert) => Assert.Equal(alert, shark.Alert);

    /// <summary>
    /// Four units along z is inside the body sensor's range of 5, and the single frame lets the
    /// shark sense the body before the caller asserts.
    /// </summary>
    void ShowBody() { player.transform.position = shark.transform.position + new Vector3(0, 0, 4); Host.Step(Frame); }

    /// <summary>
    /// The list keeps filling as the simulation runs, so callers poll its Count or read it
    /// afterwards.
    /// </summary>
    static List<Vector3> Arrivals(SharkAI ai) { var arrivals = new List<Vector3>(); ai.OnFinishedMoving += (s, at) => arrivals.Add(at); return arrivals; }

    /// <summary>
    /// Compares squared distances; on a tie the earlier control point wins because OrderBy is
    /// stable.
    /// </summary>
    static int Closest(NavigationPath nav, Vector3 at) => nav.controlPoints.IndexOf(nav.controlPoints.OrderBy(p => (p.position - at).sqrMagnitude).First());

    [Fact]
    public void E1_SharksWanderRoutesAndAreaPickingTheNextOnArrival()
    {
        // A fixed seed makes the Random route and the area goals repeat on every run.
        UnityEngine.Random.InitState(1);
        var routes = new[] { Route(NavigationLoopMode.Loop, 0), Route(NavigationLoopMode.PingPong, 50), Route(NavigationLoopMode.Random, 100) };
        var area = Make("Area", new Vector3(0, 0, -100)).AddComponent<NavigationArea>();
        area.minRadious = 5; area.maxRadious = 10;
        // sharks is a lazy query; the single ToArray below enumerates it once, so each shark is
        // built exactly once.
        var sharks = routes.Select(r => MakeShark(r, r.controlPoints[0].position)).Concat(new[] { MakeShark(area, new Vector3(7, 0, -100)) });
        var arrivals = sharks.Select(Arrivals).ToArray();
        RunUntil(() => arrivals.All(a => a.Count >= 12), 120);

        var visits = Enumerable.Range(0, 3).Select(r => arrivals[r].Select(a => Closest(routes[r], a)).ToList()).ToArray();
        // Loop wraps from the last point back to 0.
        Assert.Equal(new[] { 1, 2, 3, 0, 1, 2 }, visits[0].Take(6));
        // PingPong turns back at each end: up to 3, down to 0, then up again.
        Assert.Equal(new[] { 1, 2, 3, 2, 1, 0, 1 }, visits[1].Take(7));
        // A Random route must reach every point at least once within its arrivals.
        Assert.Equal(new[] { 0, 1, 2, 3 }, visits[2].Distinct().OrderBy(i => i));
        var ring = arrivals[3].Select(a => a - area.transform.position).ToList();
        // Goals lie between minRadious 5 and maxRadious 10, with 0.6 slack on each side for where
        // the shark actually stops.
        Assert.All(ring, r => Assert.InRange(r.magnitude, 4.4f, 10.6f));
        // Consecutive area goals step between 22° and 58° around the centre.
        for (int i = 1; i < ring.Count; i++) Assert.InRange(Vector3.Angle(ring[i - 1], ring[i]), 22f, 58f);
    }

    [Fact]
    public void AnAreaGoalInsideSeaweedIsPushedToTheTuftsEdge()
    {
        Host.SetLayer("Unnavigable", 8);
        var area = Make("Area").AddComponent<NavigationArea>();
        // Equal radii put every goal on the circle of radius 5.
        area.minRadious = area.maxRadious = 5;
        UnityEngine.Random.InitState(3);
        Vector3 goal = area.GetNextPosition(new Vector3(5, 0, 0), InterestInPlace.High);
        // The offset of 0.05 keeps the unpushed goal inside the 0.3-wide tuft, within 0.15 of its
        // centre.
        var tuft = Make("Seaweed", goal + new Vector3(0.05f, 0, 0.05f));
        tuft.layer = 8;
        Box(tuft, new Vector3(0.3f, 1, 0.3f), false);
        // Reseeding to 3 makes the second call draw the same goal as the first, so any change
        // comes from the tuft alone.
        UnityEngine.Random.InitState(3);
        Vector3 pushed = area.GetNextPosition(new Vector3(5, 0, 0), InterestInPlace.High) - tuft.transform.position;
        // A goal on the tuft's edge is 0.15 from its centre along the larger of x and z.
        Assert.Equal(0.15f, Mathf.Max(Mathf.Abs(pushed.x), Mathf.Abs(pushed.z)), 3);
    }

    [Fact]
    public void E2_StepsAndBreathsMakeNoiseTheSharkHearsAndTheSeenBodyIsAttacked()
    {
        BuildSea(new Vector3(18, 0, 6));
        PeakInformation step = null; float breath = 0;
        pedometer.OnStep += s => step = s;
        breather.OnBreathDetected += (level, _) => breath = level;
        // After 3.5 quiet seconds the noise entity is silent and the shark is still wandering.
        Host.Run(3.5f);
        Assert.False(noise.Active);
        Is(Alert.Wandering);

        Step();
        // The noise size is four times the square root of the step strength.
        Assert.Equal(Mathf.Sqrt(step.strenght) * 4, noise.Aspect.VisualSize, 4);
        Is(Alert.Curious);
        // A curious shark heads to a route point at x 10 or 20, the points on either side of the
        // diver's x 18.
        Assert.Contains(shark.navArea.cachedDestination.x, new[] { 10f, 20f });
        Assert.Same(curiousClip, voice.lastOneShot);
        Host.Run(0.5f);
        // Half a second later the step noise has gone quiet again.
        Assert.False(noise.Active);

        // The seeded generator makes the fed microphone samples, uniform in [-0.5, 0.5), repeat on
        // every run.
        var random = new System.Random(7);
        Host.FeedMicrophone(new float[22050].Select(_ => (float)random.NextDouble() - 0.5f).ToArray());
        RunUntil(() => breath > 0, 1);
        // For a breath, the noise size is four times the detected breath level.
        Assert.Equal(breath * 4, noise.Aspect.VisualSize, 4);
        Host.Run(1f);
        Assert.False(noise.Active);

        ShowBody();
        Is(Alert.Attack);
        Assert.True(shark.sharkAnimator.animator.GetBool("Bite"));
        Assert.Same(attackClip, voice.lastOneShot);
    }

    [Fact]
    public void E3_HidingForgetsTheBodySlowsBreathingAndDucksAudio()
    {
        BuildSea(new Vector3(15, 0, 6));
        AutomaticBreath.Automatic = true;
        var automatic = player.AddComponent<AutomaticBreath>();
        automatic.breather = breather;
        // Constant curves give an exhalation length of 0.3 and a strength of 1 at any tiredness.
        automatic.exhalationLenghtOverTireness = new AnimationCurve(new Keyframe(0, 0.3f));
        automatic.exhalationStrenghtOverTireness = new AnimationCurve(new Keyframe(0, 1));
        automatic.oxygenConsumptionFactor = 6.67f;
        int breaths = 0;
        breather.OnBreathDetected += (level, _) => breaths++;
        var background = player.AddComponent<AudioBackgroundAttenuation>();
        background.audioMixer = new AudioMixer();
        background.backgroundAttenuation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(100, 1));
        background.focusSource = shark.transform; background.listener = player.transform;
        (background.duckFilter = player.AddComponent<AudioLowPassFilter>()).enabled = false;
        // The 6-unit trigger cube is tagged as a hiding zone, and the diver is moved into it
        // below.
        Box(Make("Cave", new Vector3(15, 0, 30)), new Vector3(6, 6, 6), true).gameObject.tag = "HiddingZone";
        Host.Run(1); ShowBody();
        Is(Alert.Attack);

        player.transform.position = new Vector3(15, 0, 30);
        // One frame inside the cave deactivates the body, drops it from the shark's aspects,
        // returns the shark to Curious and turns ducking on.
        Host.Step(Frame);
        Assert.False(body.Active);
        Is(Alert.Curious);
        Assert.False(shark.aspects.ContainsKey(body));
        Assert.True(background.duckFilter.enabled);
        // Counts the breaths taken over eight seconds while hidden.
        breaths = 0; Host.Run(8);
        int hiddenBreaths = breaths;

        ShowBody();
        Assert.True(body.Active);
        Is(Alert.Attack);
        Assert.False(background.duckFilter.enabled);
        breaths = 0; Host.Run(8);
        // Breaths while visible must be more than twice the hidden count; the message reports both
        // counts.
        Assert.True(hiddenBreaths * 2 < breaths, hiddenBreaths + " breaths hidden, " + breaths + " visible");
    }

    [Fact]
    public void E4_BiteWithinReachMakesTheDiverBleed()
    {
        BuildSea(new Vector3(15, 0, 30));
        // The probe's received list is checked for the Bleed message.
        var probe = player.AddComponent<MessageProbe>();
        var diver = player.AddComponent<Diver>();
        (diver.player = player.AddComponent<PlayerController>()).terminalVelocity = 0;
        (diver.eyesFader = Make("Eyes").AddComponent<EyesFade>()).screenFades = new ScreenFade[0];
        diver.blood = Make("Blood", Vector3.zero, player.transform).AddComponent<ParticleSystem>();
        Host.Run(1); ShowBody();
        Is(Alert.Attack);

        // A bite while the mouth is still farther off delivers no Bleed.
        shark.SendMessage("OnBite");
        Assert.DoesNotContain("Bleed", probe.received);
        RunUntil(() => (shark.mouth.position - player.transform.position).magnitude < 1.8f, 2); // within the reach of 2
        shark.SendMessage("OnBite");
        // Once in reach, the bite delivers Bleed and starts the blood particles.
        Assert.Contains("Bleed", probe.received);
        Assert.True(diver.blood.isPlaying);
    }

    [Fact]
    public void E5_EnteredZoneTakesTheSharkAfterItsNextMoveUntilTurnsRunOut()
    {
        BuildSea(new Vector3(100, 0, 80));
        var home = shark.navArea;
        var reef = Route(NavigationLoopMode.Loop, 40);
        var zone = Box(Make("ReefZone", new Vector3(100, 0, 100)), new Vector3(4, 4, 4), true).gameObject;
        var go = Make("Replacer");
        // The replacer stays inactive until both areas are configured, for the same reason as in
        // MakeShark.
        go.SetActive(false);
        var replacer = go.AddComponent<NavigationReplacer>();
        replacer.shark = shark;
        // maxTurns -1 leaves the home route unlimited; the reef allows two turns and is entered
        // through the zone's trigger.
        replacer.areas = new List<NavigatableTimings> { new NavigatableTimings { nav = home, maxTurns = -1 },
            new NavigatableTimings { nav = reef, maxTurns = 2, triggerZone = zone.AddComponent<PlayerTriggerZone>() } };
        go.SetActive(true);
        var arrivals = Arrivals(shark);
        Host.Run(1);
        player.transform.position = zone.transform.position;
        Host.Step(Frame);
        // Entering the zone does not switch areas at once; the shark keeps its home route until
        // its current move ends.
        Assert.Same(home, shark.navArea);

        int entered = arrivals.Count;
        RunUntil(() => arrivals.Count > entered);
        Assert.Same(reef, shark.navArea);
        // The reef route lies along z 40, so its goals have z 40.
        Assert.Equal(40, reef.cachedDestination.z);
        // After two more arrivals the reef's turns are used up and the shark returns home.
        RunUntil(() => arrivals.Count > entered + 2);
        Assert.Same(home, shark.navArea);
    }

    [Fact]
    public void E6_TurnsRippleAlongTheJointsAndTheFinRidesTheSurface()
    {
        var turns = MakeShark(Route(NavigationLoopMode.Loop, 0), Vector3.zero).sharkAnimator;
        var joints = turns.bodyjoins = Enumerable.Range(0, 3).Select(i => Make("Joint", Vector3.zero, turns.transform).transform).ToArray();
        turns.multipliers = new[] { 1f, 1f, 1f }; turns.limitAngle = 45;
        var fin = Make("Fin", new Vector3(3, 0, 4)).AddComponent<SharkFin>();
        fin.ocean = Make("Ocean", new Vector3(0, 5, 0)).AddComponent<Ocean>(); fin.verticalOffset = 0.2f;

        // bent[i, frame] is joint i's signed yaw change during that frame.
        var bent = new float[3, 60];
        for (int frame = 0; frame < 60; frame++)
        {
            var before = joints.Select(j => j.localEulerAngles.y).ToArray();
            Host.Step(Frame);
            for (int i = 0; i < 3; i++) bent[i, frame] = Mathf.DeltaAngle(before[i], joints[i].localEulerAngles.y);
            // Every frame the fin sits 0.2 above the water height sampled at its x 3 and z 4, each
            // shifted by 256.
            Assert.Equal(fin.ocean.GetWaterHeightAtLocation2(3 + 256, 4 + 256) + 0.2f, fin.transform.position.y, 4);
        }
        // Negating the bend makes OrderBy pick each joint's frame of largest positive bend.
        var peakFrame = Enumerable.Range(0, 3).Select(i => Enumerable.Range(0, 60).OrderBy(f => -bent[i, f]).First()).ToArray();
        // The last joint must bend positively, and the peaks must fall in joint order, so the turn
        // ripples from the first joint to the last.
        Assert.True(bent[2, peakFrame[2]] > 0 && peakFrame[0] < peakFrame[1] && peakFrame[1] < peakFrame[2], string.Join(",", peakFrame));
    }

    [Fact]
    public void Interest_RisesWhileSensedDecaysOnArrivalsAndHighestMaxInterestLeads()
    {
        // A loud Noise aspect with a lower maxInterest of 2, made before BuildSea so it already
        // exists when the shark starts.
        var fishes = Entity(Make("Fishes", new Vector3(22, 0, -5)), "Noise", 2);
        fishes.GetComponent<EntityRig>().Entity.Aspects[0].VisualSize = 50;
        BuildSea(new Vector3(15, 0, 6));
        int heardAt = 0;
        pedometer.OnStep += s => heardAt = Time.frameCount;
        var atArrivals = new List<float>();
        // Records the shark's interest in the noise at each arrival while the noise is still
        // tracked.
        shark.OnFinishedMoving += (s, at) => { if (s.aspects.ContainsKey(noise)) atArrivals.Add(s.aspects[noise]); };
        Host.Run(3);
        // Before any step the fishes are the only thing of interest, so they lead.
        Assert.Same(fishes, shark.MostInterestingAspect);
        Is(Alert.Curious);

        Step();
        // Interest rises by 3 × 0.066 = 0.198 per frame since the step was heard, capped at the
        // noise's maxInterest of 3. For example, 10 frames give 1.98.
        Assert.Equal(Mathf.Min(3, (Time.frameCount - heardAt + 1) * 3 * 0.066f), shark.aspects[noise], 3);
        Assert.Same(noise, shark.MostInterestingAspect);
        RunUntil(() => !shark.aspects.ContainsKey(noise));
        // Each arrival removes 0.99 from the interest, from 3 down to 0.03, and the next arrival
        // drops the aspect.
        Assert.Equal(new[] { 3f, 2.01f, 1.02f, 0.03f }, atArrivals.Select(v => (float)Math.Round(v, 2)));
        Assert.Same(fishes, shark.MostInterestingAspect);

        // A zero size makes the fishes unsensed, so the shark forgets them and returns to
        // Wandering with no aspects left.
        fishes.Size = 0;
        RunUntil(() => shark.Alert == Alert.Wandering);
        Assert.Empty(shark.aspects);
    }

    [Fact]
    public void PingPongWindow_CentresOnTheInterestingPointAndStaysFullAtTheEnds()
    {
        // Ten points at x 0 to 90, so point i sits at x 10 * i.
        var route = Route(NavigationLoopMode.PingPong, 0, 10);
        Host.Step(Frame);
        // Sets the interesting point to x, chains 20 GetNextPosition calls from it, and returns
        // the sorted distinct indices visited.
        Func<float, InterestInPlace, IEnumerable<int>> visited = (x, level) =>
        {
            var at = route.InterestingPoint = new Vector3(x, 0, 0);
            return Enumerable.Range(0, 20).Select(i => Closest(route, at = route.GetNextPosition(at, level))).Distinct().OrderBy(i => i);
        };
        // Around point 5, Medium interest keeps the window three points to each side: points 2 to
        // 8.
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8 }, visited(50, InterestInPlace.Medium));
        // Near the start, the seven-point window shifts to 0 to 6 instead of shrinking.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, visited(10, InterestInPlace.Medium));
        // At the far end, High interest gives a narrower window of five points, 5 to 9.
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, visited(90, InterestInPlace.High));
    }

    [Fact]
    public void ZoneWithoutTurnsLeft_StaysFinishedAndAnUnlimitedZoneNeverIs()
    {
        var unlimited = new NavigatableTimings { maxTurns = -1, currentTurns = -1 };
        var once = new NavigatableTimings { maxTurns = 1, currentTurns = 1 };
        // || runs the second call only when the first returns false, so both calls must return
        // false for an unlimited zone.
        Assert.False(unlimited.DecreaseTurns() || unlimited.DecreaseTurns());
        // && runs both calls, and a finished zone stays at zero turns instead of going negative.
        Assert.True(once.DecreaseTurns() && once.DecreaseTurns() && once.currentTurns == 0);
    }
}
