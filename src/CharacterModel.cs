using UnityEngine;

[System.Serializable]
public class ModelColoredElement
{
    public SkinnedMeshRenderer mesh;
    /// <summary>
    /// Indices into the mesh's shared materials array. Each listed slot gets replaced by the player
    /// or bot material.
    /// </summary>
    public int[] colorSpecificMaterialIndeces = new int[1];
}
public class CharacterModel : MonoBehaviour
{
    [Header("Model Attributes")]
    public CharacterSelectController.CharacterName characterName;
    public Animator anim;
    [SerializeField]
    Transform torsoPosition; // Where a package will be when it's carried at the torso
    [SerializeField]
    Transform handPosition;  // Where a package will be when it's carried at the hand
    public GameObject[] spacesuitPieces;
    public ParticleSystem spacesuitParticles;
    public CharacterShaderController[] dissolveComponents;

    [Header("Colored Elements")]
    [SerializeField]
    ModelColoredElement[] coloredElements;


    [Header("Player Attributes")]
    [Tooltip("The player's color impacts highlightCylinders for interactables, minimap aim line, etc")]
    public Color playerColor;

    [Header("Bot Attributes")]
    [Tooltip("Index of the material from CharacterSelectController that will be applied to this bot")]
    [SerializeField]
    int botMaterialIndex;

    [Header("Debug")]
    [Tooltip("The transform packages are attached to when carrying (e.g. hand)")]
    [ReadOnly]
    public Transform packageCarryingPosition;

    PlayerController player;
    Bot bot;

    private void OnEnable()
    {
        // Only one of these is expected to be present, and the model's parent decides whether it
        // is coloured as a player or a bot.
        player = GetComponentInParent<PlayerController>();
        bot = GetComponentInParent<Bot>();

        // Set a default carrying position
        ChangePackageCarryingPos(true);
        
        // Udpate color for player
        if (player)
        {
            // The playerId indexes playerMaterials, playerColors and playerLayers, so it must be
            // within all three arrays.
            UpdateColor(false, player.playerId);
            UpdateLayer(CharacterSelectController.I.playerLayers[player.playerId]);
        }
    }

    private void Start()
    {
        // Update color for bot
        if (bot)
        {
            // Bots are coloured in Start rather than OnEnable. The botMaterialIndex must be within
            // CharacterSelectController.I.botMaterials.
            UpdateColor(true, botMaterialIndex);
            UpdateLayer(CharacterSelectController.I.botLayer);
        }
    }

    void UpdateLayer(string layerName)
    {
        int targetLayer = LayerMask.NameToLayer(layerName);

        SkinnedMeshRenderer[] characterMeshes = GetComponentsInChildren<SkinnedMeshRenderer>();

        for (int i = 0; i < characterMeshes.Length; i++)
        {
            // Setting the layer on each mesh's object is what places the character on the named
            // layer.
            characterMeshes[i].gameObject.layer = targetLayer;
        }

        for (int i = 0; i < spacesuitPieces.Length; i++)
        {
            spacesuitPieces[i].layer = targetLayer;

            // Only the direct children of each spacesuit piece are relabelled, not deeper
            // descendants.
            foreach (Transform t in spacesuitPieces[i].transform)
            {
                t.gameObject.layer = targetLayer;
            }
        }
    }

    public void UpdateColor(bool isBot, int index)
    {
        // Update color of all elements
        if (coloredElements.Length > 0)
        {
            for (int i = 0; i < coloredElements.Length; i++)
            {
                // The array is copied out, edited and assigned back, because changing elements of
                // a sharedMaterials array on its own does not update the renderer.
                Material[] mats = coloredElements[i].mesh.sharedMaterials;

                Material newMat = null;

                // Update color from player materials
                if (!isBot)
                {
                    newMat = CharacterSelectController.I.playerMaterials[index];
                }
                // Update color from bot materials
                else
                {
                    newMat = CharacterSelectController.I.botMaterials[index];
                }

                foreach (int j in coloredElements[i].colorSpecificMaterialIndeces)
                {
                    // Each index must be within the mesh's material count, or this throws.
                    mats[j] = newMat;
                }

                // Shared materials are changed, so any other renderer using these same material
                // assets sees no per-instance copy made here.
                coloredElements[i].mesh.sharedMaterials = mats;
            }
        }

        // Reset player color after palette has been updated
        if (!isBot)
        {
            // Bots keep their existing playerColor, and only players pull a colour from the
            // palette.
            playerColor = CharacterSelectController.I.playerColors[index];
        }
    }

    /// <summary>
    /// Currently used by the bot after mission loads.
    /// This is a bit janky. Needed a clean way to change the bot model outside of the character model object instance
    ///     beneath bot. Otherwise we maintain a reference to the previous instance, which makes things more difficult but not impossible.
    ///     Essentially you need to assign previousInstance.bot = newInstance.bot... This is far simpler.
    /// </summary>
    /// <param name="model"></param>
    public void InstantiateNewBotModel(GameObject model)
    {
        // Get a reference to our newly instantiated model
        CharacterModel newModel = Instantiate(model, bot.transform.position, bot.transform.rotation, bot.transform).GetComponent<CharacterModel>();

        // Update color
        newModel.UpdateColor(true, botMaterialIndex);
        // The new model's own Start will also colour it as a bot once it finds the Bot parent.
        // This call applies the colour and layer straight away.
        newModel.UpdateLayer(CharacterSelectController.I.botLayer);

        // Destroy ourself. Everything else will be updated in the bot
        Destroy(gameObject);
    }

    public void ChangePackageCarryingPos(bool torso = true)
    {
        if (torso)
        {
            packageCarryingPosition = torsoPosition;
        }
        else
        {
            packageCarryingPosition = handPosition;
        }
    }

}
