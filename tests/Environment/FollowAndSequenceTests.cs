/*
 * Drives camera, follower, helmet, Geiger needle, arm model, texture sequence, slide projector and
 * blinking light components through the test host, then checks what each one writes after
 * simulated time. Each test builds objects with the shared helpers and sets their inspector
 * fields. It then advances frames with Host.Run or Host.Step before asserting. Output sent to
 * shader globals is read back through the Shader class, just like output on transforms and
 * materials.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FollowAndSequenceTests : EnvironmentTest
{
    [Fact]
    public void H5_CameraAndFollowHelpers()
    {
        var cam = MainCamera(new Vector3(1, 2, 3));
        var background = Make("Background").AddComponent<Camera>();
        background.targetTexture = new RenderTexture(64, 64, 16);
        // The quad and the attach component both read the background camera. That camera gets a 64
        // by 64 render texture, so attach.mat can be expected to hold that same texture.
        var quad = Add<BackgroundQuad>("Quad");
        quad.backgroundCamera = background;
        var attach = Add<AttachCameraTexture>("Attach");
        attach.cam = background; attach.mat = new Material(Shader.Find("Unlit"));
        var follow = Add<FollowTransform>("Follow");
        // The target sits at (1,2,3) with identity rotation. The expected (1,3,5) is the target
        // plus offsetHeight 1 on y and offsetFront 2 on z.
        follow.target = cam.transform; follow.offsetFront = 2f; follow.offsetHeight = 1f;
        var smooth = Add<SmoothFollow>("Smooth");
        smooth.target = cam.transform;
        var head = Make("Head");
        head.transform.rotation = Quaternion.Euler(40, 30, 0);
        // The helmet is a child of a head pitched 40 degrees and yawed 30. The check expects the
        // yaw kept and the pitch brought down to 10.
        var helmet = Make("Helmet", default(Vector3), head.transform).AddComponent<Helmet>();
        Add<PlayerPosUpdater>("Player", new Vector3(4, 5, 6));
        var geiger = Add<GeigerNeedle>("Needle");
        geiger.maxRotation = 90f; geiger.maxDistance = 10f;
        geiger.origin = Make("Origin").transform; geiger.target = Make("Source", new Vector3(0, 0, 5)).transform;
        var parked = Add<GeigerNeedle>("NeedleWithoutTarget");
        // This needle gets no origin or target. Its angle is expected to rest at minRotation 20.
        parked.minRotation = 20f;
        Add<GvrArmModel>("ArmModel");
        var arm = Add<DiverArmModel>("Arm");
        // The pose is set before running, and the arm's local position is expected to equal it.
        Host.SetGvrArmPose(new Vector3(1.2f, 1.7f, 3.4f), Quaternion.identity);
        Host.Run(3f);

        Assert.Equal(1535.75f, quad.transform.localScale.y, 1);
        Assert.Equal(77.9f, background.fieldOfView, 1);
        Assert.Same(background.targetTexture, attach.mat.mainTexture);
        Near(new Vector3(1, 3, 5), follow.transform.position);
        // SmoothFollow is compared with a 0.01 tolerance, ten times the default that Near uses.
        Near(new Vector3(1, 5, 0), smooth.transform.position, 0.01f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(10, 30, 0), helmet.transform.rotation) < 0.1f);
        Assert.Equal(new Vector4(4, 5, 6, 0), Shader.GetGlobalVector("_PlayerPos"));
        Assert.Equal(56.25f, geiger.transform.localEulerAngles.y, 3);
        Assert.True(parked.transform.localEulerAngles.y == 20f && parked == null);
        Near(new Vector3(1.2f, 1.7f, 3.4f), arm.transform.localPosition);
        // After a new pose and a single step, the world position is checked rather than the local
        // one.
        Host.SetGvrArmPose(new Vector3(1, 2, 3.1f), Quaternion.identity);
        Host.Step();
        Near(new Vector3(1, 2, 3.37f), arm.transform.position);
    }

    /// <summary>
    /// Builds 4 by 4 textures named from the arguments, so frames can be told apart by name or by
    /// reference.
    /// </summary>
    private static Texture[] Frames(params string[] names) { return System.Array.ConvertAll(names, n => (Texture)new Texture2D(4, 4) { name = n }); }

    [Fact]
    public void H6_SequencesAndLights()
    {
        var light = Add<Light>("Caustics");
        var anim = light.gameObject.AddComponent<AnimSequence>();
        // The cookie names are not in numeric order. After 0.85 s at rate 2, the cookie is
        // expected to be the one named c_2.
        anim.textures = new System.Collections.Generic.List<Texture>(Frames("c_10", "c_2", "c_1"));
        anim.rate = 2f;
        var sequence = Add<MaterialTextureSequence>("Sequence");
        sequence.frames = Frames("m_0", "m_1", "m_2"); sequence.fps = 4f;
        sequence.mat = new Material(Shader.Find("Water")); sequence.textureVariable = "_Caustics";
        var projector = Add<ProjectorImageSequence>("Projector");
        projector.frames = sequence.frames; projector.fps = 4f;
        // Both sequences run at 4 fps over three frames. At 0.35 s they are 1.4 frames in,
        // matching frame 1 on the projector. At 0.85 s they are 3.4 frames in, matching frame 0
        // once the count of three wraps.
        Host.Run(0.35f);
        Assert.Same(sequence.frames[1], Shader.GetGlobalTexture("_ShadowTex"));
        Host.Run(0.5f);
        Assert.Same(sequence.frames[0], sequence.mat.GetTexture("_Caustics"));
        Assert.Equal("c_2", light.cookie.name);
        Assert.Equal(10.2f, light.transform.position.x, 3);

        var spot = Add<Light>("Slide");
        spot.intensity = 2f; spot.color = Color.yellow;
        var sound = spot.gameObject.AddComponent<AudioSource>();
        sound.clip = AudioClip.Create("Click", 44100, 1, 44100, false);
        var slides = spot.gameObject.AddComponent<SlideProyector>();
        var image = Add<Image>("Image");
        SetField(slides, "backgroundImage", image);
        Host.Step();
        // Switching off over 0.5 s is checked after 0.6 s: the light should be at 0, the image
        // black and the click stopped.
        slides.Switch(false, 0.5f);
        Host.Run(0.6f);
        Assert.True(spot.intensity == 0f && image.color == Color.black && !sound.isPlaying);
        slides.Switch(true, 0.5f);
        Host.Run(0.6f);
        // Switching back on should restore the earlier intensity 2, colour the image with the
        // light's yellow and play the clip.
        Assert.True(spot.intensity == 2f && image.color == Color.yellow && sound.isPlaying);

        var beacon = Make("Beacon");
        var tint = new Material(Shader.Find("Particles"));
        tint.SetColor("_TintColor", new Color(1, 0, 0, 0.5f));
        beacon.AddComponent<MeshRenderer>().sharedMaterial = tint;
        beacon.AddComponent<AudioSource>().clip = sound.clip;
        var blinking = beacon.AddComponent<BlinkingLight>();
        blinking.beepingTime = 0.5f;
        // With beepingTime 0.5, the tint alpha is expected above 0.8 just past half a second, with
        // the beep playing.
        blinking.Blink(true);
        Host.Run(0.55f);
        Assert.True(tint.GetColor("_TintColor").a > 0.8f && beacon.GetComponent<AudioSource>().isPlaying);
        blinking.Blink(false);
        Host.Run(0.2f);
        // Blink(false) keeps the red of the tint and takes only the alpha to 0.
        Assert.Equal(new Color(1, 0, 0, 0), tint.GetColor("_TintColor"));
    }
}
