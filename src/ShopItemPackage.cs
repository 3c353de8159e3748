/*
 * Models a carryable package that holds one ShopItem and shows its stats in a screen-space info
 * panel. While the package is carried, it draws lines to the ship slots that accept the item's
 * type and places a rarity-colored preview model at each slot. Setting shopItem instantiates the
 * display model, recolors it and fills the panel from interactableStats, so interactableStats and
 * shopItemRarity must be assigned first. LateUpdate switches between carried mode (lines and
 * previews) and floor mode (the panel tracks the package on screen). OnTriggerStay refreshes a
 * countdown that keeps the panel visible briefly after a player leaves, and pickup clears the slot
 * list so LateUpdate rebuilds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using EPOOutline;

public class ShopItemPackage : Package
{
    [Header("Shop Item")]
    [Tooltip("How big models will be, relative to their size in the store")]
    [SerializeField] Vector3 modelScale = Vector3.one;
    /// <summary>
    /// The length of this array sets how many slots get a line and how many preview models are
    /// created.
    /// </summary>
    [SerializeField] LineRenderer[] lines;
    [SerializeField] Transform previewModelsParent;
    /// <summary>
    /// Rebuilt by LateUpdate whenever it is empty; DrawLines also re-sorts it by distance.
    /// </summary>
    [SerializeField, ReadOnly] List<InteractableSlot> availableInteractableSlots = new List<InteractableSlot>();
    [SerializeField, ReadOnly] List<GameObject> previewModels = new List<GameObject>();
    [SerializeField] Transform modelParent;
    [SerializeField] ParticleSystem trailParticles;

    [Header("Info Panel")]
    [SerializeField] Vector2 infoPanelOffset = Vector2.zero;
    [SerializeField] RectTransform infoPanel;
    [SerializeField] Image infoPanelBackground;
    [SerializeField] Image titleBackground;
    [SerializeField] TMP_Text titleText;
    [SerializeField] GameObject cooldownPanel;
    [SerializeField] GameObject damagePanel;
    [SerializeField] TMP_Text healthText;
    [SerializeField] TMP_Text capacityText;
    [SerializeField] TMP_Text cooldownText;
    [SerializeField] TMP_Text damageText;
    [SerializeField] GameObject AOEIcon;
    [SerializeField] GameObject ricochetIcon;
    [SerializeField] GameObject weakenIcon;
    [SerializeField] GameObject fireIcon;
    [SerializeField] GameObject armorPanel;
    [SerializeField] TMP_Text armorText;
    [Tooltip("When a player is in range, how long should the timer be reset for")]
    [SerializeField] float playerInRangeTime = 1f;

    [Header("Shop Item Debug")]
    [Tooltip("The shop item object currently contained within this package")]
    [SerializeField] ShopItem _shopItem;
    public Upgrade.Rarity shopItemRarity;
    public InteractableStats interactableStats;
    [Tooltip("How long it has been since a player has been within the trigger")]
    [SerializeField, ReadOnly] float timeSinceSuitablePlayerInRange;

    // Cached
    Camera cam;

    protected override void OnEnable(){
        base.OnEnable();

        cam = Camera.main;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // With no shopItem or no matching slots, the list stays empty and the rebuild is retried
        // every frame.
        if(availableInteractableSlots.Count <= 0){
            GetAvailableInteractableSlots();
        }

        // update info panel positions
        if(floorCheck.state == FloorCheck.State.beingCarried){
            DrawLines();
        }
        else{
            // On the floor, all lines and previews are hidden, since only a carried package shows
            // slot targets.
            if(lines.Length > 0){
                for(int i = 0; i < lines.Length; i++){
                    lines[i].gameObject.SetActive(false);
                }
            }

            foreach(Transform child in previewModelsParent){
                child.gameObject.SetActive(false);
            };

            if(infoPanel.gameObject.activeInHierarchy){
                // The offset is added in screen pixels after the world position is projected.
                infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
            }
        }

        // update in range of interactable
        if(timeSinceSuitablePlayerInRange > 0 && floorCheck.state != FloorCheck.State.beingCarried){
            infoPanel.gameObject.SetActive(true);

            timeSinceSuitablePlayerInRange = Mathf.Clamp(timeSinceSuitablePlayerInRange - Time.deltaTime, 0, Mathf.Infinity);
        }
        else{
            infoPanel.gameObject.SetActive(false);
        }
    }

    public ShopItem shopItem{
        get{
            return _shopItem;
        }
        set{
            // Initialization runs with the current shopItemRarity before the field is stored. Each
            // assignment instantiates another model under modelParent.
            InitializeShopItemPackage(value, shopItemRarity);
            _shopItem = value;
        }
    }
    
	void InitializeShopItemPackage(ShopItem item, Upgrade.Rarity rarity){
		// instantiate the model based on the item type
		GameObject prefabInstance = Instantiate(item.model, transform.position, transform.rotation, modelParent);
        prefabInstance.transform.localScale = modelScale;

        // disable colliders for shop item packages
        prefabInstance.layer = LayerMask.NameToLayer("Package");
        if(prefabInstance.transform.childCount > 0){
            foreach(Transform child in prefabInstance.GetComponentsInChildren<Transform>()){
                child.gameObject.layer = LayerMask.NameToLayer("Package");
            }
        }
				
		// set text to item's respective info
        Color titleBackgroundColor = GameController.I.upgradeC.GetUpgradeColor(interactableStats.rarity);
        titleBackgroundColor.a = titleBackground.color.a;
		titleBackground.color = titleBackgroundColor;
        titleText.text = LocalizationController.I.GetLocalizedValue(item.itemNameKey).ToUpper();

        healthText.text = interactableStats.maxHealth.ToString();
        capacityText.text = interactableStats.capacity.ToString();
        // Rounds to one decimal: 2.46 becomes 24.6, then 25, then 2.5.
        cooldownText.text = (Mathf.Round(interactableStats.cooldown * 10) / 10).ToString();
        damageText.text = (Mathf.Round(interactableStats.damage * 10) / 10).ToString();

        // Get projectile properties to display icons on NIM
        Gun gun = item.interactablePrefab.GetComponent<Gun>();
        if(gun != null && gun.projectiles.Length > 0 && gun.projectiles[0] != null){
            Projectile projectile = gun.projectiles[0].GetComponent<Projectile>();
            if(projectile){
                if(projectile.aoedamage == true){
                    AOEIcon.SetActive(true);
                }

                if(projectile.alwaysCausesFire == true){
                    fireIcon.SetActive(true);
                }

                if(projectile is RicochetProjectile){
                    ricochetIcon.SetActive(true);
                }

                if(projectile.causesVulnerability == true){
                    weakenIcon.SetActive(true);
                }
            }
        }

        // The armor panel appears only for armor above zero.
        if(interactableStats.armor > 0){
            armorText.text = interactableStats.armor.ToString();
            armorPanel.SetActive(true);
        }
        else{
            armorPanel.SetActive(false);
        }

        // color based on rarity
        Material rarityMaterial = GameController.I.upgradeC.GetUpgradeMaterial(rarity);
        Color infoPanelBackgroundColor = GameController.I.upgradeC.GetUpgradeColor(rarity);
        infoPanelBackgroundColor.a = infoPanelBackground.color.a;
        infoPanelBackground.color = infoPanelBackgroundColor;

        // Every material slot on each renderer is replaced with the rarity material; the slot
        // count stays the same.
        MeshRenderer[] childRenderers = prefabInstance.GetComponentsInChildren<MeshRenderer>();
        SkinnedMeshRenderer[] childSkinnedRenderers = prefabInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
        Material[] materials = null;
        
        if(childRenderers.Length > 0){
            for(int i = 0; i < childRenderers.Length; i++){
                materials = childRenderers[i].sharedMaterials;
                for(int j = 0; j < materials.Length; j++){
                    materials[j] = rarityMaterial;
                }
                childRenderers[i].sharedMaterials = materials;
            }
        }

        if(childSkinnedRenderers.Length > 0){
            for(int i = 0; i < childSkinnedRenderers.Length; i++){
                materials = childSkinnedRenderers[i].sharedMaterials;
                for(int j = 0; j < materials.Length; j++){
                    materials[j] = rarityMaterial;
                }
                childSkinnedRenderers[i].sharedMaterials = materials;
            }
        }

        // toggle damage or cooldown panel
        if(item.interactablePrefab.GetComponent<InteractableUpgrade>().canUpgradeDamage){
            damagePanel.SetActive(true);
            cooldownPanel.SetActive(false);
        }
        else{
            damagePanel.SetActive(false);
            cooldownPanel.SetActive(true);
        }
	}

    [PunRPC]
    protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID){
        base.PickupSynced(characterPhotonID, dispenserPhotonID);

        // Clearing forces LateUpdate to rebuild the list from the global slot array.
        availableInteractableSlots.Clear();

        if(trailParticles){
            trailParticles.Stop();
        }
    }

    void DrawLines(){
        // initialize preview models
		if(previewModelsParent.childCount <= 0){
            InstantiatePreviewModels();
        }

        // order interactable slots by distance to item
        availableInteractableSlots = availableInteractableSlots.OrderBy(x => Vector3.Distance(this.transform.position, x.transform.position)).ToList();

        for(int i = 0; i < lines.Length; i++){
            // Slots beyond the number of lines get no line or preview.
            if(i < availableInteractableSlots.Count){
                lines[i].SetPosition(0, transform.position);
                // The end point is lifted one unit above the slot.
                lines[i].SetPosition(1, availableInteractableSlots[i].transform.position + (Vector3.up));

                lines[i].gameObject.SetActive(true);

                // set up preview models
                if(availableInteractableSlots[i].interactableInSlot == null){ // custom y value for the pedistals
                    previewModels[i].transform.position = availableInteractableSlots[i].transform.position;
                }
                else{
                    previewModels[i].transform.position = availableInteractableSlots[i].transform.position + Vector3.up * 3f;
                }
                // GetChild(i) below refers to previewModels[i] only while previewModelsParent
                // holds just these instances in creation order.
                previewModels[i].transform.localScale = availableInteractableSlots[i].interactableScaleMultiplier;
                previewModels[i].transform.rotation = availableInteractableSlots[i].transform.rotation;
                previewModelsParent.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    void InstantiatePreviewModels(){
        if(shopItem == null){
            Debug.LogError("Trying to instantiate preview models for shop item package but no shop item assigned");
            return;
        }

        for(int i = 0; i < lines.Length; i++){
            // instantiate preview models
            GameObject prefabInstance = Instantiate(shopItem.model, previewModelsParent);

            // pick their outline color to be item's rarity color
            Outlinable outlinable = prefabInstance.GetComponent<Outlinable>();
            if(outlinable != null){
                // Each preview is outlined in the color of interactableStats.rarity.
                outlinable.OutlineParameters.Color = GameController.I.upgradeC.GetUpgradeColor(interactableStats.rarity);
                outlinable.enabled = true;
            }
            else{
                Debug.LogWarning("Couldn't find outline component for shop item: " + shopItem);
            }

            // The same line material is put on the preview's renderers and on line i.
            Material rarityLineMaterial = GameController.I.upgradeC.GetUpgradeLineMaterial(interactableStats.rarity);

            // color line material to be item's rarity color
            MeshRenderer[] childRenderers = prefabInstance.GetComponentsInChildren<MeshRenderer>();
            SkinnedMeshRenderer[] childSkinnedRenderers = prefabInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
            Material[] materials = null;
            if(childRenderers.Length > 0){
                for(int j = 0; j < childRenderers.Length; j++){
                    materials = childRenderers[j].sharedMaterials;
                    for(int k = 0; k < materials.Length; k++){
                        materials[k] = rarityLineMaterial;
                    }
                    childRenderers[j].sharedMaterials = materials;
                }
            }

            if(childSkinnedRenderers.Length > 0){
                for(int j = 0; j < childSkinnedRenderers.Length; j++){
                    materials = childSkinnedRenderers[j].sharedMaterials;
                    for(int k = 0; k < materials.Length; k++){
                        materials[k] = rarityLineMaterial;
                    }
                    childSkinnedRenderers[j].sharedMaterials = materials;
                }
            }

            previewModels.Add(prefabInstance);
            // Previews start hidden until DrawLines turns them on.
            prefabInstance.SetActive(false);

            // color line rarity material
            lines[i].sharedMaterial = rarityLineMaterial;
        }
    }

    void GetAvailableInteractableSlots(){
        availableInteractableSlots.Clear();

        // Without a shopItem, the list is left empty.
        if(!shopItem){return;}

        for(int i = 0; i < GameController.I.variables.interactableSlots.Length; i++){
            // A slot qualifies only when its type equals the item's type.
            if(GameController.I.variables.interactableSlots[i].type == shopItem.type){
                availableInteractableSlots.Add(GameController.I.variables.interactableSlots[i]);
            }
        }
    }

    protected override void OnTriggerStay(Collider other){
        base.OnTriggerStay(other);

        // Only uncarried packages refresh the timer, so a carried package's panel is allowed to
        // time out.
        if(other.gameObject.CompareTag("Player") && floorCheck.state != FloorCheck.State.beingCarried){
            timeSinceSuitablePlayerInRange = playerInRangeTime;
        }
    }
}
