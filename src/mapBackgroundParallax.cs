/*
 * Moves map background layers opposite to a ship controller's velocity, mapping velocity x and z
 * to texture x and y and slowing each layer by its parallaxScale. Start caches one material per
 * layer and gives each a random starting offset. Movement stops while GameController reports a
 * pause. ChangeNebula lets backgroundParallax put its nebula material on the layer at index 2.
 */
using UnityEngine;

public class mapBackgroundParallax : MonoBehaviour
{
    #region Variables

    [Header("Texture References")]
    [Tooltip("Texture layers upon which the parallax effect will be applied (e.g. stars)")]
    public BackgroundTexture[] backgroundTexures;

    /// <summary>
    /// Per-layer materials, in the same order as backgroundTexures.
    /// </summary>
    private Material[] materials;

   

    [Header("External References")]
    [SerializeField] private MapShipController shipScriptReference;

    // Parallax
    [Header("Parrallax Main Speed Setting")]
    [SerializeField] public Vector2 shipSpeed;


    // Variables for finding and moving the background to correspond with the player ship.
    [HideInInspector] public float playspaceXOffset = 0f;
    [HideInInspector] public float playspaceYOffset = 0f;


    private MeshRenderer mesh;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        // Only an error is logged here; Start goes on, and Update reads the reference every frame.
        if (shipScriptReference == null)
            Debug.LogError("Please assign the wheel reference to the Background Parallax script. Thank you");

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
        if (!GameController.I || !GameController.I.isPaused)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                Vector2 currentOffset = materials[i].mainTextureOffset;
                // shipSpeed is overwritten from the controller each frame, so a value set in the
                // Inspector is replaced on the first unpaused frame.
                shipSpeed.x = shipScriptReference.velocity.x;
                shipSpeed.y = shipScriptReference.velocity.z;
                // The sign is flipped so the background moves against the ship: velocity x 5 with
                // parallaxScale 10 gives -5 * 0.01 * 0.01 = -0.0005 UV per frame, with no
                // deltaTime factor.
                currentOffset.x += -shipSpeed.x * 0.01f * (0.1f / backgroundTexures[i].parallaxScale);
                currentOffset.y += -shipSpeed.y * 0.01f * (0.1f / backgroundTexures[i].parallaxScale);
                materials[i].mainTextureOffset = currentOffset;
            }
        }

    }


    public void ChangeNebula(Material newMaterial)
    {
        // find the mesh
        if (!mesh)
        {
            // As in backgroundParallax, the layer at index 2 holds the nebula; its renderer is
            // found once and then reused.
            mesh = backgroundTexures[2].layerObject.GetComponent<MeshRenderer>();
        }

        // set the current nebula material
        mesh.sharedMaterial = newMaterial;
    }

}
