using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using FMODUnity;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Health, damage, repair and bot targeting for one interactable. The owner of the interactable's
/// PhotonView applies each change locally and raises a reliable Photon event so that other clients
/// replay it through the matching ...FromEvent method.
/// </summary>
public class InteractableHealth : MonoBehaviour, IPunObservable
{
	[Tooltip("The canvas panel displaying health information")]
	public InteractableHealthPanel healthPanel;

	[Tooltip("The canvas panel controlling the damage numbers that appear when hit")]
	public InteractableDamagePanel damagePanel;

	[Tooltip("The repair icon that hovers above an interactable")]
	public Tooltip repairTooltip;

	public enum HealthType
    {
		low,
		medium,
		high,
		veryHigh,
		infinite,
		custom
    }


	[Tooltip("Reference to the model used when the interactable is undamaged")]
	public GameObject healthyModel;

    [Tooltip("The material applied to the damaged model when interactable can be repaired to repair hull damage")]
    [SerializeField]
	private Material hullDamageIsRepairableMat;

    [Tooltip("The material applied to the damaged model when fixing the interactable won't repair hull damage")]
    [SerializeField]
    private Material hullDamageNotRepairableMat;

    public enum DamageMaterials
	{
		healthy,
		orange,
		red
	}


	[Tooltip("Reference to the particle system that plays when the interactable is repaired")]
	[SerializeField]
	private ParticleSystem repairParticles;

	[Header("Debug")]
	[Tooltip("Whether or not this interactable currently has properties giving it the ability to take damage")]
	[ReadOnly]
	public bool canTakeDamage = true;

	[Tooltip("The object's current health level")]
	[ReadOnly]
	public float currentHealth = 3f;

	[Header("Targeting")]
	[Tooltip("Whether or not the object can be targeted by the bots")]
	public bool canBeTargetedByBots = true;

	[Tooltip("Which bots, if any, are currently targeting this interactable")]
	[ReadOnly]
	public List<Bot> botsTargetingInteractable = new List<Bot>();

	[Tooltip("Gameobject that is enabled when interactable is being targeted by bot")]
	public GameObject targetedByBotIndicator;

	[Tooltip("If a bot positions the shield over this interactable, they aim for this transform")]
	public Transform shieldPosition;

	[Tooltip("How important bots think this interactable is to aim at if they're prioritising (0 = not at all, 5 = 1st priority)")]
	[Range(0, 5)]
	public int botTargetingPriority = 1;

	[Header("Damage")]
	[Tooltip("If interactable uses % of ship's health instead of upgrade-based health number, what % should be used")]
	[Range(0f, 1f)]
	public float baseMaxRelativeHealth = 0.1f;

	[Tooltip("How long the player needs to hold down the key to repair the object")]
	[SerializeField]
	private int playerRepairTime = 5;

	[Tooltip("How long bots needs to repair the object")]
	[SerializeField]
	private int defaultBotRepairTime = 8;

	[Tooltip("Sound that plays when interactable is repaired")]
	[EventRef]
	[SerializeField]
	private string repairSound = "";

	[Tooltip("Sound that plays when interactable swaps to broken model")]
	[EventRef]
	[SerializeField]
	private string breakingSound = "";

	[Header("Targeting Delegation")]
	[SerializeField]
	private Tooltip aimTargetDelegationIcon;

	[ReadOnly]
	public bool isDelegationAimTarget = false;

	[Header("Critical Hits")]
	[Tooltip("How long after being hit is this interactable vulnerable to a critical hit")]
	[SerializeField]
	private float criticalHitDuration = 1f;

	[Tooltip("How much hull health will be recovered if the object is repaired")]
	[ReadOnly]
	public float currentRepairableHullDamage = 0f;

	[Tooltip("Whether or not the object is currently vulnerable to critical hits")]
	[ReadOnly]
	public bool vulnerableToCriticalHits = false;

	[Tooltip("Whether the interactable is showing its healthy model")]
	[ReadOnly]
	[SerializeField]
	private bool healthyModelActive = true;

	[Tooltip("When critical vulnerability is enabled, which gun caused the damage")]
	[ReadOnly]
	public Gun lastGunThatCausedDamage;

    public enum StatusEffect
    {
		fire,
		slow
    }

	public bool beingTargeted = false;

