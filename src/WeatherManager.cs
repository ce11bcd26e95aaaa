/*
 * Drives the scene's weather and wind from two values between 0 and 1. Setting Weather blends fog
 * color from darkFog to clearFog and thins the fog as the value rises. It pushes the results to
 * global shader variables, the listed cameras, the water material and, outside play mode,
 * reflection probes. Setting Wind turns windDirection and strength into a 2D vector sent to every
 * WindEffect and to shaders. With enableHeightLight on, the main camera's height sets Weather each
 * frame.
 */
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    [Header("Items")]
    public Material waterSurface;
    public Camera[] cameras;
    public WindEffect[] windItems;

    [Header("Fog")]
    public Color darkFog;
    public Color clearFog;
    [Range(0.01f, 0.2f)]
    public float MaxFog = 0.09f;

    [Header("Height Light")]
    public bool enableHeightLight;
    public Vector2 heightWeatherShallow;
    public Vector2 heightWeatherDeep;

    //Public Members
    [HideInInspector]
    public float windDirection; //Wind direction angle in radians
    public Color actualFogColor;

    public float Wind
    {
        get { return wind; }
        set
        {
            // Clamped to 0..1 and applied every time, even when unchanged.
            wind = Mathf.Clamp01(value);
            UpdateWind(wind);
        }
    }
    public float Weather
    {
        get { return weather; }
        set
        {
            // Skips the update when the raw value equals the stored one; out-of-range values are
            // clamped before storing.
            if (weather != value)
            {
                weather = Mathf.Clamp01(value);
                UpdateWeather(weather);
            }
        }
    }

    //Private Members
    [SerializeField]
    private float wind;
    [SerializeField]
    private float weather;

    // Use this for initialization
    void Awake()
    {
        // Collects every WindEffect in the scene, replacing any assigned in the inspector.
        windItems = FindObjectsOfType<WindEffect>();
    }

    void Start()
    {
        // Applies the serialized starting values once.
        UpdateWeather(weather);
        UpdateWind(wind);
    }

    // Update is called once per frame
    void Update()
    {
        if (enableHeightLight)
            Weather = WeatherAtHeight(Camera.main.transform.position.y);
    }

    float WeatherAtHeight(float height)
    {
        // The x parts of heightWeatherShallow and heightWeatherDeep are heights and the y parts
        // are the weather values at those heights.
        float value01 = MathUtilities.TranslateValueUsingRange(height, heightWeatherShallow.x, heightWeatherDeep.x, 0, 1);
        // A value01 of 0.5 with y values 1 and 0.2 returns 0.6.
        return Mathf.Lerp(heightWeatherShallow.y, heightWeatherDeep.y, value01);
    }

    // Apply the new wind to the world
    public void UpdateWind(float wind)
    {
        //Wind parameters
        float strength = wind;
        // A direction of 0 points along +x; strength 0.5 there gives (0.5, 0).
        var wind01 = new Vector2(Mathf.Cos(windDirection), Mathf.Sin(windDirection)) * strength;

        //Update elements wind factor
        foreach (var item in windItems)
        {
            item.Wind = wind01;
        }

        // Pass the wind factor to all shaders
        Shader.SetGlobalVector("_Wind", new Vector4(wind01.x, wind01.y));
        if (waterSurface != null) waterSurface.SetVector("_Wind", new Vector4(wind01.x, wind01.y));

    }

    //Change weather from light to heavy
    public void UpdateWeather(float weather)
    {
        float weatherInverted = 1 - weather;

        //Apply weather settings to all shaders
        Shader.SetGlobalFloat("_Weather", weather);

        //Fog
        actualFogColor = Color.Lerp(darkFog, clearFog, weather);
        RenderSettings.fogColor = actualFogColor;
        // Weather 0.25 with MaxFog 0.09 gives a density of 0.0675.
        RenderSettings.fogDensity = MaxFog * weatherInverted;
        Shader.SetGlobalFloat("_FogDistance", RenderSettings.fogDensity);

        //Background color for items with alpha(only visible in editor)
        foreach (Camera cam in cameras)
        {
            cam.backgroundColor = RenderSettings.fogColor;
        }

        // Probes are recolored only outside play mode; with height light on, each probe uses the
        // fog color at its own height.
        if (!Application.isPlaying)
        {
            ReflectionProbe[] rps = FindObjectsOfType<ReflectionProbe>();
            foreach (ReflectionProbe rp in rps)
            {
                if (enableHeightLight)
                {
                    rp.backgroundColor = Color.Lerp(darkFog, clearFog, WeatherAtHeight(rp.transform.position.y));
                }
                else
                {
                    rp.backgroundColor = actualFogColor;
                }
            }
        }

        //surface
        if (waterSurface != null)
        {
            // Darkness runs from 23 at weather 0 to 3 at weather 1; diffuse runs from 1 to 1.4.
            waterSurface.SetFloat("_darkness", weatherInverted * 20 + 3);
            waterSurface.SetFloat("_diffuse", weather * .4f + 1);
        }

    }
}
