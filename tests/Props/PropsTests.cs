/*
 * Tests level props by building each scene in code on the EngineTest host: a Player holding a
 * CharacterController and an ItemsPicker is moved next to a prop's trigger box, the host steps so
 * trigger callbacks run, and the asserts follow sounds, animations, materials, paths, aspects and
 * item state. Helpers build objects at Far and often inactive, so inspector fields are set before
 * Awake and OnEnable; Touch moves the player just short of a prop and Leave sends it back to Far.
 * Several facts then call GameManager.BroadcastRestart and check that props return to their first
 * state.
 */
using System;
using System.Collections.Generic;
using PA;
using RAIN.Entities;
using RAIN.Entities.Aspects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Level props: the Player's collider touches their triggers as the physics stand-in steps.
public class PropsTests : EngineTest
{
    /// <summary>
    /// 40 units behind the origin, clear of every prop these facts place, so the player touches
    /// nothing there.
    /// </summary>
    static readonly Vector3 Far = V(0, 0, -40);
    /// <summary>
    /// Shared by the helpers within one fact; xUnit builds a new test class instance for each fact,
    /// so nothing carries over between facts.
    /// </summary>
    GameObject player, harpoon, pickup;
    ItemsPicker picker;
    GameManager manager;
    HarpoonCanon canon;
    LiftingBag bag;
    OxygenTank tank;

    static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    static Material Mat(string name) { return new Material(Shader.Find(name)); }
    /// <summary>
    /// The child starts at its parent's world position.
    /// </summary>
    static GameObject Child(string name, Component parent) { return Make(name, parent.transform.position, parent.transform); }
    static T Add<T>(Component parent, string name) where T : Component { return Child(name, parent).AddComponent<T>(); }

    // Inactive until activated, so the inspector fields are set before Awake/OnEnable.
    static GameObject Off(string name, Transform parent = null)
    {
        // Placed at Far so it triggers nothing once activated.
        var go = Make(name, Far, parent);
        go.SetActive(false);
        return go;
    }

    void Player(params string[] items)
    {
        // The manager comes first; the player stays inactive so the picker's items are set before
        // its Awake, and each item entity is an inactive child named after the item.
        manager = Add<GameManager>("GameManager");
        player = Off("Player");
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        picker = player.AddComponent<ItemsPicker>();
        var list = new List<ItemsPicker.Item>();
        foreach (string n in items) list.Add(new ItemsPicker.Item { name = n, entity = Off(n, player.transform) });
        picker.items = list.ToArray();
    }

    /// <summary>
    /// 0.6 units short of the prop centre along z puts the controller's capsule inside a unit box,
    /// and 0.05 s of stepping lets the trigger callbacks run.
    /// </summary>
    void Touch(Component prop) { player.transform.position = prop.transform.position - V(0, 0, 0.6f); Host.Run(0.05f); }
    void Leave(float seconds) { player.transform.position = Far; Host.Run(seconds); }

    static AudioSource Sound(Component c, float seconds = 2f)
    {
        var s = c.gameObject.AddComponent<AudioSource>();
        // 100 samples a second, mono, so the clip lasts exactly `seconds`, two by default;
        // isPlaying checks rely on that length.
        s.clip = AudioClip.Create(c.name, (int)(100 * seconds), 1, 100, false);
        return s;
    }

    static T Prop<T>(string name, Vector3 pos, float size = 1f) where T : Component
    {
        var go = Make(name, pos);
        // Each prop stands alone in a trigger box of the given size.
        Box(go, Vector3.one * size, true);
        return go.AddComponent<T>();
    }

    static PickableItem Pickable(string item, Vector3 pos, bool flies)
    {
        var p = Prop<PickableItem>(item, pos);
        p.itemName = item;
        // A flying item moves itself to the player (the key rises before it vanishes); with no
        // object, F1 shows the pick is only reported through OnItemPicked and not added to the
        // items.
        p.pickableObject = flies ? p.gameObject : null;
        return p;
    }

    static PAWaypointPath Path(bool loop, params Vector3[] points)
    {
        var path = Add<PAWaypointPath>("Path");
        foreach (Vector3 p in points) path.controlPointsObjects.Add(Make("Point", p, path.transform));
        // Looping is set through the field itself, before UpdatePath builds the path.
        path._bLoopPath = loop;
        path.UpdatePath();
        return path;
    }

