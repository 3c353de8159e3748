using UnityEngine;
using Photon.Pun;
using CodeStage.AntiCheat.ObscuredTypes;

public class ShipHealth : MonoBehaviourPun {
	[Header("Player Ship")]
	[SerializeField] private ObscuredFloat _playerShipStartingHealth = 30f; //How much HP the player ship has at the beginning of the game (tweaked to account for damage resistance)

	[Header("Hull")]
	[Tooltip("Used only for ships with custom health sliders, this links to a specific instance of a hull health slider that is spawned with the ship")]
	public HullHealthSlider customHealthSlider;
	[SerializeField] private bool useCustomOrBossHullStrength = false;
	[SerializeField] private float customHullStrength = 0f;

	[Header("Damage")]
	public InteractableDamagePanel[] damagePanels; //Assigned in the editor. UI panels that pop up when the ship takes damage
	public bool damageShakesCamera;
	public bool damageRumblesControllers;

	[Header("Death")]
	[Tooltip("Should the gameobject be destroyed when the ship dies")]
	[SerializeField] private bool destroyOnDeath = true;
	[Tooltip("Should game check for mission complete conditions when this ship dies")]
	[SerializeField] private bool deathCanCompleteMission = true;
	public Animator explosionAnim;
	
	//Ship health
	[Tooltip("How much health the ship could recover if all repairable interactable damage was fixed")]
	[ReadOnly] public float currentOrangeDamage;
	[Tooltip("How much health the ship could recover if players fix all of the hull cracks")]
	[ReadOnly] public float currentRedDamage;
	[Tooltip("How much permanent damage has been done to the ship")]
	[ReadOnly] public float currentGreyDamage;

	[Header("Debug")]
	[Tooltip("How much health the ship currently has")]
	[ReadOnly] [SerializeField] private float _currentHullHealth = 30f;
	[ReadOnly] public bool isDead;
	[ReadOnly] public HullHealthSlider healthSlider;
	
	//Components
	private CameraController _camController;
	/// <summary>
	/// Looked up lazily so the main camera is found on first use, not at component load.
	/// </summary>
	private CameraController camController {
		get {
			if (_camController == null) {
				_camController = Camera.main.GetComponent<CameraController>();
			}
			return _camController;
		}
	}
	private Ship _ship;
	public Ship ship {
		get {
			if (_ship == null) {
				_ship = GetComponent<Ship>();
			}
			return _ship;
		}
	}
	private ShipDamageController _damageController;
	public ShipDamageController damageController {
		get {
			if (_damageController == null) {
				_damageController = GetComponentInChildren<ShipDamageController>();
			}
			return _damageController;
		}
	}

	//Events
	[HideInInspector] public UnityEngine.Events.UnityEvent shipStartDeath;
	[HideInInspector] public UnityEngine.Events.UnityEvent shipCompleteDeath;
	[HideInInspector] public UnityEngine.Events.UnityEvent shipHealthChanged;
	[HideInInspector] public TakeRepairableDamageEvent takeRepairableDamage; //Event invoked when ship takes repairable damage, sends damage number to pass along to interactableDamagePanel

	//Grey health tooltip listeners
	private UnityEngine.Events.UnityAction completeMissionListener;
	private UnityEngine.Events.UnityAction openMapListener;

	//Control boss health bar
	private float _maxHealth = 0f;

	public float playerShipStartingHealth {
		get {
			// Rounded to whole HP after the scenario multiplier, e.g. 30 x 1.25 = 37.5 rounds to
			// 38.
			return Mathf.Round(_playerShipStartingHealth * ScenarioController.I.currentScenario.shipHealth);
		}
	}

