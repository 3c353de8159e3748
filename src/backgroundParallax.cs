/*
 * Scrolls layered background textures sideways at currentShipSpeed divided by each layer's
 * parallaxScale, and sets or cross-fades the nebula material on the layer at index 2 for the world
 * type held by WorldController. Start caches one material per layer and gives each a random
 * starting offset. It then either applies the current nebula at once, or applies the previous
 * world's nebula and fades to the current one. Each nebula change is also passed to an assigned
 * map background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class backgroundParallax : MonoBehaviour
{
    #region Variables

    [Header("Texture References")]
    [Tooltip("Texture layers upon which the parallax effect will be applied (e.g. stars)")]
    public BackgroundTexture[] backgroundTexures;

    public Material[] nebulaColors;
    /// <summary>
    /// One entry per layer, kept in the same order as backgroundTexures; index 2 is replaced by the
    /// nebula material once a fade finishes.
    /// </summary>
    [ReadOnly, SerializeField] private Material[] materials;
    private MeshRenderer mesh;
    private Material newMaterial;

    [HideInInspector] public float playspaceXOffset;
    [HideInInspector] public float playspaceYOffset;

    [Header("Nebula Tiling")]
    [Tooltip("Should the code control the tiling of the background nebula?")]
    [SerializeField] private bool adjustNebulaTiling = false;
    [SerializeField] private Vector2 adjustedNebulaTiling = new Vector2(1, 1);

    [Header("Fading Between Nebulas")]
    [SerializeField] private bool fadeNebulaOnStart = false;
    [SerializeField] private float nebulaFadeDuration = 4f;

    public GameObject spaceFog;

    [Header("Map Background")]
    [SerializeField] private mapBackgroundParallax mapBackground;

    [Header("Parallax Warp Speed Setting")]
    public float defaultShipSpeed = 120f;
    public float fastShipSpeed = 2000f;
    public float warpSpeed = 5000f;

    [Header("Debug")]
    [ReadOnly] public float currentShipSpeed = 120f;


    #endregion


    // Start is called before the first frame update
    void Start()
    {


        materials = new Material[backgroundTexures.Length];
        if (!fadeNebulaOnStart)
        {
            // This runs before the layer materials are read below, so the entry cached for index 2
            // comes from the nebula just assigned.
            SetNebula(WorldController.I.currentWorldType);
        }



        for (int i = 0; i < materials.Length; i++)
        {
            materials[i] = backgroundTexures[i].layerObject.GetComponent<MeshRenderer>().material;
        }

        for (int i = 0; i < materials.Length; i++)
        {
            Vector2 offset = new Vector2();
            // The offset is a random point inside a circle of radius maxStartingOffset; with 0.2
            // both components stay within -0.2 to 0.2 of the UV origin.
            backgroundTexures[i].startingOffset = offset = Random.insideUnitCircle * backgroundTexures[i].maxStartingOffset;
            materials[i].mainTextureOffset = offset;
        }


        if (fadeNebulaOnStart)
        {
            // The previous world's nebula is shown first, and TransitionNebula then fades it to
            // black and brings up the current one.
            SetNebula(WorldController.I.previousWorldType);
            StartCoroutine(TransitionNebula());
        }

        currentShipSpeed = defaultShipSpeed;
    }

    // Update is called once per frame
    void Update()
    {
        // Scrolling runs when there is no GameController, or when the game is not paused and the
        // background parallax setting is on.
        if (!GameController.I || (!GameController.I.isPaused && SettingsController.I.backgroundParallax) )
        {
            for (int i = 0; i < materials.Length; i++)
            {
                Vector2 currentOffset = materials[i].GetTextureOffset("_BaseMap");
                // With currentShipSpeed 120 and parallaxScale 10: 120 * 0.01 * (0.1 / 10) = 0.012
                // UV per second, so a higher parallaxScale makes a layer move slower and look
                // farther away.
                currentOffset.x += currentShipSpeed * 0.01f * (0.1f / backgroundTexures[i].parallaxScale) * Time.deltaTime;
                materials[i].SetTextureOffset("_BaseMap", currentOffset);
            }
        }
    }


    #region Nebula Fading
    
    public void SetNebula(WorldController.WorldType toType)
    {
        // find the mesh
        if (!mesh)
        {
            // The layer at index 2 is treated as the nebula; its renderer is looked up once and
            // reused.
            mesh = backgroundTexures[2].layerObject.GetComponent<MeshRenderer>();
        }

        // set the current nebula material
        newMaterial = new Material(WorldController.I.SelectNebulaMaterial(toType));
        // The assigned material is a new copy of WorldController's choice, so the offset and
        // tiling changes below do not alter the material it returned.
        mesh.sharedMaterial = newMaterial;
        // Every nebula gets the same fixed offset of 15 on both axes.
        newMaterial.SetTextureOffset("_BaseMap", Vector2.one * 15f);

        // adjust tiling if necessary
        if (adjustNebulaTiling)
        {
            newMaterial.SetTextureScale("_BaseMap", adjustedNebulaTiling);
        }

        if (mapBackground)
        {
            mapBackground.ChangeNebula(newMaterial);
        }
    }


    public IEnumerator TransitionNebula()
    {
        // find the mesh
        if (!mesh)
        {
            mesh = backgroundTexures[2].layerObject.GetComponent<MeshRenderer>();
        }

        // The current material is copied before it is darkened, so the fade changes only this
        // renderer's copy.
        Material oldMaterial = new Material(mesh.sharedMaterial);
        mesh.sharedMaterial = oldMaterial;
        newMaterial = new Material(WorldController.I.SelectNebulaMaterial(WorldController.I.currentWorldType));

        if (oldMaterial != newMaterial)
        {
            float currentMatTimer = 1f;

            // The RGB of _BaseColor follows the timer from 1 down to 0 while alpha is left as it
            // was; with nebulaFadeDuration 4 the timer drops by deltaTime / 4 each frame, reaching
            // 0 after about 4 seconds.
            while (currentMatTimer >= 0f)
            {
                Color oldColor = oldMaterial.color;
                oldColor.r = currentMatTimer;
                oldColor.g = currentMatTimer;
                oldColor.b = currentMatTimer;
                oldMaterial.SetColor("_BaseColor", oldColor);

                currentMatTimer -= Time.deltaTime / nebulaFadeDuration;

                yield return null;
            }

            // switch the materials now that the old one is faded out
            mesh.sharedMaterial = newMaterial;
            // The cached entry is swapped so Update scrolls the new nebula instead of the faded
            // one.
            materials[2] = newMaterial;

            if (mapBackground)
            {
                mapBackground.ChangeNebula(newMaterial);
            }

            // The new nebula starts fully black so it can brighten from the point where the old
            // one went dark.
            newMaterial.SetColor("_BaseColor", Color.black);
            float newMatTimer = 0f;

            if (adjustNebulaTiling)
            {
                newMaterial.SetTextureScale("_BaseMap", adjustedNebulaTiling);
            }

            // Same timing as the fade-out, but rising from 0 to 1 over nebulaFadeDuration.
            while (newMatTimer <= 1f)
            {
                Color newColor = newMaterial.color;
                newColor.r = newMatTimer;
                newColor.g = newMatTimer;
                newColor.b = newMatTimer;
                newMaterial.SetColor("_BaseColor", newColor);

                newMatTimer += Time.deltaTime / nebulaFadeDuration;

                yield return null;
            }


        }
        // make sure we switch the materials
        materials[2] = newMaterial;
        yield return null;
    }

    #endregion

}