	[Tooltip("What percentage repaired if the interactable is currently being repaired")]
	[Range(0f, 1f)]
	[ReadOnly]
	[SerializeField]
	private float repairPercentage;

	Interactable _interactable;

	public Interactable interactable
	{
		get
		{
			// Looked up lazily in the parents. Unity's null check also makes a destroyed reference
			// get looked up again.
			if (!_interactable)
			{
				_interactable = GetComponentInParent<Interactable>();
			}
			return _interactable;
		}
	}

	[HideInInspector]
	public InteractableFire interactableFire;

	[HideInInspector]
	public InteractableVulnerability interactableVulnerability;

	[HideInInspector]
	public InteractableSlow interactableSlow;

	IEnumerator autoRepairCoroutine = null;
	IEnumerator criticalHitCoroutine = null;

	[HideInInspector]
	public UnityEvent takeDamageEvent;

	[HideInInspector]
	public UnityEvent completeRepairEvent;

	List<Material[]> modelDefaultMats = new List<Material[]>();
	List<Material[]> modelBrokenMats = new List<Material[]>();



	bool startingHealthSet = false;

	
	private void Awake()
    {
		interactableFire = GetComponent<InteractableFire>();
		interactableVulnerability = GetComponent<InteractableVulnerability>();
		interactableSlow = GetComponent<InteractableSlow>();
    }
    
	private void OnEnable()
	{
		// Subscribed only while enabled, so a disabled interactable ignores damage, repair and
		// cancel events until it is enabled again.
		PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
	}

    private void Start()
    {
		// SetHealthPercent may run before Start, for example when loading a save point. The flag
		// keeps that value from being overwritten with full health.
		if (!startingHealthSet)
        {
			SetHealthPercent(1f);
        }
	}

	//This is used when loading in a gameobject from a save point that needs to retain damage
	public void SetHealthPercent(float healthPercent)
    {
		if (interactable)
        {
			// Scales the upgrade's max health, e.g. maxHealth 40 with healthPercent 0.25 gives 10.
			// At 0 or below the interactable breaks at once.
			currentHealth = interactable.interactableUpgrade.maxHealth * healthPercent;
			if (currentHealth <= 0)
			{
				interactable.BreakInteractable();
				if (repairTooltip)
				{
					repairTooltip.ToggleTooltip(true);
				}
				SwapMaterials(false);
			}
			healthPanel.UpdateTextAndSliders(false, false, false, false);
			// Set only when an interactable was found. Otherwise Start still falls back to full
			// health.
			startingHealthSet = true;
		}
    }

	private void Update()
	{
		//this is for the player repair time
		if (interactable && interactable.state == Interactable.State.beingRepaired && currentHealth < interactable.interactableUpgrade.maxHealth)
        {
			//If the interactable belongs to a player, and that player is holding down the interact button, it will repair
			if (interactable.characterUsingObject is PlayerController && interactable.playerInput != null)
			{
				PlayerController pc = interactable.characterUsingObject as PlayerController;

				if (interactable.playerInput.interactHold)
				{
					interactable.characterUsingObject.model.anim.speed = 1f;
					float repairModifier = pc.playerExperience.repairModifier;
					repairModifier *= pc.buff.currentRepairBuffModifier;
					if (interactableSlow)
                    {
						repairModifier *= interactableSlow.currentRepairModifier;
                    }

					//Does the player have a package equipped that has a modifier for their effect strength?
					if (pc.packageBeingCarried && pc.packageBeingCarried.modForSpecialProperties)
					{
						repairModifier /= pc.packageBeingCarried.modForSpecialProperties.effectModifier;
					}
					// Progress per second is 1 / playerRepairTime / repairModifier. With
					// playerRepairTime 5 and modifier 1 a repair takes 5 s; with modifier 2 it
					// takes 10 s. A larger package effectModifier divides the modifier and so
					// shortens the repair.
					repairPercentage = Mathf.Clamp(repairPercentage + (Time.deltaTime / playerRepairTime / repairModifier), 0f, 1f);
					healthPanel.UpdatePrimarySlider(repairPercentage);
				}
				else
				{
					if (pc.photonView.IsMine)
					{
						// Only the local player's animation freezes while the key is released.
						// Remote copies take their progress from OnPhotonSerializeView.
						interactable.characterUsingObject.model.anim.speed = 0f;
					}
				}
			}
			// Only the owner completes the repair. Other clients receive the completion through
			// the interactableCompleteRepair event.
			if (interactable.photonView.IsMine && repairPercentage >= 1f && currentHealth < interactable.interactableUpgrade.maxHealth)
			{
				CompleteRepair(true, true, 0, interactable.characterUsingObject);
			}
        }
	}