	//Ship health
	public float currentHullHealth {
		get {
			return _currentHullHealth;
		}
		set {
			_currentHullHealth = value;
			shipHealthChanged.Invoke();
		}
	}
	/// <summary>
	/// _maxHealth is a cache: enemies compute it once from level tables or a custom value, and it
	/// is only recomputed after ResetMaxHealth sets it back to 0.
	/// </summary>
	public float maxHullHealth {
		get {
			if (_maxHealth <= 0f && ship.shipType != Ship.Type.playerShip) {
				// A customHullStrength of 0 means "not set", so it falls back to BossHealth.health
				// and stores that back into customHullStrength.
				if (useCustomOrBossHullStrength) {
					if (customHullStrength == 0f) {
						BossHealth bossHealth = GetComponent<BossHealth>();
						if (bossHealth) {
							customHullStrength = bossHealth.health;
						} else {
							Debug.LogError("Ship using custom health but doesn't have health set or bossHealth component");
						}
					}
					_maxHealth = customHullStrength;
				} else {
					_maxHealth = GameController.I.progressC.graphs.GetXPValue("EnemyShipHealth", Mathf.RoundToInt(ship.shipLevel));
					_maxHealth *= GameController.I.difficultyC.enemyHealthModifier; //Apply difficulty modifier
					_maxHealth *= ScenarioController.I.currentScenario.enemyHealth;
					// The floor of 1 HP is applied before the sector modifier, so the sector
					// percent still scales the result.
					_maxHealth = Mathf.Clamp(_maxHealth, 1, float.PositiveInfinity); //If ship has 0 hp, it should never spawn
					_maxHealth *= GameController.I.sectorC.list.healthMod.GetModifierPercent();
				}
			}

			// Player ships, or enemies whose lookup gave 0, land here; only player ships get a
			// value.
			if (_maxHealth <= 0f) {
				//Player ship
				if (ship.shipType == Ship.Type.playerShip) {
					if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge) {
						_maxHealth = DemoController.I.demoChallengeShipStartingHealth;
					} else {
						_maxHealth = playerShipStartingHealth;
					}
				} else {
					Debug.LogError("Ship max health not found");
				}
			}

			// Returns a rounded value while the cache keeps the unrounded one.
			return Mathf.Round(_maxHealth);
		}
		set {
			// Only player ships may change max health; enemy values always come from the getter's
			// tables.
			if (ship.shipType == Ship.Type.playerShip) {
				_maxHealth = value;
				healthSlider.UpdateSliders(this, true);
			} else {
				Debug.LogError("Trying to set max health for non-player ship - max health should be pulled from level tables");
			}
		}
	}

	private void Awake() {
		if (ship.shipType == Ship.Type.playerShip) {
			healthSlider = GameController.I.variables.hud.playerHull;
		} else {
			if (customHealthSlider) {
				healthSlider = customHealthSlider; //For the ships with custom hull components ie: jade heart, use custom components
			}
		}

		isDead = false;
	}

	void OnEnable() {
		// Enemies with no slider from ShipInstantiation or a custom slider fall back to the first
		// standard enemy slider.
		if (ship.shipType == Ship.Type.enemyShip && !healthSlider) {
			healthSlider = GameController.I.variables.hud.standardEnemyHealthSliders[0];
		}

		//Show grey health tooltip
		if (ship.shipType == Ship.Type.playerShip) {
			// Delegates are stored in fields so OnDisable can remove the exact same instances.
			completeMissionListener = delegate {
				ToggleGreyHealthTooltipIfApplicable(true);
			};
			openMapListener = delegate {
				ToggleGreyHealthTooltipIfApplicable(false);
			};
			GameController.I.missionC.completeMissionEvent.AddListener(completeMissionListener);
			GameController.I.missionC.openMap.AddListener(openMapListener);
		}
	}

	void Start() {
		//On new game set ship hp to full, after that load it from save
		if (ship.shipType != Ship.Type.playerShip) {
			currentHullHealth = maxHullHealth;
		} else {
			// A player ship whose values were loaded from a save keeps the loaded health instead
			// of being refilled.
			if (!GameController.I.playerShipC.variablesLoaded && !SaveController.I.autosaveController.currentlyLoadingFromSave) {
				currentHullHealth = maxHullHealth;
			}
		}

		if (healthSlider) {
			healthSlider.ResetSliders(this);
		}
	}

	/// <summary>
	/// Clears the cache so the next maxHullHealth read recomputes it, e.g. after shipLevel changes.
	/// </summary>
	public void ResetMaxHealth() {
		_maxHealth = 0f;
	}

	public void TakeShipDamage(float damage, bool damageIsRepairable, bool canShakeCamera = true, Gun projectilesGun = null) {
		// Only the owning client sends the damage; the RPC targets All, so the owner also applies
		// it through TakeShipDamageSynced.
		if (!photonView.IsMine) {
			return;
		}

		// A view ID of -1 tells the receiver there was no source gun.
		int viewId = -1;
		if (projectilesGun != null) {
			viewId = projectilesGun.photonView.ViewID;
		}
		photonView.RPC("TakeShipDamageSynced", RpcTarget.All, damage, damageIsRepairable, canShakeCamera, viewId);
	}

	[PunRPC]
	private void TakeShipDamageSynced(float damage, bool damageIsRepairable, bool canShakeCamera, int projectilesGunViewId) {
		// Runs on every client; damage after death or game end is dropped, so StartDeath cannot be
		// triggered twice here.
		if (isDead || GameController.I.gameHasEnded) {
			return; //Ship doesn't take damage if they are already dead
		}
		
		//Get gun
		Gun projectilesGun = null;
		if (projectilesGunViewId >= 0) {
			GameObject photonViewGo = PhotonView.Find(projectilesGunViewId).gameObject;
			projectilesGun = photonViewGo.GetComponent<Gun>();
		}

		//Shake camera
		if (damage > 0f && damageShakesCamera && canShakeCamera) {
			camController.ShakeCamera(CameraController.ShakeType.small);
		}

		//Controller rumble
		if (damage > 0f && damageRumblesControllers && canShakeCamera) {
			for (int i = 0; i < GameController.I.variables.players.Length; i++) {
				if (GameController.I.variables.players[i] && GameController.I.variables.players[i].floorCheck.state == FloorCheck.State.onFloor) {
					GameController.I.variables.players[i].input.RumbleController(PlayerInputController.RumbleIntensity.medium, PlayerInputController.RumbleDuration.medium, 0f);
				}
			}
		}

		//Remove damage
		if (damage > 0f) {
			// Health never drops below 0 or rises above max, even for large hits.
			currentHullHealth = Mathf.Clamp(currentHullHealth - damage, 0, maxHullHealth);
			
			//Track repairable damage that resets after ship health panel disables
			if (damageIsRepairable) {
				currentOrangeDamage = Mathf.Clamp(currentOrangeDamage + damage, 0, maxHullHealth);
				takeRepairableDamage.Invoke(damage);
			}

			//Track irreparable damage
			if (!damageIsRepairable && damageController) {
				float grey = 0f; //Grey damage can't be repaired doesn't show in the tutorial
				if (!GameController.I.missionC.currentMission || GameController.I.missionC.currentMission != GameController.I.missionC.intro) {
					// Grey damage is rounded to two decimals, e.g. 7 damage x 0.15 = 1.05 grey, so
					// the running total does not gather float noise.
					grey = Mathf.Round(damage * damageController.permanentDamagePercent * 100f) / 100f; //Round grey damage to prevent gray damage going into infinite decimals
					damageController.ShowPermanentDamage(damage * damageController.permanentDamagePercent);
				}
				// The red ceiling is max minus grey, so red plus grey can never exceed max health.
				currentGreyDamage += grey;
				// Red gets the part of the hit that is not grey, e.g. 7 damage with 1.05 grey adds
				// 5.95 red.
				currentRedDamage = Mathf.Clamp(currentRedDamage + damage - grey, 0, maxHullHealth - currentGreyDamage);
				
				damageController.ShowDamageIndicators();
			}

			if (healthSlider != null && healthSlider.gameObject.activeInHierarchy) {
				healthSlider.UpdateSliders(this, true);
			}
			
			//Damage dealt tracking (works for all enemies, not just bosses)
			if (projectilesGun && projectilesGun.lastCharacterToUseObject && projectilesGun.lastCharacterToUseObject.missionStats && ship && projectilesGun.ship && ship != projectilesGun.ship) {
				projectilesGun.lastCharacterToUseObject.missionStats.damageDealt += damage;
			}
		}
		//Damage dealt tracking (When enemy ship takes damage)
		if (projectilesGun && projectilesGun.ship && projectilesGun.ship == GameController.I.variables.playerShip && ship && ship.shipType != Ship.Type.playerShip) {
			GameController.I.missionC.damageDealt += damage;
			AchievementController.I.list.DealDamage(damage);
		}

		//Damage taken tracking (When player ship takes damage), this also tracks friendly fire damage
		if (ship.shipType == Ship.Type.playerShip) {
			AchievementController.I.list.TakeDamage(damage);

			//Track when player ship damages itself - Fucking players...
			if (damage > 0f && projectilesGun && projectilesGun.ship == ship && projectilesGun.lastCharacterToUseObject && projectilesGun.lastCharacterToUseObject.photonView.IsMine) {
				AchievementController.I.list.FriendlyFire();
			}
		}

		// Hull health at or below 0 starts death on every client that ran this RPC.
		if (currentHullHealth <= 0f && !isDead) {
			StartDeath();
		}
	}

	public void ShowDamageNumbers(float damage, Vector3 position, Gun projectilesGun) {
		if (damage <= 0f) {
			return;
		}

		if (damagePanels.Length == 0) {
			Debug.LogError("Ship has no damage panels to show projectile damage numbers");
		}

		// Panel 0 is used by default; panel 1 is used only when panel 0 is already showing numbers
		// from a different gun. Needs at least two panels in that case.
		int index = 0;
		if (damagePanels[index].CheckIfDisplayingNumbers()) {
			if (damagePanels[0].lastGunToDoDamage != projectilesGun) {
				index = 1;
			}
		}
		damagePanels[index].ShowNumber(damage, position, projectilesGun);
	}
	
	public void ReduceRepairableDamage(float amount) {
		// Only the master client sends this, so the change is applied once through the RPC on all
		// clients.
		if (!PhotonNetwork.IsMasterClient) {
			return;
		}

		photonView.RPC("ReduceRepairableDamageSynced", RpcTarget.All, amount);
	}

	[PunRPC]
	private void ReduceRepairableDamageSynced(float amount) {
		if (isDead) {
			return;
		}

		// Turns repairable (orange) damage into hull (red) damage, with a share becoming
		// permanent, e.g. amount 10 at 0.2 gives 2 grey, orange -10, red +8.
		float grey = 0f;
		if (!GameController.I.missionC.currentMission || GameController.I.missionC.currentMission != GameController.I.missionC.intro) {
			grey = Mathf.Round(amount * damageController.permanentDamagePercent * 100f) / 100f; //Round grey damage to prevent gray damage going into infinite decimals
			damageController.ShowPermanentDamage(amount * damageController.permanentDamagePercent);
		}
		currentGreyDamage += grey;

		currentOrangeDamage = Mathf.Clamp(currentOrangeDamage - amount, 0f, maxHullHealth);
		currentRedDamage = Mathf.Clamp(currentRedDamage + amount - grey, 0f, maxHullHealth - currentGreyDamage);

		if (healthSlider != null && healthSlider.gameObject.activeInHierarchy) {
			healthSlider.UpdateSliders(this, true);
		}
		
		if (damageController) {
			damageController.ShowDamageIndicators();
		}
	}

	//Used when picking up a health crate internal item
	public void IncreaseMaxHealth(float toAmount) {
		if (toAmount > maxHullHealth) { //Max health only goes up
			maxHullHealth = toAmount;
		} else {
			Debug.LogError("Ship health updated but toAmount lower/equal to fromAmount");
		}
	}

	//Note: Repair Damage uses photonview to check if its been run yet, and when running with AI and fixing broken interactables the photonview hasn't been set yet for my ships
	public void RepairDamage(float repairAmount, bool fixRepairableDamage = false, bool updateDamageIndicators = false) {
		if (isDead) {
			return;
		}

		//Send repair remotely
		if (photonView.IsMine && repairAmount > 0f) {
			photonView.RPC("RepairDamageSynced", RpcTarget.All, repairAmount, fixRepairableDamage, updateDamageIndicators);
		}
	}
	
	[PunRPC]
	private void RepairDamageSynced(float repairAmount, bool fixRepairableDamage, bool updateDamageIndicators) {
		//Increase health
		currentHullHealth = Mathf.Clamp(currentHullHealth + repairAmount, 0, maxHullHealth - currentGreyDamage);

		//Reduce hull damage
		float remainder = repairAmount;
		if (fixRepairableDamage) {
			currentOrangeDamage = Mathf.Clamp(currentOrangeDamage - remainder, 0f, maxHullHealth - currentGreyDamage);
			// remainder is not read after this line in either branch.
			remainder = Mathf.Clamp(remainder - currentOrangeDamage, 0, float.PositiveInfinity);
		} else {
			currentRedDamage = Mathf.Clamp(currentRedDamage - remainder, 0f, maxHullHealth - currentGreyDamage);
		}

		if (healthSlider != null && healthSlider.gameObject.activeInHierarchy) {
			healthSlider.UpdateSliders(this, true);
		}

		if (damageController && updateDamageIndicators) {
			damageController.HideDamageIndicators();
		}
	}

	public void StartDeath() {
		shipStartDeath.Invoke();

		// In the intro mission the player ship returns before isDead is set, so it cannot die
		// there, but shipStartDeath has already fired.
		if (ship.shipType == Ship.Type.playerShip) {
			if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission == GameController.I.missionC.intro) {
				return;
			}
		}

		// Set before the rest of the teardown so later damage RPCs are ignored.
		isDead = true;

		explosionAnim.SetTrigger("explode");

		if (ship.shipType == Ship.Type.enemyShip) {
			GameController.I.variables.activeEnemyShips.Remove(ship);
			GameController.I.missionC.enemiesKilled += 1;
		}

		currentHullHealth = 0f;
		currentOrangeDamage = 0f;

		if (healthSlider != null) {
			healthSlider.UpdateSliders(this, true);
		}

		if (ship.packagesParent.childCount > 0) {
			for (int i = 0; i < ship.packagesParent.childCount; i++) {
				// Assumes every child of packagesParent has a Package component.
				ship.packagesParent.GetChild(i).GetComponent<Package>().DropAndDestroy();
			}
		}

		if (ship.shipType == Ship.Type.playerShip) {
			// A dead player ship clears its autosave so the run cannot be reloaded.
			SaveController.I.autosaveController.ClearAutosaveFile();
		}
	}

	public void CompleteDeath() {
		//RPC to match what other users see, allows enemies to detonate only after visible explosion pieces finishing flying away
		if (photonView.IsMine) {
			// AllViaServer sends the call through the server so every client, including the
			// sender, runs it in the same order as other RPCs.
			photonView.RPC("CompleteDeathSynced", RpcTarget.AllViaServer);
		}
	}

	[PunRPC]
	public void CompleteDeathSynced() {
		//If mission complete determines when the boss ship timer runs out and the level is considered complete - annoying exception
		if (ship.shipType == Ship.Type.playerShip && !GameController.I.gameHasEnded) {
			GameController.I.EndGame(false);
		} else {
			if (deathCanCompleteMission && CheckIfLastEnemyDied()) {
				// The epilogue mission completes the whole game instead of a single mission.
				if (GameController.I.missionC.currentMission.type != Mission.Type.epilogue) {
					GameController.I.missionC.CompleteMission(true);
				} else {
					GameController.I.missionC.CompleteGame();
				}

				if (customHealthSlider) {
					BossCanvas bossCanvas = customHealthSlider.GetComponentInParent<BossCanvas>();
					if (bossCanvas) {
						bossCanvas.ToggleHealthPanel(false);
					}
				}
			}
		}

		shipCompleteDeath.Invoke();

		// Only the owner may call PhotonNetwork.Destroy, which removes the object on all clients.
		if (destroyOnDeath && photonView.IsMine) {
			PhotonNetwork.Destroy(gameObject);
		}
	}

	public void RepairAllInteractables(bool repairHullDamage, bool repairBrokenInteractables, bool playRepairParticles = true) {
		for (int i = 0; i < ship.interactables.Count; i++) {
			//Repair damaged
			InteractableHealth interactableHealth = ship.interactables[i].interactableHealth;
			if (interactableHealth && interactableHealth.currentHealth < ship.interactables[i].interactableUpgrade.maxHealth) {
				// Broken interactables are repaired only when repairBrokenInteractables is true;
				// damaged but working ones always are.
				if (ship.interactables[i].state != Interactable.State.broken) {
					interactableHealth.CompleteRepair(repairHullDamage, playRepairParticles, 0);
				} else if (repairBrokenInteractables) {
					interactableHealth.CompleteRepair(repairHullDamage, playRepairParticles, 0);
				}
			}

			//Put out fires
			if (interactableHealth && interactableHealth.interactableFire && interactableHealth.interactableFire.isOnFire) {
				interactableHealth.interactableFire.ExtinguishFireOrPreFire();
			}

			if (repairBrokenInteractables && currentOrangeDamage > 0f) {
				Debug.LogError("Repairing all interactables didn't fix all repairable damage: " + currentOrangeDamage);
			}
		}
	}

	//Check if this ship is the last enemy - usually so their death can show the win screen
	public bool CheckIfLastEnemyDied() {
		//Don't do this check if ship is a neutral standing boss
		if (GameController.I.missionC.currentMission && ship.shipType == Ship.Type.enemyShip) {
			Mission.Type type = GameController.I.missionC.currentMission.type;
			if (type == Mission.Type.combat || type == Mission.Type.combat_challenging || type == Mission.Type.boss || type == Mission.Type.survival || type == Mission.Type.epilogue) {
				// Works only if StartDeath has already removed this ship from activeEnemyShips.
				if (GameController.I.variables.activeEnemyShips.Count <= 0) {
					return true;
				}
			}
		}
		return false;
	}

	//Show grey health tooltip after landing on a planet or opening the map
	void ToggleGreyHealthTooltipIfApplicable(bool on) {
		// Shown at most once per game and only when grey damage is above 0.5; any other call hides
		// the tooltip.
		if (on && !GameController.I.greyDamageTooltipShown && currentGreyDamage > 0.5f) {
			StartCoroutine(EnableGreyHealthTooltip());
		} else {
			GameController.I.variables.hud.greyDamageTooltip.SetActive(false);
		}
	}
	System.Collections.IEnumerator EnableGreyHealthTooltip() {
		// The one second delay lets the mission-complete or map screen appear first.
		yield return new WaitForSeconds(1f);
		GameController.I.variables.hud.greyDamageTooltip.SetActive(true);
		GameController.I.greyDamageTooltipShown = true;
		yield return null;
	}

	void OnDisable() {
		if (ship.shipType == Ship.Type.playerShip) {
			GameController.I.missionC.completeMissionEvent.RemoveListener(completeMissionListener);
			GameController.I.missionC.openMap.RemoveListener(openMapListener);
		}
	}
}
