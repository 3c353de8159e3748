/*
 * Applies one ShipSkin material to chosen slots of this object's MeshRenderer, with the Type
 * setting choosing which of the skin's six materials is used. SwapMaterials fetches the renderer
 * on first use. It returns early when swapping is off or the skin or renderer is missing.
 * Otherwise it writes the chosen material into each listed slot of the material array and assigns
 * the array back.
 */
using UnityEngine;

public class ShipMaterialSwapper : MonoBehaviour
{
	[SerializeField]
	private bool swapMaterials = true;

	public enum Type{
		floor
		, brace
		, pipe
		, wing
		, nose
		, engine
	}

	[SerializeField]
	private Type type;
	/// <summary>
	/// The default is one entry of 0, which swaps the first material.
	/// </summary>
	[Header("Mesh Properties")]
	[Tooltip("The index(s) of materials to swap in the mesh's list of materials")]
	[SerializeField]
	private int[] materialIndexToSwap = new int[1];
	private MeshRenderer mesh;

	public void SwapMaterials(ShipSkin skin) {
		if(mesh == null) {
			mesh = GetComponent<MeshRenderer>();
		}

		if (!swapMaterials || skin == null || mesh == null) return;

        // Edits to this array take effect only when it is assigned back to sharedMaterials after
        // the loop.
        Material[] materials = mesh.sharedMaterials;
		for (int i = 0; i < materialIndexToSwap.Length; ++i)
        {
            switch (type)
            {
                case Type.floor:
                    // If the skin has no material for this type, the slot keeps its current
                    // material and continue moves on to the next index.
                    if (!skin.floorMat) continue;
                    // Each listed index must fall within the renderer's material count, or
                    // indexing the array throws.
                    materials[materialIndexToSwap[i]] = skin.floorMat;
                    break;
                case Type.brace:
                    if (!skin.braceMat) continue;
                    materials[materialIndexToSwap[i]] = skin.braceMat;
                    break;
                case Type.pipe:
                    if (!skin.pipeMat) continue;
                    materials[materialIndexToSwap[i]] = skin.pipeMat;
                    break;
                case Type.wing:
                    if (!skin.wingMat) continue;
                    materials[materialIndexToSwap[i]] = skin.wingMat;
                    break;
                case Type.nose:
                    if (!skin.noseMat) continue;
                    materials[materialIndexToSwap[i]] = skin.noseMat;
                    break;
                case Type.engine:
                    if (!skin.engineMat) continue;
                    materials[materialIndexToSwap[i]] = skin.engineMat;
                    break;
                default:
                    Debug.LogError("Material swapper type not recognized: " + type);
                    break;
            }
        }
		mesh.sharedMaterials = materials;
	}
}