    public void TakeDamage(float damage, bool enableCriticalHitVulnerability, bool blockedByArmor, Gun projectilesGun = null)
    {
		// Non-owners return here and apply the damage only when the owner's event arrives, so each
		// client applies a hit once.
		if (!interactable.photonView.IsMine)
        {
			return;
        }

		// -1 means no gun. PhotonView.Find then finds nothing on the receiving side.
		int gunPhotonID = -1;

		if (projectilesGun != null)
        {
			gunPhotonID = projectilesGun.photonView.ViewID;
        }

		// Applied locally first. The event then goes to the other clients, since
		// RaiseEventOptions.Default sends to others, not to the sender.
		TakeDamageFromEvent(damage, enableCriticalHitVulnerability, blockedByArmor, gunPhotonID);
		// Order and types must match the parser in NetworkingClient_EventReceived: int, float,
		// bool, bool, int.
		object[] setObjectiveData = new object[] { interactable.photonView.ViewID, damage, enableCriticalHitVulnerability, blockedByArmor, gunPhotonID };
		PhotonNetwork.RaiseEvent(NetworkingController.I.interactableTakeDamage, setObjectiveData, RaiseEventOptions.Default, SendOptions.SendReliable);
	}

    protected virtual void TakeDamageFromEvent(float damage, bool enableCriticalHitVulnerability, bool blockedByArmor, int projectilesGunPhotonID)
    {
		if (!canTakeDamage)
        {
			return;
        }

		Gun projectilesGun = null;

		//This is kinda lame, but if the shooter left the game, it gives a NullReferenceException
		PhotonView shooterView = PhotonView.Find(projectilesGunPhotonID);
		if (shooterView)
        {
			projectilesGun = shooterView.GetComponent<Gun>();
        }

		//If the interactable has a unity event that happens when it takes damage, invoke it
		takeDamageEvent.Invoke();

		lastGunThatCausedDamage = projectilesGun;
		bool wasBlockedByArmor = false;
		//If vulnerable, damage is modified by vulnerability bonuses
		if (damage > 0 && interactableVulnerability && interactableVulnerability.currentVulnerabilityModifier > 1f)
		{
			// Vulnerability is applied before armor, e.g. 10 × 1.5 = 15, then armor 2 gives 13.
			damage *= interactableVulnerability.currentVulnerabilityModifier;
		}

		//Potentially, the interactable has armor that reduces damage
		if (damage > 0 && blockedByArmor && interactable.interactableUpgrade && interactable.interactableUpgrade.armor > 0)
		{
			// Armor is a flat reduction floored at 0. Damage 1 against armor 2 becomes 0 but still
			// counts as blocked, so the armor flash still shows.
			damage = Mathf.Clamp(damage - interactable.interactableUpgrade.armor, 0, Mathf.Infinity);
			wasBlockedByArmor = true;
		}

		//If the interactable is part of a ship, pass down some information to the ship
		bool damageIsRepairable = true;
		if (interactable.ship)
		{
			//Sets conditions to check whether the interactable can have its hull damage repaired.
			//First condition is whether the ship type that can be repaired at all: The player's ship can always
			//recover this damage. If the ship is under enemy control, this is controlled at the GameController level.
			if (interactable.ship.shipType != Ship.Type.playerShip && !GameController.I.enemyShipsHaveRepairableHealth)
			{
				damageIsRepairable = false;
			}

			//The interactable's ship will only interact with the damage when the mission's master host picks up on the same event
			if (interactable.ship.photonView.IsMine)
			{
				if (projectilesGun)
				{
					interactable.ship.health.TakeShipDamage(damage, damageIsRepairable, true, projectilesGun);
				}
				else
				{
					interactable.ship.health.TakeShipDamage(damage, damageIsRepairable, false, projectilesGun);
				}
			}	
		}

		//If the interactable has health left, the damage is removed. Interactable will go to 0 health, but is never destroyed, necessarily. 
		if (currentHealth > 0)
		{
			// Health floors at 0. Damage taken after that is still added to repairable hull damage
			// below.
			currentHealth = Mathf.Clamp(currentHealth -= damage, 0, int.MaxValue);
		}

		//Aaaaand, damage taking repairable damage is increased, provided the damage is repairable and it wasn't recorded already
		if (damageIsRepairable)
		{
			// Accumulates across hits, including hits taken while already broken. A full repair
			// hands this whole amount back to the ship.
			currentRepairableHullDamage += damage;
		}

		//Update the health panel UI
		if (damage > 0 && healthPanel.repairCountdownCoroutine == null && interactable.state != Interactable.State.beingRepaired)
		{
			healthPanel.UpdateTextAndSliders(damageIsRepairable, false, damageIsRepairable, true);
		}
        else
        {
			healthPanel.UpdateTextAndSliders(false, false, damageIsRepairable, true);
        }

		//Display the actual health panel (or just repair section of it) when the interactable gets hit with damage
		if (damage > 0 || wasBlockedByArmor)
		{
			if (currentRepairableHullDamage > 0)
			{
				healthPanel.ToggleHealthPanel(true, false);
			}
			else
			{
				healthPanel.ToggleHealthPanel(true, true);
			}

			if (wasBlockedByArmor)
			{
				healthPanel.FlashArmor();
			}
		}

		//If the interactable isn't being repaired, any repair progress is reset
		if (interactable.state != Interactable.State.beingRepaired)
		{
			// Any hit outside a repair throws away partial progress.
			repairPercentage = 0f;
		}

		//Show a string of text above the interactable that highlights the damage that was taken
		if (damage > 0)
		{
			damagePanel.ShowNumber(damage, Vector3.zero, null);
		}

		//If the interactable has no health left, it shows a broken model. Interactable is still usable, but this indicates that its hull damage is somewhat repairable
		if (currentHealth <= 0 && healthyModelActive)
		{
			BreakModel(true);	

			//Update bot observer information
			if (projectilesGun && projectilesGun.lastCharacterToUseObject && projectilesGun.lastCharacterToUseObject.missionStats &&
				interactable.ship && projectilesGun.ship && interactable.ship != projectilesGun.ship)
			{
				projectilesGun.lastCharacterToUseObject.missionStats.disabledInteractables++;
			}		
		}

		//Handle critical hit on a delay
		if (criticalHitCoroutine != null)
        {
			StopCoroutine(criticalHitCoroutine);
        }
		if (enableCriticalHitVulnerability)
        {
			// StartCoroutine cannot run on an inactive object, so inactive interactables get no
			// window.
			if (gameObject.activeInHierarchy)
            {
				criticalHitCoroutine = EnableCriticalHitVulnerability(projectilesGun);
				StartCoroutine(criticalHitCoroutine);
			}		
		}
        else
        {
			vulnerableToCriticalHits = false;
			criticalHitCoroutine = null;
		}
	}

