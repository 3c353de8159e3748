using System.Collections;
using UnityEngine;

/// <summary>
/// This script gets added to any object in Droneshavz that needs to have its particle emission, speed, or size changed.
/// </summary>

public class particleController : MonoBehaviour
{

    public ParticleSystem[] particleSystems;
    private float[] psEmissionStartValues;
    private float[] psSpeedStartValues;
    private float[] psSizeStartValues;
    ParticleSystem.MainModule[] particlesMains;
    ParticleSystem.EmissionModule[] emitters;

    private void Start()
    {
        //sizes all of the local storage variables to the number of particle systems on the object.
        psEmissionStartValues = new float[particleSystems.Length];
        psSpeedStartValues =  new float[particleSystems.Length];
        psSizeStartValues = new float[particleSystems.Length];
        // particleSystems must be assigned before Start; every array is indexed in step with it.
        emitters = new ParticleSystem.EmissionModule[particleSystems.Length];
        particlesMains = new ParticleSystem.MainModule[particleSystems.Length];

        //for all of the particle systems, log the starting values of their speed, emission, and size into their respective arrays.
        for (int i = 0; i < particleSystems.Length; i++)
        {
            // Emission and main are module structs that refer back to their system, so writes
            // through these array entries change the live particle system.
            emitters[i] = particleSystems[i].emission;
            particlesMains[i] = particleSystems[i].main;
            // Start values are captured once and serve as the ceiling the Up coroutines clamp to.
            psEmissionStartValues[i] = emitters[i].rateOverTime.constantMax;
            psSpeedStartValues[i] = particlesMains[i].startSpeed.constant;
            psSizeStartValues[i] = particlesMains[i].startSize.constant;
        }
    }

    //emission over time coroutine
    public void ReduceEmissionOverTime(float time)
    {
        // Each call starts an independent coroutine. Overlapping calls stack, because every step
        // is relative to the current value.
        StartCoroutine(EmissionDownOverTime(time));

    }
    public void ReturnEmissionRateToMax(float time)
    {
        StartCoroutine(EmissionUpOverTime(time));
    }


    //size over time coroutine
    public void ReduceSizeOverTime(float time)
    {
        StartCoroutine(SizeDownOverTime(time));
    }
    public void ReturnSizeToMax(float time)
    {
        StartCoroutine(SizeUpOverTime(time));
    }


    //speed over time coroutine
    public void ReduceSpeedOverTime(float time)
    {
        StartCoroutine(SpeedDownOverTime(time));
    }
    public void ReturnSpeedToMax(float time)
    {
        StartCoroutine(SpeedUpOverTime(time));
    }


    //every second, t-- until 0
    //--> for every second, for all particles, emitter/size/speed starts at max value, minus the (stored max value / the duration (time)).


    //emission rate lowers over the time for all particle systems.
    IEnumerator EmissionDownOverTime(float time)
    {
        // The loop ticks once per second while the remaining count is positive, so time 2.5 gives
        // three ticks. A time of 0 or less never enters the loop, so the division is never
        // reached.
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // Each tick removes start/time. With a start of 50 and time 5, that is 10 per
                // tick, reaching 0 after five ticks.
                float emissionValueLocalStorage = emitters[i].rateOverTime.constantMax - (psEmissionStartValues[i] / time);
                emitters[i].rateOverTime = new ParticleSystem.MinMaxCurve(emissionValueLocalStorage);
            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator EmissionUpOverTime(float time)
    {
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                float emissionValueLocalStorage = emitters[i].rateOverTime.constantMax + (psEmissionStartValues[i] / time);
                // Clamps to the stored start value so repeated or overlapping raises never exceed
                // it.
                if (emissionValueLocalStorage <= psEmissionStartValues[i])
                {
                    emitters[i].rateOverTime = new ParticleSystem.MinMaxCurve(emissionValueLocalStorage);
                }
                else
                {
                    emitters[i].rateOverTime = new ParticleSystem.MinMaxCurve(psEmissionStartValues[i]);
                }
            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }

    // lowers the size (radius) over a given time in seconds
    IEnumerator SizeDownOverTime(float time)
    {
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // Same stepping as emission: start size divided by time, removed once per second.
                float sizeValueLocalStorage = particlesMains[i].startSize.constant - (psSizeStartValues[i] / time);
                
                particlesMains[i].startSize = new ParticleSystem.MinMaxCurve(sizeValueLocalStorage);

            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator SizeUpOverTime(float time)
    {
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                float speedValueLocalStorage = particlesMains[i].startSize.constant + (psSizeStartValues[i] / time);
                if (speedValueLocalStorage <= psSizeStartValues[i])
                {
                    particlesMains[i].startSize = new ParticleSystem.MinMaxCurve(speedValueLocalStorage);
                }
                else
                {
                    particlesMains[i].startSize = new ParticleSystem.MinMaxCurve(psSizeStartValues[i]);
                }
            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }

    // lowers the start speed over a given time in seconds
    IEnumerator SpeedDownOverTime(float time)
    {
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                float speedValueLocalStorage = particlesMains[i].startSpeed.constant - (psSpeedStartValues[i] / time);
                particlesMains[i].startSpeed = new ParticleSystem.MinMaxCurve(speedValueLocalStorage);
            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator SpeedUpOverTime(float time)
    {
        float timeContainer = time;
        while (timeContainer > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                float speedValueLocalStorage = particlesMains[i].startSpeed.constant + (psSpeedStartValues[i] / time);
                if (speedValueLocalStorage <= psSpeedStartValues[i])
                {
                    particlesMains[i].startSpeed = new ParticleSystem.MinMaxCurve(speedValueLocalStorage);
                }
                else
                {
                    particlesMains[i].startSpeed = new ParticleSystem.MinMaxCurve(psSpeedStartValues[i]);
                }
            }
            timeContainer--;
            yield return new WaitForSeconds(1f);
        }
    }
}
