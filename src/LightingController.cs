using UnityEngine;

/// <summary>
/// Switches between the primary and emergency light sets; the two methods are exact opposites.
/// Every array entry must be assigned.
/// </summary>
public class LightingController : MonoBehaviour
{
    [Header("Fixed Lights")]
    [SerializeField] GameObject[] primaryLights;

    [Header("Damaged Lights")]
    [SerializeField] GameObject[] emergencyLights;

    [Header("Other Shit")]
    public GameObject backgroundNebula;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }



    // if the player needs to repair the power gen, come here
    public void PowerGeneratorDamaged()
    {

        // Both sets change in the same frame, so the order of the two loops isn't visible.
        foreach (GameObject go in primaryLights)
        {
            go.SetActive(false);
        }


        foreach (GameObject go in emergencyLights)
        {
            go.SetActive(true);
        }
    }

    // if the player repairs the power gen, come here
    public void PowerGeneratorRepaired()
    {

        foreach (GameObject go in primaryLights)
        {
            go.SetActive(true);
        }


        foreach (GameObject go in emergencyLights)
        {
            go.SetActive(false);
        }
    }
}