	IEnumerator EnableCriticalHitVulnerability(Gun gun)
	{
		vulnerableToCriticalHits = true;
		yield return new WaitForSeconds(criticalHitDuration);
		vulnerableToCriticalHits = false;
		criticalHitCoroutine = null;
		yield return null;
	}

	/// <summary>
	/// The repair tooltip stays hidden while the interactable is on fire.
	/// </summary>
	public void BreakModel(bool showTooltip)
    {
		interactable.BreakInteractable();
		if (showTooltip)
		{
			if (!interactableFire || !interactableFire.isOnFire)
			{
				if (repairTooltip)
				{
					repairTooltip.ToggleTooltip(true);
				}
			}
		}
		SwapMaterials(false);
	}

	//Reset mesh renderer list for when different models are swapped in
	public void ResetModelMeshes()
	{
		modelMeshes = null;
	}


	private MeshRenderer[] modelMeshes;

	public void SwapMaterials(bool isHealthy)
	{
		if (!healthyModel)
		{
			Debug.LogError(interactable.gameObject + ": Please Check to ensure a model is set on this interactable");
		}
		if (!isHealthy)
        {
			if (interactable.ship)
			{
				AudioController.I.PlayOneShot(breakingSound, transform, interactable.ship.shipType);
			}
		}
		healthyModelActive = isHealthy;

		//Potential support for hull breaches, in which there are two models swapped instead
		if (interactable is HullBreach)
		{
			HullBreach breach = interactable as HullBreach;

			healthyModel.SetActive(isHealthy);
			breach.brokenModel.SetActive(!isHealthy);
		}
		else
		{
			// Renderers and their default material arrays are cached on first use.
			// ResetModelMeshes clears the cache so that a swapped-in model gets read again.
			if (modelMeshes == null && healthyModel != null)
			{
				modelDefaultMats.Clear();
				modelBrokenMats.Clear();

				modelMeshes = healthyModel.GetComponentsInChildren<MeshRenderer>();

				//A paralell list of material arrays is created for each mesh the object uses. The broken materials
				//are created on demand as they are needed.
				for (int i = 0; i < modelMeshes.Length; i++)
				{
					modelDefaultMats.Add(modelMeshes[i].sharedMaterials);
					// Each broken array has the same length as the renderer's material array, so
					// every slot of the mesh is replaced.
					modelBrokenMats.Add(new Material[modelMeshes[i].sharedMaterials.Length]);
				}
			}
			if (modelMeshes != null)
			{
				for (int i = 0; i < modelMeshes.Length; i++)
				{
			        if (isHealthy)
					{
						modelMeshes[i].sharedMaterials = modelDefaultMats[i];
					}
					else
					{
						//Each material in the broken materials list is changed based on whether its hull damage is repairable or not
						for (int j = 0; j < modelBrokenMats[i].Length; j++)
						{
							// The material is chosen when the swap happens. Later changes to
							// repairable damage do not recolour a model that is already broken.
							if (currentRepairableHullDamage <= 0f)
							{
								modelBrokenMats[i][j] = hullDamageNotRepairableMat;
							}
							else
                            {
								modelBrokenMats[i][j] = hullDamageIsRepairableMat;
							}
						}
						modelMeshes[i].sharedMaterials = modelBrokenMats[i];
					}
				}
			}
		}
	}

