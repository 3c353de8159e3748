/*
 * Each frame sets the fuse light to a random whole intensity from 4 to 7, so it flickers.
 */
using UnityEngine;

public class FlickeringLight_OrbitalBeam : MonoBehaviour
{
    private int fuseLightIntensity = 10;
    public Light fuseLight;

    void Start()
    {
    }

    void Update()
    {
        fuseLightIntensity = Random.Range(4, 8);
        fuseLight.intensity = fuseLightIntensity;
    }
}