    static AspectInterest Aspect(string name)
    {
        var go = Make(name);
        // A RAIN entity with one aspect named after the object, read later through AspectInterest.
        go.AddComponent<EntityRig>().Entity.AddAspect(new RAINAspect(name));
        return go.AddComponent<AspectInterest>();
    }

    static Animation Anim(string name)
    {
        var a = Add<Animation>(name);
        // A 10-second clip named like the object, so facts can read animation[name].speed.
        a.clip = new AnimationClip { name = name, length = 10f };
        return a;
    }

    static float Peak(Func<float> value, float seconds)
    {
        float peak = float.MinValue;
        // Steps at 60 Hz for the given time and keeps the highest value seen, for values that
        // flicker between frames; zero seconds returns float.MinValue.
        for (float t = 0; t < seconds; t += 1f / 60f) { Host.Step(1f / 60f); peak = Mathf.Max(peak, value()); }
        return peak;
    }

    /// <summary>
    /// Fired needs both the pedal's pressed flag and the canon's sound playing.
    /// </summary>
    bool Fired { get { return canon.pedalAnimator.GetBool("pressed") && canon.GetComponent<AudioSource>().isPlaying; } }

    // The canon with its pedal, and under it the harpoon on its path carrying the harpoon pickup.
    void Canon(Vector3 from, Vector3 to)
    {
        // Inactive until its fields are set; it is activated at the end.
        canon = Off("Canon").AddComponent<HarpoonCanon>();
        canon.transform.position = from;
        Box(canon.gameObject, Vector3.one, true);
        Sound(canon);
        harpoon = Child("Harpoon", canon);
        harpoon.tag = "Weapon";
        Box(harpoon, Vector3.one * 0.5f, true);
        harpoon.AddComponent<Rigidbody>();
        var traveler = harpoon.AddComponent<TravelAlongPath>();
        // The harpoon rides a path from the canon to the target at speed 0, so it stays put until
        // fired.
        traveler.path = Path(false, from, to);
        traveler.speed = 0;
        var p = Pickable("harpoon", from, false);
        // The pickup starts disabled, has a smaller box, and is parented to the harpoon keeping
        // its world position, so it rides along.
        p.startsDisabled = true;
        p.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
        (pickup = p.gameObject).transform.SetParent(harpoon.transform, true);
        canon.harpoon = harpoon.AddComponent<Harpoon>();
        canon.harpoon.pickable = p;
        canon.picker = picker;
        canon.pedalAnimator = Add<Animator>(canon, "Pedal");
        canon.gameObject.SetActive(true);
    }

    [Fact]
    public void F1_PickedItemFliesToThePlayerThenShowsOrIsTold()
    {
        // The picker lists both items. The key flies: 0.1 s after the touch it is still active and
        // has risen, and 0.2 s later it is hidden and held.
        Player("key", "shell");
        PickableItem key = Pickable("key", V(0, 0, 10), true), shell = Pickable("shell", V(9, 0, 9), false);
        manager.gameEntities = new[] { player };
        player.SetActive(true);
        Touch(key);
        Host.Run(0.1f);
        Assert.True(key.gameObject.activeSelf && key.transform.position.y > 0.1f);
        Host.Run(0.2f);
        Assert.True(!key.gameObject.activeSelf && picker.HasItemNamed("key"));

        string told = null;
        picker.OnItemPicked += n => told = n;
        // The shell does not fly: the event names it, but the picker does not hold it.
        Touch(shell);
        Assert.True(told == "shell" && !picker.HasItemNamed("shell"));
        // Restart empties the picker again.
        manager.BroadcastRestart();
        Assert.False(picker.HasItemNamed("key"));

        var pearl = Pickable("shell", V(0, 0, 20), true);
        int picks = 0;
        picker.OnItemPicked += n => picks++;
        // Touching, leaving and touching again before the flight ends still counts one pick.
        Touch(pearl); Leave(0.05f); Touch(pearl); Host.Run(0.3f);
        Assert.True(picks == 1 && !pearl.gameObject.activeSelf);
    }