	public void ToggleBeingTargetedIndicators(bool on, Color targetColor)
	{
		//Turn on the the health bar if the targeting interactable isn't in a critical hit vulnerability mode
		if (on && !vulnerableToCriticalHits)
		{
			if (!healthPanel.panelIsVisible)
            {
				healthPanel.ToggleHealthPanel(on, true);
            }				
		}
		//This interactable controls the targeting outline
		if (interactable.outline)
		{
			interactable.outline.ToggleOutlineComponents(on, targetColor);
		}

		beingTargeted = on;
	}

	public void StartRepair(Character character)
    {
		repairPercentage = 0f;

		// Bot repairs are driven only on the master client. Other clients see the progress through
		// serialization.
		if (character && character is Bot && PhotonNetwork.IsMasterClient)
		{
			if (autoRepairCoroutine != null)
			{
				StopCoroutine(autoRepairCoroutine);
			}
			//The bot is sent to this function to get custom information on their abilities in case they are a repair bot (e.g. a bot getter better at regular repairs or fire repairs)
			Bot bot = character.GetComponent<Bot>();		
			autoRepairCoroutine = AutoRepair(bot);
			StartCoroutine(autoRepairCoroutine);
        }

		//If the interactable is on fire at the time of repairs, it will also be extinguished (Note: it would be good if this didn't render 'takeDamageIsRepairable' null, and we could repair shields for free)
		if (interactableFire && interactableFire.isPreFire)
		{
			// Only a pre-fire is put out when a repair starts.
			interactableFire.ExtinguishFireOrPreFire(character.missionStats, false);
		}

		//Toggle UI on
		healthPanel.UpdateTextAndSliders(false, true, true, false);
		healthPanel.UpdatePrimarySlider(0);
		healthPanel.ToggleHealthPanel(true, false);
	}

