/*
 * Picks the current ground material from trigger colliders whose tag matches a StepNoiseMaterial.
 * It passes that material's acceleration to the player controller and the material itself to the
 * step-noise generator. Entering and leaving are reported to each material, which tracks whether
 * it is still active.
 */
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
        // The default material applies until a matching trigger is entered.
        stepNoiseGenerator.stepMaterial = defaultStepMaterial;
    }

    void OnTriggerEnter(Collider other)
    {
        // Matches by tag; the first list entry with that tag wins, and other tags are ignored.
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

            // Once this material is left, falls back to one still entered, or to the default when
            // no material is active.
            if (!sm.isActive)
            {
                // If several materials are still active, list order decides, not the order they
                // were entered.
                var entered = stepMaterials.Find(sm2 => sm2.isActive) ?? defaultStepMaterial;
                playerController.Acceleration = entered.acceleration;
                stepNoiseGenerator.stepMaterial = entered;
            }
        }
    }
}
