/*
 * Scrolls menu background layers sideways, giving each the same random starting offset as the
 * in-game background, but moving them a fixed step per frame with no ship speed or pause check.
 */
using UnityEngine;

public class mainMenuParallax : MonoBehaviour
{
    [Header("Texture References")]
    [Tooltip("Texture layers upon which the parallax effect will be applied (e.g. stars)")]
    public BackgroundTexture[] backgroundTexures;

    private Material[] materials;

    // Start is called before the first frame update
    void Start()
    {
        materials = new Material[backgroundTexures.Length];

        for (int i = 0; i < materials.Length; i++)
        {
            materials[i] = backgroundTexures[i].layerObject.GetComponent<MeshRenderer>().material;
        }

        for (int i = 0; i < materials.Length; i++)
        {
            Vector2 offset = new Vector2();
            backgroundTexures[i].startingOffset = offset = Random.insideUnitCircle * backgroundTexures[i].maxStartingOffset;
            materials[i].mainTextureOffset = offset;
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < materials.Length; i++)
        {
            Vector2 currentOffset = materials[i].GetTextureOffset("_BaseMap");
            // The step is not multiplied by deltaTime: with parallaxScale 10 each layer moves 0.01
            // UV per frame, so scroll speed changes with frame rate.
            currentOffset.x +=  1f * (0.1f / backgroundTexures[i].parallaxScale);
            materials[i].SetTextureOffset("_BaseMap", currentOffset);
        }
    }
}