	IEnumerator AutoRepair(Bot bot)
	{
		// The loop stops if this client stops being master or health is already full.
		while (PhotonNetwork.IsMasterClient && currentHealth < interactable.interactableUpgrade.maxHealth)
        {
			// Base progress per frame is deltaTime / defaultBotRepairTime, e.g. 8 s with no
			// modifiers. Experience, buff and slow modifiers above 1 lengthen the time, while the
			// package's effectModifier shortens it.
			float options = Time.deltaTime / defaultBotRepairTime;		
			
			if (bot)
            {
				if (bot.experience)
                {
					options /= bot.experience.repairModifier;
                }
				if (bot.buff)
				{
					options /= bot.buff.currentRepairBuffModifier;
				}
				if (bot.packageBeingCarried && bot.packageBeingCarried.modForSpecialProperties)
				{
					options *= bot.packageBeingCarried.modForSpecialProperties.effectModifier;
				}
				if (interactableSlow)
				{
					options /= interactableSlow.currentRepairModifier;
				}
			}
			healthPanel.ToggleHealthPanel(true, true);
			if (bot.IsAtDestination(bot.currentTarget))
			{
				repairPercentage += options;
				if (repairPercentage >= 1f)
				{
					CompleteRepair(true, true, 0, bot);
                }
                else
                {
					healthPanel.UpdatePrimarySlider(repairPercentage);
                }
			}
			else
            {
				// A bot that leaves its destination cancels the repair for everyone, through the
				// cancel event.
				CancelRepair();
				break;
            }
			yield return null;
		}

		autoRepairCoroutine = null;
		yield return null;
    }

	void CompleteRepairFromEvent(bool repairHullDamage, bool showRepairFX, byte specificRepairAmount, int characterPhotonID)
    {
		//First, update any character photon information.
		Character repairingCharacter = null;

		// IDs of 0 or below, including the -1 sent when there is no character, are treated as no
		// repairing character.
		if (characterPhotonID > 0)
        {
			PhotonView photonView = PhotonView.Find(characterPhotonID);
			if (photonView)
			{
				repairingCharacter = photonView.GetComponent<Character>();
			}
		}

		//Depending on if this is a regular/semi-repair or a catch-up 'ranged repair' Do the same for the hull damage
		float repairAmount = currentRepairableHullDamage;
		// 0 means a full repair of all repairable hull damage.
		if (specificRepairAmount > 0)
		{
			// Capped at what is still repairable, e.g. 20 requested with 12 repairable gives 12.
			repairAmount = Mathf.Clamp(specificRepairAmount, 0f, currentRepairableHullDamage);
		}

		//Mission statistic updates in-game (repaired)
		if (repairingCharacter && repairingCharacter.missionStats)
		{
			repairingCharacter.missionStats.repairedInteractables++;
			if (repairHullDamage)
			{
				repairingCharacter.missionStats.recoveredHullDamage += repairAmount;
			}
		}

		// Without hull repair, the ship's repairable damage is still reduced by the same amount.
		if (repairHullDamage)
		{
			//This never apply to recovered hull damage for save point repairs, as it would mess with mission results really easily
			if (interactable.ship)
			{
				interactable.ship.health.RepairDamage(repairAmount, true);
			}

			//Mission statistics for damage repaired (for player ship repairs only)
			if (interactable.ship && interactable.ship.shipType == Ship.Type.playerShip)
			{
				GameController.I.missionC.hullDamageRepaired += repairAmount;
			}
		}
		else
		{
			if (interactable.ship)
			{
				interactable.ship.health.ReduceRepairableDamage(repairAmount);
			}
		}

		//Add current health by repair amount, OR If the interactable is being repaired at a save point to a partial amount, make sure that amount gets taken out of the damage
		bool repairIsComplete = true;
		// A repair is partial only when the amount is below the missing health. With max 30,
		// current 10 and amount 15, health becomes 25. An amount of 20 or more counts as a full
		// repair.
		if (specificRepairAmount > 0 && specificRepairAmount < interactable.interactableUpgrade.maxHealth - currentHealth)
		{
			repairIsComplete = false;
		}

		if (repairIsComplete)
		{
			SwapMaterials(true);
			if (repairTooltip)
			{
				repairTooltip.ToggleTooltip(false);
			}

			//Interactable is either "finished" or has no more hull damage to repair, restore its health and no more repair damage
			currentHealth = interactable.interactableUpgrade.maxHealth;
			currentRepairableHullDamage = 0;
			completeRepairEvent.Invoke();
			interactable.CompleteRepair();
		}
		else
		{
			//Interactable is at a save point and a partial amount was repaired based on repair cost. Add that amout to the interactable's current health.
			if (currentHealth > 0)
			{
				currentHealth = Mathf.Clamp(currentHealth + specificRepairAmount, 0f, interactable.interactableUpgrade.maxHealth);
			}

			currentRepairableHullDamage = Mathf.Clamp(currentRepairableHullDamage - repairAmount, 0f, Mathf.Infinity);
		}

		//Play those awesome repair effects that include a sound and particles
		if (showRepairFX)
		{
			if (interactable.ship)
			{
				AudioController.I.PlayOneShot(repairSound, transform, interactable.ship.shipType);
			}
			repairParticles.Play();

			bool enableSummary = false;
			// The summary stays visible when a partial repair leaves hull damage to recover.
			if (currentRepairableHullDamage > 0)
			{
				enableSummary = true;
			}
			healthPanel.UpdateTextAndSliders(enableSummary, true, true, true);
			healthPanel.ToggleHealthPanel(true, !enableSummary);
		}
		//If not playing the sounds and particles, turn off the health panel features
		else
		{
			healthPanel.UpdateTextAndSliders(false, true, false, false);
			healthPanel.ToggleHealthPanel(false, false);
		}
	}

