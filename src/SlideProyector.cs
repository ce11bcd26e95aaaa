/*
 * Fades a spotlight and a background image together with DOTween, between the color and intensity
 * captured in Start and black with zero intensity. Switch starts both tweens over the same
 * duration and plays the sound only when turning on.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
public class SlideProyector : MonoBehaviour
{
    [SerializeField]
    private Image backgroundImage;

    private Light spotlight;

    private AudioSource sound;

    private Color lightColor;
    private float lightIntensity;

    private void Start()
    {
        spotlight = GetComponent<Light>();
        sound = GetComponent<AudioSource>();

        lightIntensity = spotlight.intensity;
        lightColor = spotlight.color;

        // The image starts in the light's color, matching the on state.
        backgroundImage.color = lightColor;
    }

    public void Switch(bool turnOn, float duration)
    {
        DOTween.To(() => backgroundImage.color,
                    x => backgroundImage.color = x,
                    turnOn ? lightColor : Color.black,
                    duration);

        DOTween.To(() => spotlight.intensity,
                    x => spotlight.intensity = x,
                    turnOn ? lightIntensity : 0f,
                    duration);

        if (turnOn)
        {
            sound.Play();
        }
    }

}
