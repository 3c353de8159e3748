/*
 * Each time the object is enabled, this checks its ParticleSystem every half second and, once
 * nothing is left alive, deactivates or destroys the object.
 */
using UnityEngine;
using System.Collections;

//Use this script to automatically destroy a Shuriken system
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }

    IEnumerator CheckIfAlive()
    {
        ParticleSystem ps = this.GetComponent<ParticleSystem>();

        while (ps != null)
        {
            yield return new WaitForSeconds(0.5f);
            // Passing true also counts child particle systems as alive.
            if (!ps.IsAlive(true))
            {
                if (OnlyDeactivate)
                {
                    gameObject.SetActive(false);
                }
                else
                    GameObject.Destroy(gameObject);
                // Stops polling once it has acted.
                break;
            }
        }
    }

}