	public void CompleteRepair(bool repairHullDamage, bool showRepairFX, int specificRepairAmount = 0, Character repairingCharacter = null)
	{
		//Convert the repairing character to its photon ID, or -1 if there is none
		int characterPhotonID = -1;

		if (repairingCharacter)
		{
			characterPhotonID = repairingCharacter.photonView.ViewID;
			//The equipped package should be destroyed when the repair is completed
			if (repairingCharacter.packageBeingCarried != null)
			{
				repairingCharacter.packageBeingCarried.DropAndDestroy();
			}
		}

		// The amount travels as a byte, so values above 255 wrap, e.g. 300 becomes 44. The local
		// call and the event carry the same cast value.
		CompleteRepairFromEvent(repairHullDamage, showRepairFX, (byte)specificRepairAmount, characterPhotonID);
		// Must match the parser's types in order: int, bool, bool, byte, int.
		object[] setObjectiveData = new object[] { interactable.photonView.ViewID, repairHullDamage, showRepairFX, (byte)specificRepairAmount, characterPhotonID };
		PhotonNetwork.RaiseEvent(NetworkingController.I.interactableCompleteRepair, setObjectiveData, RaiseEventOptions.Default, SendOptions.SendReliable);
	}

	void CancelRepairFromEvent()
    {
		repairPercentage = 0f;
		if (currentRepairableHullDamage > 0 && currentHealth < interactable.interactableUpgrade.maxHealth)
		{
			healthPanel.UpdateTextAndSliders(true, false, true);
			healthPanel.ToggleHealthPanel(true, false);
		}
		else
		{
			healthPanel.UpdateTextAndSliders(false, false, true);
			healthPanel.ToggleHealthPanel(true, true);
		}
		healthPanel.UpdatePrimarySlider(0);

		if (autoRepairCoroutine != null)
		{
			StopCoroutine(autoRepairCoroutine);
			autoRepairCoroutine = null;
		}

		// Clearing the input stops Update from adding player repair progress.
		interactable.playerInput = null;
	}

	public void CancelRepair()
    {
		//First stop the repairs just for the master host
		if (autoRepairCoroutine != null)
		{
			StopCoroutine(autoRepairCoroutine);
			autoRepairCoroutine = null;
		}

		CancelRepairFromEvent();
		object[] setObjectiveData = new object[] { interactable.photonView.ViewID };
		PhotonNetwork.RaiseEvent(NetworkingController.I.interactableCancelRepair, setObjectiveData, RaiseEventOptions.Default, SendOptions.SendReliable);

		//If the interactable was originally broken and returned to a broken state while being repaired, swap back to broken model/material
		if (interactableFire && interactableFire.isOnFire)
		{
			interactable.ChangeInteractableState(interactable.characterUsingObject, Interactable.State.unusable);
		}
		else if (currentHealth <= 0)
		{
			interactable.ChangeInteractableState(interactable.characterUsingObject, Interactable.State.broken);
		}
		else
        {
			if (interactable.usableWhenIdle)
			{
				interactable.ChangeInteractableState(interactable.characterUsingObject, Interactable.State.idle);
			}
			else
            {
				interactable.ChangeInteractableState(interactable.characterUsingObject, Interactable.State.unusable);
			}		
		}	
	}