    [Fact]
    public void F2_HelmetDressesTheDiverAndOpensTheBoatExit()
    {
        Player("helmet");
        // The fade quad sits under a camera tagged MainCamera, where the screen fade is looked up.
        var fadeQuad = Add<MeshRenderer>(Add<Camera>("Camera"), "Fade");
        fadeQuad.transform.parent.tag = "MainCamera";
        var fadeMaterial = fadeQuad.material;
        var suit = Add<MeshRenderer>("Suit");
        var dressing = Off("Dressing").AddComponent<Dressing>();
        dressing.picker = picker;
        dressing.eyesFader = Add<EyesFade>("Eyes");
        dressing.eyesFader.screenFades = new[] { fadeQuad.gameObject.AddComponent<ScreenFade>() };
        dressing.player = player.AddComponent<PlayerController>();
        dressing.toEnable = new[] { suit.gameObject };
        dressing.dressingSound = Sound(dressing, 8f);
        var boat = Add<OpenBoatExit>("Boat");
        boat.enablingItem = Make("BoatExit");
        boat.inventory = picker;
        var helmet = Pickable("helmet", V(0, 0, 10), true);
        player.SetActive(true);
        dressing.gameObject.SetActive(true);
        // 2.5 s without the helmet change nothing.
        Host.Run(2.5f);
        Assert.False(boat.enablingItem.activeSelf || suit.enabled);

        // The helmet opens the boat exit within a second; 1.2 s later the fade is opaque while the
        // player has not moved, and the 8-second sound is playing with the suit still off.
        Touch(helmet);
        RunUntil(() => boat.enablingItem.activeSelf, 1f);
        float y = player.transform.position.y;
        Host.Run(1.2f);
        Assert.True(fadeMaterial.color.a > 0.99f && y == player.transform.position.y);
        Assert.True(dressing.dressingSound.isPlaying && !suit.enabled);
        Host.Run(2f);
        // Two seconds on the suit shows, and four more later the fade is clear and the player has
        // moved down.
        Assert.True(suit.enabled);
        Host.Run(4f);
        Assert.True(fadeMaterial.color.a < 0.01f && player.transform.position.y < y);
    }

    [Fact]
    public void F3_SteppingOnTheCanonFiresTheHarpoonAndPickingItRearms()
    {
        Player("harpoon");
        Canon(Vector3.zero, V(0, 0, 20));
        player.SetActive(true);
        Host.Run(0.1f);
        // The harpoon pickup is hidden until a shot.
        Assert.False(pickup.activeSelf);

        // Firing happens within the 0.05 s of the touch; after 0.5 s the harpoon is past 18 of its
        // 20 units and the pickup is shown.
        Touch(canon);
        Assert.True(Fired);
        Host.Run(0.5f);
        Assert.True(harpoon.transform.position.z > 18f && pickup.activeSelf);
        // Touching the pickup rearms: pedal up, sound stopped and the harpoon back near the canon,
        // so the next step fires again.
        Touch(pickup.transform);
        Assert.True(!Fired && harpoon.transform.position.z < 1f);
        Touch(canon);
        Assert.True(Fired);
    }

