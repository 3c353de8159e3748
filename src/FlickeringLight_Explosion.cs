/*
 * Each frame sets the light to a random whole intensity from 27 to 31, so it flickers.
 */
using UnityEngine;

public class FlickeringLight_Explosion : MonoBehaviour
{
    private int lightIntensity = 32;
    public Light light;

    void Start()
    {
    }

    void Update()
    {
            lightIntensity = Random.Range(27, 32);
            light.intensity = lightIntensity;
    }
}
