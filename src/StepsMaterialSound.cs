using System.Collections.Generic;
using UnityEngine;

public class StepsMaterialSound : MonoBehaviour
{

    public StepNoiseMaterial defaultStepMaterial;
    public List<StepNoiseMaterial> stepMaterials;
    public PlayerController playerController;
    public StepNoise stepNoiseGenerator;

    // Use this for initialization
    void Start()
    {
        stepNoiseGenerator.stepMaterial = defaultStepMaterial;
    }

    void OnTriggerEnter(Collider other)
    {
        // Matching is by collider tag; only the first entry with that tag is used.
        var sm = stepMaterials.Find(sm2 => sm2.tagName == other.tag);
        if (sm != null)
        {
            sm.Entered();
            if (sm.isActive)
            {
                playerController.Acceleration = sm.acceleration;
                stepNoiseGenerator.stepMaterial = sm;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        var sm = stepMaterials.Find(sm2 => sm2.tagName == other.tag);
        
        if (sm != null)
        {
            sm.Exited();

            // Falls back to the default only when no material is active, so overlapping zones keep
            // the one still entered.
            if (stepMaterials.TrueForAll(sm2 => !sm2.isActive))
            {
                playerController.Acceleration = defaultStepMaterial.acceleration;
                stepNoiseGenerator.stepMaterial = defaultStepMaterial;
            }
        }
    }
}