    [Fact]
    public void F4_HarpoonedWhaleBleedsTakesTheLandingPathAndDies()
    {
        Player("harpoon");
        AspectInterest blood = Aspect("Blood"), wound = Aspect("Wound");
        // The canon at z 15 fires along +x across the whale's path.
        Canon(V(0, 0, 15), V(20, 0, 15));
        // The landing path's first curve doubles the exit curve (node 1 to node 2), then dives.
        var wander = Path(true, V(-3, 0, 10), V(7, 0, 10), V(7, 0, 20), V(-13, 0, 20), V(-13, 0, 10));
        // The landing path is 10 units along x 7 and then about 11.2 units of dive, so its events
        // at 12 and 19 both fall on the dive.
        var landing = Path(false, V(7, 0, 10), V(7, 0, 20), V(7, -10, 25));
        var hit = Off("Whale").AddComponent<WhaleHit>();
        hit.gameObject.AddComponent<Rigidbody>();
        hit.bodyRoot = Child("Body", hit).transform;
        var bone = Box(Child("Bone", hit.bodyRoot), Vector3.one * 6, true);
        var traveler = hit.gameObject.AddComponent<TravelAlongPath>();
        traveler.path = wander;
        traveler.speed = 5;
        traveler.loop = true;
        var events = hit.gameObject.AddComponent<TravelAlongPathEvents>();
        // The events are measured on the landing path.
        events.affectingPath = landing;
        events.events = new[] {
            new TravelAlongPathEvents.TAPEvent { startDistance = 12, transitionDistance = 1, BroadcastMessage = "WhaleDyingPoint" },
            new TravelAlongPathEvents.TAPEvent { startDistance = 19, transitionDistance = 1, BroadcastMessage = "WhaleFallPoint" } };
        hit.pathSwapper = hit.gameObject.AddComponent<BezierPathSwapper>();
        hit.pathSwapper.traveler = traveler;
        hit.pathSwapper.alternativePath = landing;
        hit.pathSwapper.exitNode = 1;
        var fall = Add<WhaleFall>(hit, "Sand");
        var sand = Sound(fall);
        sand.loop = true;
        fall.gameObject.AddComponent<ParticleSystem>();
        var fallClip = fall.fallClip = AudioClip.Create("fall", 100, 1, 100, false);
        hit.fogTinter = Add<BloodyFog>("BloodyFog", V(0, 0, 15));
        hit.fogTinter.weatherManager = Add<WeatherManager>("Weather");
        hit.fogTinter.bloodColor = Color.red;
        hit.fogTinter.player = player.transform;
        hit.audioSource = Sound(Child("Voice", hit).transform);
        hit.soundSampler = hit.gameObject.AddComponent<RandomSound>();
        hit.animator = hit.gameObject.AddComponent<Animator>();
        hit.blood = Add<ParticleSystem>(hit, "Blood");
        var attract = hit.gameObject.AddComponent<WhaleAttrackShark>();
        attract.aspectItem = blood;
        attract.woundItem = wound;
        manager.gameEntities = new[] { hit.gameObject, hit.fogTinter.gameObject, canon.gameObject };
        player.SetActive(true);
        hit.gameObject.SetActive(true);
        // The wander path's first side is 10 units, so z above 12.5 means the whale has passed
        // node 1 at (7,0,10) and is on the side the landing path copies.
        RunUntil(() => hit.transform.position.z > 12.5f, 5f);
        float z = hit.transform.position.z;

        // Hit past the exit node: the whale goes on along the landing path's first curve from where it is.
        Touch(canon);
        Host.Run(0.1f);
        // A hit starts bleeding, parents the harpoon under the body, plays the voice clip once and
        // halves the sampler volume; the whale moves on along the landing path with its bone still
        // a trigger and the blood aspect off.
        Assert.True(hit.blood.isPlaying && harpoon.transform.IsChildOf(hit.bodyRoot));
        Assert.True(hit.audioSource.lastOneShot == hit.audioSource.clip && hit.soundSampler.volumeFactor == 0.5f);
        Assert.True(traveler.path == landing && hit.transform.position.z > z && bone.isTrigger && !blood.Active);

        // When the sand particles appear the whale is dead, the blood aspect is on, the bone is
        // solid, the fall clip has played once and the fog has turned red.
        RunUntil(() => fall.GetComponent<ParticleSystem>().particleCount > 0, 4f);
        Assert.True(hit.animator.GetBool("dead") && blood.Active && !bone.isTrigger);
        Assert.True(sand.lastOneShot == fallClip && RenderSettings.fogColor.r > 0.05f);

        // Restart revives the whale on the wander path, makes the bone a trigger again, keeps the
        // looping sand playing, clears the fog and returns the harpoon to the canon.
        manager.BroadcastRestart();
        Host.Run(0.05f);
        Assert.False(hit.animator.GetBool("dead") || blood.Active || hit.blood.isPlaying);
        Assert.True(traveler.path == wander && bone.isTrigger && sand.isPlaying && RenderSettings.fogColor.r == 0f);
        Assert.Equal(canon.transform, harpoon.transform.parent);

        // A second hit: the harpoon sticks to the blood left on the body, which keeps its parent.
        RunUntil(() => hit.transform.position.z > 12.5f, 5f);
        // Leaving first makes the next touch a new entry into the canon's trigger.
        Leave(0.05f);
        Touch(canon);
        Host.Run(0.1f);
        Assert.True(hit.blood.isPlaying && harpoon.transform.IsChildOf(hit.bodyRoot) && hit.blood.transform.IsChildOf(hit.bodyRoot));
    }

