/*
 * Deactivates every GameObject in the serialized panelsToDisable array, in order, whenever
 * DisableAllSubPanels is called.
 */
using UnityEngine;

public class HUDDisableAllSubPanels : MonoBehaviour
{
    [SerializeField] private GameObject[] panelsToDisable = null;

    public void DisableAllSubPanels()
    {
        if (panelsToDisable.Length > 0)
        {
            for (int i = 0; i < panelsToDisable.Length; i++)
            {
                panelsToDisable[i].SetActive(false);
            }
        }
    }
}
