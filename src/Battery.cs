/*
 * Shows a battery's charge level by scrolling the first material's _BaseMap texture vertically
 * between an empty and a full offset. It can also swap the renderer between a partially charged
 * and a fully charged material. Callers drive it through UpdateBatteryCharge with a charge from 0
 * to 1.
 */
using UnityEngine;
using Photon.Pun;

public class Battery : MonoBehaviour
{
    [SerializeField] private float batteryEmptyOffset;
    [SerializeField] private float batteryFullOffset = 0.5f;
    [Tooltip("Should the battery's material change when it is fully charged?"), SerializeField] private bool changeMatWhenFull = false;
    [SerializeField] private Material partialChargeMat;
    [SerializeField] private Material fullyChargedMat;
    private MeshRenderer mesh;

    [Range(0, 1), ReadOnly, Header("Debug")]
    public float percentageCharged = 1;

    /// <summary>
    /// Starts true to match the initial charge of 1, so the first call below 1 swaps to the partial
    /// material when swapping is enabled.
    /// </summary>
    private bool showingFullyChargedMat = true;



    Material[] partialMats = new Material[1];
    Material[] fullMats = new Material[1];

    void OnEnable()
    {
        partialMats[0] = partialChargeMat;
        fullMats[0] = fullyChargedMat;
    }

    public void UpdateBatteryCharge(float toPercent)
    {
        if(!mesh)
        {
            mesh = GetComponent<MeshRenderer>();
        }

        // A charge of 1 or more leaves the texture offset where it was and only restores the full
        // material.
        if (toPercent < 1)
        {
            if (showingFullyChargedMat && changeMatWhenFull)
            {
                mesh.sharedMaterials = partialMats;
                showingFullyChargedMat = false;
            }
            // This uses the new charge, toPercent, since percentageCharged is only assigned at the
            // end. Example: empty 0, full 0.5, new charge 0.4 gives an offset
            // of 0.2.
            float offset = batteryEmptyOffset + (batteryFullOffset - batteryEmptyOffset) * toPercent;
            if (mesh.materials[0].HasProperty("_BaseMap"))
            {
                mesh.materials[0].SetTextureOffset("_BaseMap", new Vector2(0f, offset));
            }
        }
        else
        {
            if (!showingFullyChargedMat && changeMatWhenFull)
            {
                mesh.sharedMaterials = fullMats;
                showingFullyChargedMat = true;
            }
        }
        percentageCharged = toPercent;
    }
}