    static NavigationPath Nav(float x)
    {
        var nav = Add<NavigationPath>("Nav");
        // Two control points 3 units apart along x, starting at x.
        nav.controlPoints.Add(Make("NavPoint", V(x, 0, 0)).transform);
        nav.controlPoints.Add(Make("NavPoint", V(x + 3, 0, 0)).transform);
        return nav;
    }

    [Fact]
    public void F5_HarpoonedSubmarineSendsTheSharkHomeFallsAndFinishes()
    {
        Player("harpoon");
        // Records the messages the player receives.
        var probe = player.AddComponent<MessageProbe>();
        NavigationPath home = Nav(30), away = Nav(60);
        var zone = Prop<PlayerTriggerZone>("Zone", V(0, 0, 40));
        var shark = Add<SharkAI>("Shark", V(30, 0, 0));
        shark.sharkAnimator = shark.gameObject.AddComponent<SharkTurnAnimation>();
        shark.sharkAnimator.animator = shark.gameObject.AddComponent<Animator>();
        shark.navArea = home;
        var replacer = Off("NavigationReplacer").AddComponent<NavigationReplacer>();
        replacer.shark = shark;
        // home has no turn limit (-1); away allows 3 turns and is chosen from the trigger zone.
        replacer.areas = new List<NavigatableTimings> {
            new NavigatableTimings { nav = home, maxTurns = -1 },
            new NavigatableTimings { nav = away, maxTurns = 3, triggerZone = zone } };
        Canon(Vector3.zero, V(0, 0, 30));
        var fall = Prop<SubmarineFalling>("Submarine", V(0, 0, 15), 4);
        fall.fallingItemsAnimation = Anim("items");
        fall.fallingSubmarineAnimation = Anim("sink");
        fall.sharkNavigationReplacer = replacer;
        fall.toBeEnabled = new[] { Make("Wreck") };
        fall.toBeDisabled = new[] { Make("Intact") };
        fall.baker = fall.gameObject.AddComponent<MB3_MultiMeshBaker>();
        var baked = Add<MeshRenderer>("Baked");
        fall.baker.objsToMesh.Add(baked.gameObject);
        fall.sound = Sound(fall);
        fall.steamSound = Sound(Make("Steam").transform);
        fall.steamWave = fall.gameObject.AddComponent<ParticleSystem>();
        var pipe = Prop<SubmarineBreakingPipe>("Pipe", V(20, 0, 0));
        pipe.fallingItemsAnimation = Anim("break");
        pipe.steam = Make("PipeSteam");
        pipe.fallingSound = Sound(Make("PipeSound").transform);
        manager.gameEntities = new[] { player };
        player.SetActive(true);
        replacer.gameObject.SetActive(true);
        Host.Run(0.1f);
        // Before anything is touched the wreck, the baked renderer and the pipe steam are all off.
        Assert.False(fall.toBeEnabled[0].activeSelf || baked.enabled || pipe.steam.activeSelf);

        // The pipe plays its sound and its break animation at half speed, and the steam shows 2.1
        // s later.
        Touch(pipe);
        Assert.True(pipe.fallingSound.isPlaying && pipe.fallingItemsAnimation["break"].speed == 0.5f);
        Host.Run(2.1f);
        Assert.True(pipe.steam.activeSelf);

        // Touching the zone sends the shark to the far area within 10 s.
        Touch(zone);
        RunUntil(() => shark.navArea == away, 10f);
        Assert.Same(away, shark.navArea);
        // The harpoon's path from the origin along z crosses the 4-unit submarine box at z 15. 0.8
        // s after the touch the shark is back home and the steam pitch has risen while the fall
        // sound waits.
        Touch(canon);
        Host.Run(0.8f);
        Assert.True(shark.navArea == home && fall.steamSound.pitch > 1.1f && !fall.sound.isPlaying);
        // 2.6 s later the submarine has fallen: wreck and baked mesh on, the intact parts and
        // steam sound off, the sink animation at half speed.
        Host.Run(2.6f);
        Assert.True(fall.sound.isPlaying && fall.steamWave.isPlaying && fall.toBeEnabled[0].activeSelf && baked.enabled);
        Assert.False(fall.toBeDisabled[0].activeSelf || fall.steamSound.gameObject.activeSelf);
        Assert.Equal(0.5f, fall.fallingSubmarineAnimation["sink"].speed);
        // Finish arrives between 14.5 and 15.1 s after that, about 18 s after the shot.
        Host.Run(14.5f, 0.1f);
        Assert.DoesNotContain("Finish", probe.received);
        Host.Run(0.6f, 0.1f);
        Assert.Contains("Finish", probe.received);
    }

