/*
 * Calibrates step detection by recording pedometer steps in three phases in turn: normal, stealth
 * and run. StartCalibration gives the pedometer a detector built from the default ranges, creates
 * one list per phase and subscribes DetectStep to OnStep. Each incoming step is added to the list
 * of the current phase, and a full list moves the state on to the next phase. Filling the run list
 * calls StopCalibration, which averages the recorded peak data, resets the state to none and
 * unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

public class Calibrator : MonoBehaviour {

	public enum CalibrationState {
		CalibrationStateNone,
		CalibrationStateStepNormal,
		CalibrationStateStepStealth,
		CalibrationStateStepRun
	}

	public CalibrationState currentCalibrationStep;

	public Pedometer pedometer;
	public BreathDetector breathDetector;

	float[] peakRangeDefault = {0.3f, 10.0f};
	float[] timeRangeDefault = {0.2f, 0.8f};
	float hollowFactorDefault = 0.4f;

	public int requiredSteps = 10;
	
	/// <summary>
	/// Index 0 holds normal steps, 1 stealth steps and 2 run steps; every slot is null until
	/// StartCalibration runs with a pedometer.
	/// </summary>
	public List<PeakInformation>[] detectedSteps = new List<PeakInformation>[3];

	public void StartCalibration()
	{
		if (pedometer != null) {
			pedometer.peakDetector = new AccelerationPeakDetector (timeRangeDefault, peakRangeDefault, hollowFactorDefault);
			
			// DetectStep compares against the capacity set here, so each phase ends after
			// requiredSteps steps.
			detectedSteps[0] = new List<PeakInformation>(requiredSteps);
			detectedSteps[1] = new List<PeakInformation>(requiredSteps);
			detectedSteps[2] = new List<PeakInformation>(requiredSteps);
			// Removing before adding means a repeated StartCalibration cannot subscribe DetectStep
			// twice, which would record each step twice.
			pedometer.OnStep -= DetectStep;
			pedometer.OnStep += DetectStep;

			currentCalibrationStep = CalibrationState.CalibrationStateStepNormal;
		}
	}

	public void StopCalibration ()
	{
		ComputeStepThresolds();

		currentCalibrationStep = CalibrationState.CalibrationStateNone;

		if (pedometer != null) {
			pedometer.OnStep -= DetectStep;
		}
	}

	void DetectStep(PeakInformation step)
	{
		// In the none state steps are ignored, so steps that arrive before StartCalibration or
		// after StopCalibration are dropped.
		switch (currentCalibrationStep) {
			case CalibrationState.CalibrationStateStepNormal:
				detectedSteps[0].Add(step);
				// With requiredSteps = 10, the tenth normal step switches to stealth, so the next
				// step goes into list 1.
				if (detectedSteps[0].Capacity == detectedSteps[0].Count) {
					currentCalibrationStep = CalibrationState.CalibrationStateStepStealth;
				}
				break;
			case CalibrationState.CalibrationStateStepStealth:
				detectedSteps[1].Add(step);
				if (detectedSteps[1].Capacity == detectedSteps[1].Count) {
					currentCalibrationStep = CalibrationState.CalibrationStateStepRun;
				}
				break;
			case CalibrationState.CalibrationStateStepRun:
				detectedSteps[2].Add(step);
				if (detectedSteps[2].Capacity == detectedSteps[2].Count) {
					// Ends the session from inside the OnStep callback, which also removes this
					// handler.
					StopCalibration();
				}
				break;
		}
	}

	void ComputeStepThresolds()
	{
		// Lists exist only after StartCalibration ran with a pedometer, so stopping without one
		// does nothing here; nor does stopping before the stealth and run phases hold a step.
		if (detectedSteps[0] == null || detectedSteps[1].Count == 0 || detectedSteps[2].Count == 0) {
			return;
		}

		float averageStrenghtStealth = 0.0f;
		float averageDurationStealth = 0.0f;
		// Stealth computed with data 1..N (avoiding calibration step)
		detectedSteps[1].GetRange(1, detectedSteps[1].Count - 1).ForEach(
			delegate(PeakInformation pi) {
				// Dividing inside the loop by Count - 1 gives the mean of the skipped range; with
				// 10 steps each of the 9 remaining adds strength/9.
				averageStrenghtStealth += pi.strenght / (detectedSteps[1].Count - 1);
			});
		detectedSteps[1].GetRange(1, detectedSteps[1].Count - 1).ForEach(
			delegate(PeakInformation pi) {
				averageDurationStealth += pi.duration / (detectedSteps[1].Count - 1);
			});

		float averageStrenghtRun = 0.0f;
		float averageDurationRun = 0.0f;
		detectedSteps[2].GetRange(1, detectedSteps[2].Count - 1).ForEach(
			delegate(PeakInformation pi) {
				averageStrenghtRun += pi.strenght / (detectedSteps[2].Count - 1);
			});
		detectedSteps[2].GetRange(1, detectedSteps[2].Count - 1).ForEach(
			delegate(PeakInformation pi) {
				averageDurationRun += pi.duration / (detectedSteps[2].Count - 1);
			});
		
		// Hollow factor thresold computation including all the data
		float averageHollowFactor = 0.0f;
		// Each phase adds its own mean and the sum is then divided by 3, so every phase weighs the
		// same whatever its count: phase means of 0.3, 0.4 and 0.5 give 0.4.
		detectedSteps[0].ForEach(
			delegate(PeakInformation pi) {
				averageHollowFactor += pi.hollowFactor / detectedSteps[0].Count;
			});
		detectedSteps[1].ForEach(
			delegate(PeakInformation pi) {
				averageHollowFactor += pi.hollowFactor / detectedSteps[1].Count;
			});
		detectedSteps[2].ForEach(
			delegate(PeakInformation pi) {
				averageHollowFactor += pi.hollowFactor / detectedSteps[2].Count;
			});
		averageHollowFactor /= 3;
	}

}
