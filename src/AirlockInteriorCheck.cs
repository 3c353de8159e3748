/*
 * Tracks which tagged objects are currently inside the airlock's trigger volume. Unity's trigger
 * enter and exit callbacks add and remove them from objectsInAirlock, so other code can read the
 * list to see what the airlock holds.
 */
using System.Collections.Generic;
using UnityEngine;

using Photon.Pun;
using Photon.Realtime;

public class AirlockInteriorCheck : MonoBehaviour
{
    public List<GameObject> objectsInAirlock = new List<GameObject>();

    public List<PlayerController> playersInAirlock = new List<PlayerController>();
    public List<Package> packagesInAirlock = new List<Package>();

    void OnTriggerEnter(Collider collision)
    {
        if(collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Package") || collision.gameObject.CompareTag("Bot"))
        {
            // The Contains check keeps each object listed once, even if its enter event fires
            // again.
            if (!objectsInAirlock.Contains(collision.gameObject))
            {
                objectsInAirlock.Add(collision.gameObject);
            }
        }
    }

    void OnTriggerExit(Collider collision)
    {
        if (collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Package") || collision.gameObject.CompareTag("Bot"))
        {
            if (objectsInAirlock.Contains(collision.gameObject))
            {
                objectsInAirlock.Remove(collision.gameObject);
            }
        }
    }
}