    [Fact]
    public void F6_CellDoorOpensWhileThePlayerIsInside()
    {
        Player();
        // A 3-unit box, so the touch point 0.6 short of the centre is well inside it.
        var door = Prop<CellDoor>("Cell", V(0, 0, 10), 3);
        door.door = Child("Door", door).transform;
        door.innerElements = new[] { Child("Prisoner", door) };
        door.audioSource = Sound(door);
        player.SetActive(true);
        Host.Run(0.1f);
        Assert.False(door.innerElements[0].activeSelf);

        // Entering shows the prisoner and plays the sound; the door turns to 60 degrees within 1.1
        // s.
        Touch(door);
        Assert.True(door.innerElements[0].activeSelf && door.audioSource.isPlaying);
        Host.Run(1.1f);
        Assert.Equal(60f, door.door.localEulerAngles.y, 1);
        // After leaving, the prisoner is still shown at 0.9 s, and by 1.1 s the door is shut and
        // the prisoner hidden.
        Leave(0.9f);
        Assert.True(door.innerElements[0].activeSelf);
        Host.Run(0.2f);
        Assert.True(door.door.localEulerAngles.y < 0.1f && !door.innerElements[0].activeSelf);
    }

    // The diver breathes into the microphone and the tank; the bag hangs from a missile by a spring.
    void BagScene(float dettachingLevel)
    {
        Player();
        // A microphone device is present so the breath detector has one to use.
        Host.SetMicrophoneDevices("Mic");
        player.AddComponent<Diver>();
        tank = player.AddComponent<OxygenTank>();
        tank.breathDetector = Add<BreathDetector>(player.transform, "Regulator");
        tank.bubbles = Add<ParticleSystem>(player.transform, "TankBubbles");
        var missile = Add<Rigidbody>("Missile", V(0, 0, 5));
        bag = Add<LiftingBag>(missile, "Bag");
        Box(bag.gameObject, Vector3.one * 6, true);
        bag.bagTransform = Add<MeshRenderer>(bag, "BagMesh").transform;
        var beacon = Add<MeshRenderer>(bag, "Beacon");
        beacon.sharedMaterial = Mat("Beacon");
        Sound(beacon);
        bag.blinkingLight = beacon.gameObject.AddComponent<BlinkingLight>();
        var aim = Add<LiftingBagBubbles>(bag, "BagBubbles");
        aim.blowingPoint = player.transform;
        aim.endPoint = bag.bagTransform;
        aim.bubbles = bag.inflatingBubbles = aim.gameObject.AddComponent<ParticleSystem>();
        bag.bagMaterial = Mat("Bag");
        bag.missileTransform = missile.transform;
        bag.forceGenerator = bag.gameObject.AddComponent<ConstantForce>();
        bag.dettachingLevel = dettachingLevel;
        player.SetActive(true);
        // After 0.3 s the diver, facing +z, stands at z 1.8 in front of the bag centred at z 5,
        // whose 6-unit box reaches down to z 2.
        Host.Run(0.3f);
        player.transform.position = V(0, 0, 1.8f);
    }

