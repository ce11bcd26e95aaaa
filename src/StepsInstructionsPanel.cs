/*
 * Walking tutorial panel: while it is active each pedometer step advances walkProgressBar by one
 * eighth, and a full bar or turning walking off through ToggleWalk finishes the panel. The walk
 * button label comes from textProvider by key, and stepnoise runs only while the panel is prepared
 * for showing.
 */
using UnityEngine;
using TMPro;

public class StepsInstructionsPanel : InstructionsPanel {

    public Pedometer pedometer;

    public ProgressUpdater walkProgressBar;

    public StepNoise stepnoise;

    public TextMeshProUGUI walkMessage;
    public TranslationProvider textProvider;
    public string walkONMessageKey = "walk_ON";
    public string walkOFFMessageKey = "walk_OFF";

    public void ToggleWalk() {

        if (panelActive) {

            // The flag is static, so the toggle affects detection beyond this panel.
            Pedometer.MasterEnableDetection = !Pedometer.MasterEnableDetection;

            UpdateWalkButton(Pedometer.MasterEnableDetection);

            if (!Pedometer.MasterEnableDetection) {
                OnPanelFinished.Invoke(this);
            }
        }

    }


    void UpdateWalkButton(bool walkEnabled) {

        walkMessage.text = textProvider[walkEnabled ? walkONMessageKey : walkOFFMessageKey];

    }

    protected override void OnEnable() {

        base.OnEnable();

        Pedometer.MasterEnableDetection = true;
        UpdateWalkButton(Pedometer.MasterEnableDetection);

        stepnoise.enabled = false;

        pedometer.OnStep += StepDetected;

        walkProgressBar.OnProgressCompeted += OnWalkCompleted;

    }

    protected override void OnDisable() {

        base.OnDisable();

        pedometer.OnStep -= StepDetected;

        walkProgressBar.OnProgressCompeted -= OnWalkCompleted;

    }

    public override void PrepareShowPanel(bool prepare) {

        base.PrepareShowPanel(prepare);

        if (prepare) {

            walkProgressBar.Progress = 0.0f;

        }

        stepnoise.enabled = prepare;

    }

    void Update () {

        if (panelActive) {
            
        }

    }

    void StepDetected(PeakInformation step) {

        if (!panelActive) {

            return;

        }

        // Progress snaps to the nearest eighth before adding one, so decay between steps is
        // dropped; for example 0.3 becomes round(2.4) = 2, then 3/8 = 0.375.
        walkProgressBar.Progress = (Mathf.RoundToInt(walkProgressBar.Progress * 8.0f) + 1)/8.0f;

    }

    void OnWalkCompleted() {

        if (!panelActive) {

            return;

        }

        OnPanelFinished.Invoke(this);

    }

}
