/*
 * Drives a freeze effect by switching every material on this object's renderer to freezeShader and
 * moving its "_DissValue" float between the bounds in freezeMinMax. Start caches the materials
 * and, at the same indices, their original shaders. Freeze and UnFreeze each move freezeValue by
 * one freezeRate step, so they are called repeatedly to animate. Reset snaps the effect back at
 * once.
 */
using UnityEngine;
using Photon.Pun;

public class CharacterFreezing : MonoBehaviour
{
    [Tooltip("Assign all of the materials a character uses in here")]
    Shader[] originalShader;

    [Tooltip("You must drag the dissolve shader into this connection otherwise this will not work")]
    public Shader freezeShader;

    [Range(0.0f, 0.05f)]
    public float freezeRate;  // speed at which dissolve value increments
    public float freezeValue;
    public Color color;  // color of the freeze
    public Vector2 freezeMinMax = new Vector2(0f, 1f);

    SkinnedMeshRenderer smr;

    Material[] originalMaterial;

    bool hasFrozen;

    void Start()
    {
        originalMaterial = new Material[0];

        // Get the materials from the skinned mesh, or from the plain mesh if there is none
        smr = GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            // Reading .materials gives this renderer its own material instances, so the shader
            // changes below do not affect other objects.
            originalMaterial = smr.materials;
        }
        else
        {
            originalMaterial = GetComponent<MeshRenderer>().materials;
        }

        // Parallel to originalMaterial by index; UnFreeze and Reset use it to put each shader
        // back.
        originalShader = new Shader[originalMaterial.Length];
        for (int i=0; i < originalMaterial.Length; i++)
        {
            originalShader[i] = originalMaterial[i].shader;
        }
    }

    public void Freeze()
    {
        // The check comes before the add, so the value can pass the max by up to one step: 0.99 +
        // 0.02 gives 1.01, and then it stops growing.
        if (freezeValue < freezeMinMax.y)
        {
            freezeValue += freezeRate;
        }

        for (int i=0; i < originalMaterial.Length; i++)
        {
            if (originalMaterial[i].shader != freezeShader)
            {
                originalMaterial[i].shader = freezeShader;
            }

            originalMaterial[i].SetFloat("_DissValue", freezeValue);
            originalMaterial[i].SetColor("_Color", color);
        }
        
        // Lets Reset skip objects that were never frozen.
        hasFrozen = true;
    }

    public void UnFreeze()
    {
        if (freezeValue > freezeMinMax.x)
        {
            freezeValue -= freezeRate;
        }

        for (int i=0; i < originalMaterial.Length; i++)
        {
            originalMaterial[i].SetFloat("_DissValue", freezeValue);
            originalMaterial[i].SetColor("_Color", color);
            // The shader is restored only once the value reaches the minimum. With 0.03 and a rate
            // of 0.02, the first call gives 0.01 and the second gives -0.01, which restores it.
            if (freezeValue <= freezeMinMax.x && originalMaterial[i].shader != originalShader[i])
            {
                originalMaterial[i].shader = originalShader[i];
            }
        }
    }

    // Restore the original materials while exiting play
    void OnApplicationQuit()
    {
        Reset();
    }

    public void Reset()
    {
        if (!hasFrozen)
        {
            return;
        }

        // Set to 0 whatever freezeMinMax.x holds.
        freezeValue = 0f;

        if (originalMaterial == null || originalMaterial.Length == 0)
        {
            return;
        }

        for (int i = 0; i < originalMaterial.Length; i++)
        {
            originalMaterial[i].SetFloat("_DissValue", 0f);
            originalMaterial[i].SetColor("_Color", color);
            originalMaterial[i].shader = originalShader[i];
        }
    }
}