    // White noise sounds like breath to the detector: a breath each 0.2 s once it has lasted 0.3 s.
    static void Breathe(float seconds)
    {
        // A fixed seed gives the same noise on every run; values lie in [-0.5, 0.5), 44100 per
        // second, and the host then runs the same span.
        var noise = new System.Random(7);
        var samples = new float[(int)(44100 * seconds)];
        for (int i = 0; i < samples.Length; i++) samples[i] = (float)noise.NextDouble() - 0.5f;
        Host.FeedMicrophone(samples);
        Host.Run(seconds);
    }

    [Fact]
    public void F7_FacingDiverFillsTheLiftingBagThatDropsItsJoint()
    {
        BagScene(0.05f);
        var bubbles = tank.bubbles;
        var joint = bag.missileTransform.GetComponent<SpringJoint>();
        var mesh = bag.bagTransform.GetComponent<Renderer>();
        // Until the diver is there the bag is held by a spring joint on the missile and its mesh
        // is hidden.
        Assert.True(joint != null && !mesh.enabled);

        Host.Run(0.05f);
        // Once in place the bag leaves the missile, its force is on, its mesh shows and the tank's
        // bubbles become the bag's inflating bubbles.
        Assert.True(bag.transform.parent == null && bag.forceGenerator.enabled && mesh.enabled);
        Assert.True(tank.bubbles == bag.inflatingBubbles && bag.inflatingBubbles.startSpeed > 0f);
        Breathe(2f);
        // Two seconds of breath fill the bag, drop the joint and hand the bubbles back to the
        // tank.
        Assert.True(joint == null && bag.Air == 1f && tank.OxygenLevel <= 95f);
        Assert.True(tank.bubbles == bubbles && tank.OxygenIncomeFactor == 0.01f);

        // Restart puts the bag back under the missile at (0,0,5) from wherever it was moved.
        bag.transform.position = V(1, 9, 5);
        manager.BroadcastRestart();
        Assert.True(bag.transform.parent == bag.missileTransform && bag.transform.position == V(0, 0, 5));
    }

    [Fact]
    public void F8_MinisubLightFlickersAndTheTouchKeepsItOnForOnTime()
    {
        Player();
        var interest = Aspect("Fishes");
        var light = Prop<MinisubLight>("Minisub", V(0, 0, 10));
        light.fishes = Add<PAParticleField>("FishField");
        light.fishes.material = Mat("Fish");
        light.fishesInterest = interest;
        light.coneMaterial = Mat("Cone");
        light.audioBuzz = light.gameObject.AddComponent<AudioSource>();
        light.onTime = 5;
        int switchedOn = 0;
        light.OnMinisubLightSwitchedOn.AddListener(() => switchedOn++);
        player.SetActive(true);
        Func<float> cone = () => light.coneMaterial.GetFloat("_ConeStrength");
        // Before the touch the cone flickers above 1.4 within 4.6 s and the fish aspect has size
        // 0.
        Assert.True(Peak(cone, 4.6f) > 1.4f && interest.Aspect.VisualSize == 0f);

        // The touch fires the event once and sets the fish aspect size to 10; 2 s later the cone
        // is steady at 1.5, the fish reflect at 3 and the buzz is at full volume.
        Touch(light);
        Assert.True(switchedOn == 1 && interest.Aspect.VisualSize == 10f);
        Host.Run(2f);
        Assert.True(cone() == 1.5f && light.fishes.material.GetFloat("_Reflective") == 3f && light.audioBuzz.volume == 1f);
        // At 6.5 s, past the 5-second onTime, the aspect is back to 0 and the flicker resumes.
        Host.Run(4.5f);
        Assert.True(interest.Aspect.VisualSize == 0f && Peak(cone, 4.6f) > 1.4f);
    }

    [Fact]
    public void F9_ClueHighlightsUpAndBackWithAChimeOncePerRestart()
    {
        Player();
        var clue = Prop<ClueHighlighter>("Clue", V(0, 0, 10));
        clue.material = Mat("Clue");
        clue.material.SetFloat("_Brightness", 1f);
        clue.targetValue = 3f;
        var chime = Sound(clue);
        manager.gameEntities = new[] { clue.gameObject };
        player.SetActive(true);
        // The peak over 0.3 s of stepping, so a brightness that rises and falls is still caught.
        Func<float> brightness = () => Peak(() => clue.material.GetFloat("_Brightness"), 0.3f);
        Touch(clue);
        Assert.True(chime.isPlaying);
        Assert.Equal(3f, brightness(), 2);
        Leave(1.8f);
        Assert.Equal(1f, clue.material.GetFloat("_Brightness"), 3);

        // A second touch before a restart neither brightens nor chimes; after restart, leaving and
        // touching again highlights once more.
        Touch(clue);
        Assert.True(brightness() == 1f && !chime.isPlaying);
        manager.BroadcastRestart();
        Leave(0.05f);
        Touch(clue);
        Assert.Equal(3f, brightness(), 2);
    }