	public void ToggleBotTargetedIndicator(bool on, Bot botTargetingInteractable)
	{
		if (on)
		{
			// The list acts as a set. The indicator stays on until the last targeting bot removes
			// itself.
			if (!botsTargetingInteractable.Contains(botTargetingInteractable))
            {
				botsTargetingInteractable.Add(botTargetingInteractable);
            }
			targetedByBotIndicator.SetActive(true);
		}
		else
		{
			if (botsTargetingInteractable.Contains(botTargetingInteractable))
			{
				botsTargetingInteractable.Remove(botTargetingInteractable);
			}
			if (botsTargetingInteractable.Count <= 0)
            {
				targetedByBotIndicator.SetActive(false);
			}
		}
	}

	public void ToggleBotDelegationTarget(bool on)
    {
		//Turn off any other delegation target on the same ship
		if (on)
        {
			if (interactable.ship)
            {
				// Calling with false never reaches this loop, so there is no recursion. At most
				// one delegation target exists per ship.
				for (int i = 0; i < interactable.ship.interactables.Count; i++)
                {
					if (interactable.ship.interactables[i].interactableHealth)
                    {
						if (interactable.ship.interactables[i].interactableHealth.isDelegationAimTarget)
                        {
							interactable.ship.interactables[i].interactableHealth.ToggleBotDelegationTarget(false);
						}
					}
				}			
			}
		}

		aimTargetDelegationIcon.ToggleTooltip(on);
		isDelegationAimTarget = on;
	}

	private void NetworkingClient_EventReceived(EventData obj)
	{
		if (obj.Code == NetworkingController.I.interactableTakeDamage)
		{
			// The casts below assume the exact boxed types sent by TakeDamage. A mismatch throws
			// an InvalidCastException.
			object[] data = (object[])obj.CustomData;

			int interactableID = (int)data[0];

			//Only interprets damage event if the interactable that communicated with the network is this one
			if (interactable.photonView && interactable.photonView.ViewID == interactableID)
			{
				float damage = (float)data[1];
				bool enableCriticalHitVulnerability = (bool)data[2];
				bool blockedByArmor = (bool)data[3];
				int gunPhotonID = (int)data[4];

				TakeDamageFromEvent(damage, enableCriticalHitVulnerability, blockedByArmor, gunPhotonID);
			}

			//data[0] = interactableID: int
			//data[1] = (float)damage
			//data[2] = (bool)enableCriticalHitVulnerability
			//data[3] = (bool)blockedByArmor
			//data[4] = (int)gunPhotonID
		}
		else if (obj.Code == NetworkingController.I.interactableCompleteRepair)
		{
			object[] data = (object[])obj.CustomData;

			int interactableID = (int)data[0];

			//Only interprets repair event if the interactable that communicated with the network is this one
			if (interactable.photonView && interactable.photonView.ViewID == interactableID)
			{
				bool repairHullDamage = (bool)data[1];
				bool showRepairFX = (bool)data[2];
				// Must be read as a byte, since CompleteRepair sends a byte, not an int.
				byte specificRepairAmount = (byte)data[3];
				int characterPhotonID = (int)data[4];
				CompleteRepairFromEvent(repairHullDamage, showRepairFX, specificRepairAmount, characterPhotonID);
			}

			//data[0] = interactableID: int
			//data[1] = (bool)repairHullDamage
			//data[2] = (bool)showRepairFX
			//data[3] = (byte)specificRepairAmount
			//data[4] = (int)characterPhotonID
		}
		else if (obj.Code == NetworkingController.I.interactableCancelRepair)
		{
			object[] data = (object[])obj.CustomData;
		
			int interactableID = (int)data[0];

			//Only interprets cancelled repair event if the interactable that communicated with the network is this one
			if (interactable.photonView && interactable.photonView.ViewID == interactableID)
			{
				CancelRepairFromEvent();
			}
		}
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		//THis stream allows network syncing of clients
		if (stream.IsWriting)
		{
			// Only repair progress is streamed, written by the PhotonView's owner. Health changes
			// travel through the events above.
			stream.SendNext(repairPercentage);
		}
		else if (stream.IsReading)
		{
			repairPercentage = (float)stream.ReceiveNext();
			// The slider is touched only during a repair, so a stale value does not appear on an
			// idle panel.
			if (interactable && interactable.state == Interactable.State.beingRepaired)
			{
				healthPanel.UpdatePrimarySlider(repairPercentage);
			}
		}
	}

	private void OnDisable()
	{
		// Unsubscribes to match OnEnable. Otherwise a disabled or destroyed component would keep
		// receiving events.
		PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
	}
}
