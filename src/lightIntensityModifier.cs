using UnityEngine;

/// <summary>
/// This script gets added to any object in Droneshavz in the main menu that needs the pulsing light effect.
/// </summary>

public class lightIntensityModifier : MonoBehaviour
{
    //instantiation of local variables
    [Header("Variables")]
    [SerializeField] private Light lightVariable;
    [SerializeField] private float pulseIntensity;
    [Tooltip("1 = Regular Sin Wave")]
    [SerializeField] private float pulseRate;

    //for every update, the intensity of the local light is altered based on the passed pulse variables.
    void FixedUpdate()
    {
        float intensity = lightVariable.intensity;

        // Adds to the current intensity rather than a stored base, so the light follows the
        // running sum of the sine. Each step changes it by at most pulseIntensity.
        intensity += Mathf.Sin(Time.fixedTime * pulseRate) * pulseIntensity;

        lightVariable.intensity = intensity;
    }
}
