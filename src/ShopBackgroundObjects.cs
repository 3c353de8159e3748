/*
 * When enabled, turns its background objects on unless demo mode is on, and turns them off again
 * after disableAfter seconds. Every frame it also moves this object toward negative Z at speed
 * units per second.
 */
using UnityEngine;

public class ShopBackgroundObjects : MonoBehaviour
{
    [SerializeField] private GameObject[] backgroundObjects = null;
    [SerializeField] private float speed = 3;
    [SerializeField] private float disableAfter = 5;

    private void OnEnable()
    {
        if (!DemoController.I.demoModeEnabled)
        {
            for(int i = 0; i < backgroundObjects.Length; i++)
            {
                backgroundObjects[i].SetActive(true);
            }
            // Invoke finds DisableGO by its name string, so renaming the method stops the objects
            // from being hidden.
            Invoke("DisableGO", disableAfter);
        }
    }

    private void Update()
    {
        transform.position -= Vector3.forward * speed * Time.deltaTime;
    }

    private void DisableGO()
    {
        for (int i = 0; i < backgroundObjects.Length; i++)
        {
            backgroundObjects[i].SetActive(false);
        }
    }

}
