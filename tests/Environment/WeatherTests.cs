/*
 * Checks that weather, wind, blood tint, ocean riding, height-driven volume, mixer snapshot
 * blending, random ambient sounds and particle LOD selection reach their outputs. The
 * EnvironmentTest base supplies vector comparison, a tagged main camera, inactive objects and
 * private-field setting for every environment test class. WeatherTests builds its managers through
 * a helper that fixes dark fog to black and clear fog to white, so fog colours can be checked as
 * plain grey levels.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// Helpers: inactive objects (so Awake sees the inspector fields), a main camera, private fields.
public abstract class EnvironmentTest : EngineTest
{
    /// <summary>
    /// Passes when the two points are closer than eps; the message shows both vectors.
    /// </summary>
    protected static void Near(Vector3 e, Vector3 a, float eps = 1e-3f) { Assert.True(Vector3.Distance(e, a) < eps, e + " != " + a); }
    protected static Camera MainCamera(Vector3 p) { var c = Make("Camera", p).AddComponent<Camera>(); c.tag = "MainCamera"; return c; }
    protected static GameObject Off(string name) { var go = Make(name); go.SetActive(false); return go; }
    /// <summary>
    /// Only non-public instance fields declared on the runtime type are found. An unknown name
    /// makes GetField return null, so SetValue throws.
    /// </summary>
    protected static void SetField(object o, string name, object value) { o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value); }
}

public class WeatherTests : EnvironmentTest
{
    /// <summary>
    /// With dark fog black and clear fog white, the fog colour is expected to equal the weather
    /// value as grey, so 0.25 gives (0.25,0.25,0.25).
    /// </summary>
    private WeatherManager Weather(Camera cam)
    {
        var weather = Add<WeatherManager>("Weather");
        weather.cameras = new[] { cam }; weather.darkFog = Color.black; weather.clearFog = Color.white;
        return weather;
    }

    [Fact]
    public void H1_WeatherSetsFogWindShadersCamerasAndWindEffectsAndBloodTintsTheFog()
    {
        var cam = MainCamera(new Vector3(0, -10, 0));
        var zone = Make("Zone").AddComponent<WindZone>();
        var zoneEffect = zone.gameObject.AddComponent<WindEffectZone>();
        var field = Make("Field").AddComponent<PAParticleField>();
        field.gameObject.AddComponent<WindEffectPF>();
        var weather = Weather(cam);
        Host.Step();
        weather.Wind = 0.5f;
        Host.Step();
        Assert.Equal(new Vector4(0.5f, 0, 0, 0), Shader.GetGlobalVector("_Wind"));
        // For wind 0.5, windMain is expected at 0.25 times WindDynamicFactor, while the particle
        // force is (0.5,0,0) times that factor.
        Assert.Equal(0.25f * zoneEffect.WindDynamicFactor, zone.windMain, 4);
        Near(new Vector3(0.5f, 0, 0) * zoneEffect.WindDynamicFactor, field.force);

        weather.Weather = 0.25f;
        Assert.Equal(0.25f, Shader.GetGlobalFloat("_Weather"));
        Assert.True(RenderSettings.fogColor == new Color(0.25f, 0.25f, 0.25f, 1) && cam.backgroundColor == RenderSettings.fogColor);
        weather.enableHeightLight = true;
        weather.heightWeatherShallow = new Vector2(0, 1); weather.heightWeatherDeep = new Vector2(-20, 0);
        Host.Step();
        // Read each vector as height then weather. The camera at y -10 lies midway between -20 and
        // 0, so weather is expected midway between 0 and 1.
        Assert.Equal(0.5f, weather.Weather, 4);

        var blood = Add<BloodyFog>("Blood", new Vector3(0, -10, 5));
        blood.weatherManager = weather; blood.player = cam.transform;
        blood.bloodColor = Color.red; blood.bleedingSpeed = 3f;
        blood.Bleed = true;
        // Two seconds of bleeding at speed 3 should push the fog towards red, and the camera
        // background should follow the fog.
        Host.Run(2f);
        Color fog = RenderSettings.fogColor;
        Assert.True(fog.r > 0.8f && fog.g < 0.2f && fog == cam.backgroundColor, fog.ToString());
        // Restart is sent as a message and is expected to put back the manager's current fog
        // colour.
        blood.SendMessage("Restart");
        Host.Step();
        Assert.Equal(weather.actualFogColor, RenderSettings.fogColor);
    }

    [Fact]
    public void WeatherIsAppliedOnlyWhenItChanges()
    {
        var weather = Weather(MainCamera(Vector3.zero));
        weather.Weather = 1f;
        RenderSettings.fogColor = Color.red;
        // Setting the same value again does not rewrite the fog, so the red set in between
        // survives. The new value 0 then applies black fog.
        weather.Weather = 1f;
        Assert.Equal(Color.red, RenderSettings.fogColor);
        weather.Weather = 0f;
        Assert.Equal(Color.black, RenderSettings.fogColor);
    }

    [Fact]
    public void H2_OceanRotatorRidesTiltsAndSetsGravityAndHeightSetsVolume()
    {
        MainCamera(Vector3.zero);
        var ocean = Add<Ocean>("Ocean");
        ocean.waveHeight = 2f; ocean.transform.rotation = Quaternion.Euler(10, 0, 0);
        var rotator = Add<OceanRotator>("Sub", new Vector3(3, 0, 7));
        rotator.ypos = 1f; rotator.backgroundCamera = Make("Background").transform;
        Host.Run(0.5f);
        Transform sub = rotator.transform;
        Assert.Equal(1f - ocean.GetWaterHeightAtLocation2(259, 263), sub.position.y, 3);
        Assert.True(Quaternion.Angle(Quaternion.identity, sub.localRotation) > 1f);
        // While the rotator is enabled, gravity points along the ocean's down at 9.8. Disabling it
        // restores plain down at once.
        Near(-ocean.transform.up * 9.8f, Physics.gravity);
        rotator.enabled = false;
        Near(Vector3.down * 9.8f, Physics.gravity);

        var sound = sub.gameObject.AddComponent<OceanHeightSound>();
        sound.audioSource = sub.gameObject.AddComponent<AudioSource>(); sound.ocean = ocean;
        sound.heightRange = new Vector2(0, 10); sound.volumeRange = new Vector2(0.2f, 1f);
        ocean.transform.position = new Vector3(0, 5, 0);
        Host.Step();
        // The ocean raised to y 5 sits at the middle of heightRange 0 to 10. That gives the middle
        // of volumeRange: 0.2 + 0.5×0.8 = 0.6.
        Assert.Equal(0.6f, sound.audioSource.volume, 4);
    }

    [Fact]
    public void H3_DistanceToFocusBlendsSnapshotsAndHidingDucks()
    {
        var mixer = new AudioMixer();
        var audio = Off("Background").AddComponent<AudioBackgroundAttenuation>();
        audio.focusSource = Make("Focus").transform;
        audio.listener = Make("Listener", new Vector3(0, 0, 5)).transform;
        audio.backgroundAttenuation = AnimationCurve.Linear(0, 0, 10, 1); audio.audioMixer = mixer;
        audio.defaultSnapshot = new AudioMixerSnapshot(mixer, "Default"); audio.focusSnapshot = new AudioMixerSnapshot(mixer, "Focus");
        audio.duckFilter = audio.gameObject.AddComponent<AudioLowPassFilter>();
        audio.duckFilter.enabled = false;
        audio.gameObject.SetActive(true);
        Host.Run(0.6f);
        // The listener is 5 from the focus. The linear curve (0,0) to (10,1) gives 0.5, so the
        // default and focus snapshots get 0.5 each.
        Assert.Equal(new[] { audio.defaultSnapshot, audio.focusSnapshot }, mixer.transitionSnapshots);
        Assert.Equal(new[] { 0.5f, 0.5f }, mixer.transitionWeights);
        audio.listener.position = new Vector3(0, 0, 20);
        Host.Run(0.5f);
        // At 20 away the curve holds its last value 1, so the default snapshot takes weight 1 and
        // focus 0.
        Assert.Equal(new[] { 1f, 0f }, mixer.transitionWeights);

        audio.BroadcastMessage("PlayerHidden");
        // Hiding turns the low-pass duck filter on, and becoming visible turns it off.
        Assert.True(audio.duckFilter.enabled);
        audio.BroadcastMessage("PlayerVisible");
        Assert.False(audio.duckFilter.enabled);
    }

    [Fact]
    public void RandomSoundsPauseFromMinDelayUpToMaxDelaySeconds()
    {
        // A fixed seed makes the random delays and volumes repeat from run to run.
        UnityEngine.Random.InitState(1);
        var ambient = Off("Ambient");
        var sound = ambient.AddComponent<RandomSound>();
        sound.clips = new List<AudioClip> { AudioClip.Create("Bubbles", 1, 1, 100, false) }; // 0.01 s, so a clip waits 1.01 s
        sound.minPitch = sound.maxPitch = 1; sound.minVolume = 0; sound.maxDelay = 2;
        ambient.SetActive(true);
        var source = ambient.GetComponent<AudioSource>();
        var gaps = new List<float>();
        float last = 0, volume = -1;
        for (int i = 0; i < 60 * 40; i++)
        {
            Host.Step(1f / 60f);
            // minVolume 0 lets each play pick a new random volume, so a change in volume marks a
            // new play. The first change only sets the start time.
            if (source.volume == volume) continue;
            if (volume >= 0) gaps.Add(Time.time - last);
            volume = source.volume; last = Time.time;
        }
        // Over 2400 frames of 1/60 s (40 s), the longest gap between plays is expected near 3 s.
        Assert.InRange(System.Linq.Enumerable.Max(gaps), 2.9f, 3.1f);
    }

    [Fact]
    public void H4_OnlyTheLodSuitedToTheCameraDistanceIsActive()
    {
        var cam = MainCamera(new Vector3(0, 0, 15));
        var group = Off("Field").AddComponent<ParticleFieldLODGroup>();
        group.lodLevels = new List<ParticleFieldLOD>();
        foreach (float d in new[] { 30f, 0f, 10f })
            group.lodLevels.Add(new ParticleFieldLOD { particleField = Make("Lod", default(Vector3), group.transform).AddComponent<PAParticleField>(), closestDistance = d });
        group.gameObject.SetActive(true);
        Host.Step();
        Assert.Equal(new[] { false, true, false }, group.lodLevels.ConvertAll(l => l.particleField.gameObject.activeSelf));
        cam.transform.position = new Vector3(0, 0, 40);
        Host.Step();
        Assert.Equal(new[] { false, false, true }, group.lodLevels.ConvertAll(l => l.particleField.gameObject.activeSelf));
    }
}
