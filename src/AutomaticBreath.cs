/*
 * Simulates the player's breathing while automatic mode is on. Pedometer steps raise an exhaustion
 * level, which decays over time, and an oxygen level drains each frame in proportion to
 * exhaustion. When oxygen reaches zero, a coroutine starts an exhale whose length and strength
 * come from curves evaluated at the current exhaustion. Each tick of that exhale refills oxygen
 * and invokes the breath detector's OnBreathDetected, as if a real breath had been heard. The
 * automatic flag is static and shared by every instance; changing it starts or stops the coroutine
 * and disables or enables the detector, and game-manager hidden/visible events scale oxygen use
 * and exhale strength.
 */
using UnityEngine;
using System.Collections;

public class AutomaticBreath : MonoBehaviour {
    public delegate void AutomaticBreathDelegate(bool val);

    public Pedometer pedometer;
    public BreathDetector breather;

    public AnimationCurve exhalationLenghtOverTireness;
    public AnimationCurve exhalationStrenghtOverTireness;
    public float restingFactor;
    public float exhaustionFactor;
    public float oxygenConsumptionFactor;

    private float exhaustion;
    private float oxygen;
    private float lastBreathTime;
    private bool exhaling;
    private float startedExhalingTime;

    private static bool automatic;
    public static AutomaticBreathDelegate OnAutomaticChanged = null;
    public GamepadFacade.ButtonCode SwapButton = GamepadFacade.ButtonCode.Two;

    float externalPlayerExhaleFactor = 1;


    float Exhaustion {
        get { return exhaustion; }
        // Exhaustion is kept in [0.15, 1], so resting never drops oxygen consumption to zero, and
        // the curves are only sampled within that range.
        set { exhaustion = Mathf.Clamp (value, 0.15f, 1); }
    }

    float Oxygen {
        get { return oxygen; }
        set { oxygen = Mathf.Clamp01 (value); }
    }

    public static bool Automatic {
        get { return automatic; }
        set {
            // Only a real change invokes OnAutomaticChanged, so assigning the current value again
            // does not restart any coroutines.
            if (automatic != value) {
                automatic = value;
                if (OnAutomaticChanged != null)
                    OnAutomaticChanged.Invoke (value);
            }
        }
    }

    /// <summary>
    /// Stopping all coroutines first keeps at most one UpdateBreath loop on this component. Without
    /// a breather nothing starts, because the loop reads breather.frequency.
    /// </summary>
    private void EnableAutomaticBreather (bool automatic)
    {
        StopAllCoroutines ();
        if (automatic && breather != null) {
            StartCoroutine (UpdateBreath ());
        }
        if (breather != null) {
            breather.enabled = !automatic;
        }
    }

    void OnEnable ()
    {
        // The handler is subscribed before syncing to the current static state, so a later toggle
        // made through any instance also reaches this one.
        OnAutomaticChanged += EnableAutomaticBreather;            
        EnableAutomaticBreather (automatic);
        if (pedometer != null) {
            pedometer.OnStep += DoExercise;
        }
        lastBreathTime = Time.time;

        if (GameManager.Instance != null) {
            GameManager.Instance.OnPlayerIsHidden += HoldBreath;
            GameManager.Instance.OnPlayerIsVisible += NormalBreath;
        }
    }

    void OnDisable ()
    {
        OnAutomaticChanged -= EnableAutomaticBreather;
        if (pedometer != null) {
            pedometer.OnStep -= DoExercise;
        }
        if (GameManager.Instance != null) {
            GameManager.Instance.OnPlayerIsHidden -= HoldBreath;
            GameManager.Instance.OnPlayerIsVisible -= NormalBreath;
        }
    }

    void Start ()
    {
        EnableAutomaticBreather(automatic);
    }

    void Restart ()
    {
        NormalBreath ();
    }

    IEnumerator UpdateBreath ()
    {
        // The loop ends on its own once Automatic turns false; EnableAutomaticBreather also stops
        // it through StopAllCoroutines.
        while (Automatic) {

            // An exhale ends once it has lasted longer than the length curve gives for the current
            // exhaustion.
            if (exhaling && Time.time - startedExhalingTime > exhalationLenghtOverTireness.Evaluate (Exhaustion)) {
                exhaling = false;
                lastBreathTime = Time.time;                        
            }

            if (exhaling) {
                // While exhaling, every tick refills oxygen to 1 and reports a breath. For
                // example, a strength curve value of 0.5 while hidden (factor 0.3) reports 0.15.
                FakeExhale (exhalationStrenghtOverTireness.Evaluate (Exhaustion) * externalPlayerExhaleFactor);
            }

            // The exact zero check works because the Oxygen setter clamps a drained value to 0.
            if (!exhaling && oxygen == 0) {
                                
                exhaling = true;
                startedExhalingTime = Time.time;

            }
          
            // Ticks at the detector's own sampling interval, so fake breaths arrive at the rate
            // real ones would be checked.
            yield return new WaitForSeconds (breather.frequency);
        }

    }

    void Update(){
        // Toggling goes through the static property, so every instance reacts to it.
        if (GamepadFacade.GetDown (SwapButton)) {
            Automatic = !Automatic;
        }         
        Exhaustion -= Time.deltaTime * restingFactor;
        
        if (!exhaling) {
            // Oxygen only drains between exhales. With exhaustion 0.5, factor 1 and a consumption
            // factor of 0.2, it drains 0.1 per second, taking about 10 seconds from full to empty.
            Oxygen -= Time.deltaTime * Exhaustion * oxygenConsumptionFactor * externalPlayerExhaleFactor;
        }
    }

    void FakeExhale(float strenght){
        Oxygen = 1;
        if (breather != null && breather.OnBreathDetected != null)
            breather.OnBreathDetected.Invoke (strenght, strenght);
    }

    public void HoldBreath(){
        // 0.3 slows oxygen use and weakens fake exhales while hidden; ExtremeBreath's 4 quadruples
        // both.
        externalPlayerExhaleFactor = 0.3f;
    }

    public void NormalBreath(){
        externalPlayerExhaleFactor = 1;
    }


    public void ExtremeBreath(){        
        externalPlayerExhaleFactor = 4;
    }

    void DoExercise(PeakInformation step){        
        // Each step adds its strength times exhaustionFactor, and the setter caps the total at 1.
        Exhaustion += step.strenght * exhaustionFactor;
    }

    /// <summary>
    /// Applies the same decay that Update already applies every frame.
    /// </summary>
    void Rest(){
        Exhaustion -= Time.deltaTime * restingFactor;
    }
}