    [Fact]
    public void F10_SelectedPaperRisesToTheShowingPointAndGoesBack()
    {
        var lifter = Add<PaperLifter>("Desk");
        var letter = Make("Letter", V(-1, 0, 0), lifter.transform);
        var ink = Add<Image>(letter.transform, "Ink");
        ink.gameObject.AddComponent<MaskableColorLerper>().enabledColor = Color.white;
        var click = new EventTrigger.Entry();
        // The click calls OnItemSelected through an EventTrigger entry, as a UI pointer click
        // would.
        click.callback.AddListener(e => lifter.OnItemSelected(letter));
        letter.AddComponent<EventTrigger>().triggers.Add(click);
        lifter.items = new[] { letter };
        lifter.showingPosition = Make("ShowingPoint", V(0, 1, 1)).transform;
        Host.Run(0.1f);
        Assert.False(ink.enabled);

        // Within 1.05 s the letter sits exactly on the showing point with its ink shown, and 0.55
        // s later the ink is white.
        letter.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(null));
        Host.Run(1.05f);
        Assert.True(letter.transform.position == lifter.showingPosition.position && ink.enabled);
        Host.Run(0.55f);
        Assert.Equal(Color.white, ink.color);
        // A second click hides the ink at once, and 1.05 s later the letter is back at its start.
        letter.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(null));
        Assert.False(ink.enabled);
        Host.Run(1.05f);
        Assert.True(letter.transform.position == V(-1, 0, 0));
    }

    [Fact]
    public void LaunchedCanonIgnoresSecondStepUntilRestart()
    {
        Player("harpoon");
        Canon(Vector3.zero, V(0, 0, 20));
        manager.gameEntities = new[] { canon.gameObject };
        player.SetActive(true);
        Touch(canon);
        // After firing and 2.5 s away, a second step neither plays the sound again nor brings the
        // harpoon back from the far end.
        Leave(2.5f);
        Touch(canon);
        Assert.True(!canon.GetComponent<AudioSource>().isPlaying && harpoon.transform.position.z > 18f);

        // Restart rearms the canon and returns the harpoon; leaving before the touch makes it a
        // new entry that fires.
        manager.BroadcastRestart();
        Assert.True(!Fired && harpoon.transform.position.z < 1f);
        Leave(0.05f);
        Touch(canon);
        Assert.True(Fired);
    }

    [Fact]
    public void BagAirIsTheOxygenDrainedWhileAttachedOverTheDetachingLevel()
    {
        BagScene(0.3f);
        Host.Run(0.05f);
        float level = tank.NormalizedOxygenLevel;
        Breathe(0.8f);
        float air = bag.Air;
        Assert.True(air > 0f && air < 1f);
        // With a detaching level of 0.3, Air is the normalised oxygen drained while attached
        // divided by 0.3: a drop of 0.06 gives 0.2.
        Assert.Equal((level - tank.NormalizedOxygenLevel) / 0.3f, air, 3);

        // Turned away from the bag, breathing leaves Air unchanged.
        player.transform.rotation = Quaternion.Euler(0, 180, 0);
        Breathe(0.8f);
        Host.Run(0.2f);
        Assert.True(bag.Air == air && tank.OxygenIncomeFactor == 0.01f);

        player.transform.rotation = Quaternion.identity;
        Host.Run(0.05f);
        level = tank.NormalizedOxygenLevel;
        Breathe(0.8f);
        // Facing it again, Air grows by the new drain divided by 0.3 on top of the earlier value.
        Assert.True(bag.Air > air);
        Assert.Equal(air + (level - tank.NormalizedOxygenLevel) / 0.3f, bag.Air, 3);
    }
}
