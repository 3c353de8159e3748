/*
 * Base behaviour for networked ship objects that a character can use or repair, with the state
 * kept in step across clients through a Photon RPC. Callers ask for a change with
 * ChangeInteractableState, which may hand the photon view to the master client and then broadcasts
 * ChangeInteractableStateSynced. Each client then checks the request again, moves the character,
 * sets animation flags and records the new state. Trigger callbacks keep each nearby player's
 * nearbyInteractables list current through PlayerCanInteract, open health or upgrade panels, and
 * end a repair shortly after the repairer leaves. Deactivate, BreakInteractable and CompleteRepair
 * pick the next state from health and fire.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[SelectionBase]
public abstract class Interactable : MonoBehaviourPun
{
	/// <summary>
	/// ChangeInteractableState sends a state as its byte value, so reordering these members changes
	/// what each received byte means.
	/// </summary>
	public enum State
	{
		idle,
		inUse,
		broken,
		beingRepaired,
		unusable
	}

	[Header("Interactable Attributes")]
	[Tooltip("The shop item that contains this interactable's pricing etc")]
	public ShopItem shopItem;

	[Tooltip("Gameobjects that will be scaled by InteractableSlot multiplier (using entire prefab will impact canvas etc)")]
	public Transform[] gameObjectsToScale;

	[Header("Interaction")]
	[Tooltip("If a player highlights this interactable, where should the highlight be positioned (leave blank to default to interactable's position)")]
	public Transform highlightPosition;

	[Tooltip("If the player is carrying an unsuitable package, where should the package be dropped")]
	public Transform packageDropPosition;

	[Tooltip("Whether the interactable is usable when idle, or is automatically set to unusable when not repairable")]
	public bool usableWhenIdle = true;

	[Tooltip("Whether bots are able to use/repair this interactable")]
	public bool usableByBots = true;

	[Header("Player Positioning")]
	[Tooltip("Whether or not the object requires the player to sit in a chair")]
	public bool isChair;

	[Tooltip("The position the player will be transported to when interacting with the object (leave blank if you don't want player to move)")]
	public Transform characterEntryPosition;

	[Tooltip("The position the player will be transported to when leaving the object")]
	public Transform characterExitPosition;

	[Header("Tooltips")]
	public Tooltip arrowTooltip;

	/// <summary>
	/// Only ChangeInteractableStateSynced writes this field; other code reads it through the state
	/// property.
	/// </summary>
	[Header("Debug Interactable")]
	[Tooltip("The current state of the interactable")]
	[SerializeField]
	private State _interactableState;

	/// <summary>
	/// Set when a character starts using or repairing the object, and set back to null when the
	/// state moves to idle, broken or unusable.
	/// </summary>
	[Tooltip("The character currently controlling or repairing the object")]
	[ReadOnly]
	public Character characterUsingObject;

	/// <summary>
	/// Cleared on every change to a state other than idle, then set again on inUse, so after inUse
	/// it survives only into idle.
	/// </summary>
	[Tooltip("The last character to use the interactable (doesn't include repairing)")]
	[ReadOnly]
	public Character lastCharacterToUseObject;

	[Tooltip("If int uses cooldown, this is the current percentage charged")]
	[Range(0f, 1f)]
	public float currentChargePercent = 1f;

	[Tooltip("If a player is using the interactable, what is their inputController")]
	[ReadOnly]
	public PlayerInputController playerInput;

	[Tooltip("Whether players are currently blocked from using the interactable")]
	public bool isLockedForPlayers;

	private InteractableHealth _interactableHealth;

	private InteractableUpgrade _interactableUpgrade;

	[HideInInspector]
	public InteractableBoost interactableBoost;

	[HideInInspector]
	public InteractableSlot interactableSlot;

	private Ship _ship;

	private BotTarget _botTarget;

	private InteractableOutline _outline;

	[HideInInspector]
	public float timeSinceActivated;

	[HideInInspector]
	public UnityEvent activatedEvent;

	/// <summary>
	/// Handle of the pending coroutine that ends a repair after the repairer leaves the trigger. It
	/// is kept so OnTriggerStay can stop it if the player comes back in time.
	/// </summary>
	private IEnumerator triggerRepairExit;

	/// <summary>
	/// Number of frames the repairer may spend outside the trigger before the repair ends. It is
	/// compared against an int loop counter, so 2 means two frames.
	/// </summary>
	private float triggerRepairExitFrames = 2f;

	/// <summary>
	/// Looked up on first access and cached. The lookup runs again on later accesses for as long as
	/// no component is found.
	/// </summary>
	public BotTarget botTarget
	{
		get
		{
			if (_botTarget == null)
			{
				_botTarget = GetComponent<BotTarget>();
			}
			return _botTarget;
		}
	}

	public InteractableOutline outline
	{
		get
		{
			if (_outline == null)
			{
				_outline = GetComponent<InteractableOutline>();
			}
			return _outline;
		}
	}

	public virtual void OnEnable()
	{
		interactableBoost = GetComponent<InteractableBoost>();
		if (highlightPosition == null)
		{
			// Falls back to the object's own transform so highlighting has a position even when
			// none is set in the inspector.
			highlightPosition = base.transform;
		}
	}

	public virtual void Start()
	{
		// Searches this object and its ancestors, so the slot may sit above the interactable in
		// the hierarchy.
		interactableSlot = GetComponentInParent<InteractableSlot>();
	}

	public virtual void Update()
	{
		timeSinceActivated += Time.deltaTime;
		// Pins the user to the entry point every frame while in use, which undoes any movement or
		// physics drift.
		if (characterEntryPosition != null && state == State.inUse && characterUsingObject != null)
		{
			TeleportCharacter(characterUsingObject, characterEntryPosition);
		}
		if (state == State.beingRepaired && (bool)characterUsingObject)
		{
			// Turns the repairer toward the object in the horizontal plane only; the target keeps
			// the repairer's own height, so they don't tilt.
			characterUsingObject.transform.LookAt(new Vector3(base.transform.position.x, characterUsingObject.transform.position.y, base.transform.position.z));
		}
	}

	public virtual Ship ship
	{
		get
		{
			// Climbs the parents, starting with the direct parent, until a Ship is found. The
			// counter stops the climb after about a hundred levels and logs an error from the
			// hundredth step. If no ship is found the result stays null and the climb runs again
			// on the next access.
			if (!_ship)
			{
				Transform transform = base.transform.parent;
				int num = 0;
				while (_ship == null && transform != null && num <= 100)
				{
					Ship component = transform.GetComponent<Ship>();
					if ((bool)component)
					{
						_ship = component;
					}
					else
					{
						// Moves up only when no Ship is found here. Once _ship is set, the loop
						// condition ends the climb.
						transform = transform.parent;
					}
					num++;
					if (num > 99)
					{
						Debug.LogError("Interactable ship component while loop error");
					}
				}
			}
			return _ship;
		}
	}

	public virtual InteractableUpgrade interactableUpgrade
	{
		get
		{
			if (_interactableUpgrade == null)
			{
				_interactableUpgrade = GetComponent<InteractableUpgrade>();
			}
			return _interactableUpgrade;
		}
	}

	public virtual InteractableHealth interactableHealth
	{
		get
		{
			if (_interactableHealth == null)
			{
				// Also searches the children, whereas the upgrade and boost lookups use only this
				// object.
				_interactableHealth = GetComponentInChildren<InteractableHealth>();
			}
			return _interactableHealth;
		}
	}

	/// <summary>
	/// Checks run in order, and the first failing check returns false.
	/// </summary>
	public virtual bool PlayerCanInteract(PlayerController player)
	{
		if (isLockedForPlayers && (!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.upgrade))
		{
			return false;
		}
		if (player.characterState == Character.State.frozen || player.characterState == Character.State.inMedbed || player.characterState == Character.State.usingInteractable || player.characterState == Character.State.repairing)
		{
			return false;
		}
		// Only the player ship's interactables can be used by players.
		if ((bool)ship && ship.shipType != Ship.Type.playerShip)
		{
			return false;
		}
		// A player already using or repairing the object blocks other players, but a bot does not,
		// because ChangeInteractableState lets a player's request take the object over from a bot.
		if ((state == State.inUse || state == State.beingRepaired) && characterUsingObject != null && characterUsingObject is PlayerController)
		{
			return false;
		}
		if ((bool)interactableHealth && (bool)interactableHealth.interactableFire && interactableHealth.interactableFire.isOnFire)
		{
			return false;
		}
		if ((bool)player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.extinguisher)
		{
			return false;
		}
		if ((bool)player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.shopItem)
		{
			return false;
		}
		if ((bool)player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.upgrade)
		{
			return false;
		}
		// A toolbox means a repair, so only a damaged object that no other player holds qualifies.
		// Broken and unusable states don't block a repair.
		if ((bool)player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.toolbox)
		{
			if (!interactableHealth)
			{
				return false;
			}
			if (interactableHealth.currentHealth >= interactableUpgrade.maxHealth)
			{
				return false;
			}
			if ((state == State.beingRepaired || state == State.inUse) && characterUsingObject != null && characterUsingObject is PlayerController)
			{
				return false;
			}
		}
		else if (state == State.unusable || state == State.broken || (state == State.beingRepaired && characterUsingObject is PlayerController) || ((bool)interactableHealth && (bool)interactableHealth.interactableFire && interactableHealth.interactableFire.isPreFire))
		{
			// Without a toolbox the object must be usable: not unusable, not broken, not being
			// repaired by a player and not in pre-fire.
			return false;
		}
		return true;
	}

	public State state => _interactableState;

	/// <summary>
	/// Requests a change for every client instead of applying it here; the change itself happens in
	/// ChangeInteractableStateSynced. Does nothing while this object is inactive in the hierarchy.
	/// </summary>
	public void ChangeInteractableState(Character character, State toState)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// Changes that release the object return the photon view to the master client. Taking the
		// object for use or repair moves ownership in the RPC handler instead.
		if (toState != State.beingRepaired && toState != State.inUse)
		{
			if (base.photonView.Controller != PhotonNetwork.MasterClient)
			{
				base.photonView.TransferOwnership(PhotonNetwork.MasterClient);
			}
		}
		// A player claiming an object that a bot holds first removes the bot through Deactivate.
		// This is skipped when this is a Gun whose manual reload reports that this player is
		// reloading it.
		if (characterUsingObject != null && characterUsingObject is Bot && character != null && character is PlayerController && (toState == State.inUse || toState == State.beingRepaired) && (!(this is Gun) || !((Gun)this).manualReload || !((Gun)this).manualReload.CheckIfBeingReloaded(character)))
		{
			Deactivate();
		}
		byte toStateIndex = (byte)toState;
		// -1 stands for no character, because the handler only looks up ids of zero or more.
		int characterPhotonViewId = -1;
		if (character != null)
		{
			characterPhotonViewId = character.photonView.ViewID;
		}
		// A change to idle goes out with RpcTarget.All, which runs the handler on this client at
		// once. Other states go via the server, so every client, the sender included, applies them
		// in the order the server relays them.
		if (toState == State.idle)
		{
			base.photonView.RPC("ChangeInteractableStateSynced", RpcTarget.All, characterPhotonViewId, toStateIndex);
		}
		else
		{
			base.photonView.RPC("ChangeInteractableStateSynced", RpcTarget.AllViaServer, characterPhotonViewId, toStateIndex);
		}
	}

	/// <summary>
	/// Runs on every client and checks the request again, because the state may have changed since
	/// the request was sent.
	/// </summary>
	[PunRPC]
	public virtual void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
	{
		State state = (State)toStateIndex;
		Character character = null;
		if (characterPhotonViewId >= 0)
		{
			PhotonView photonView = PhotonView.Find(characterPhotonViewId);
			if (photonView != null)
			{
				character = photonView.GetComponent<Character>();
			}
		}
		// A repeat of the current state is ignored. For example, if two characters both ask for
		// inUse, only the request that arrives first takes effect.
		if (state == this.state)
		{
			return;
		}
		if (state == State.inUse || state == State.beingRepaired)
		{
			if (character is PlayerController player && !PlayerCanInteract(player))
			{
				return;
			}
			// A bot may not use a broken object, and no one may use an unusable one.
			if (state == State.inUse && ((character is Bot && this.state == State.broken) || this.state == State.unusable))
			{
				return;
			}
			// The client that owns the character takes ownership of this object's photon view.
			if (!base.photonView.IsMine && character.photonView.IsMine)
			{
				base.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
			}
		}
		if (state != State.idle)
		{
			lastCharacterToUseObject = null;
		}
		if (state == State.inUse)
		{
			activatedEvent.Invoke();
			if (character != null)
			{
				// A carried package that doesn't suit this object is dropped at
				// packageDropPosition before use.
				if ((bool)character.packageBeingCarried && ShouldDropPackage(character))
				{
					character.packageBeingCarried.Drop(null, packageDropPosition.position);
				}
				characterUsingObject = character;
				lastCharacterToUseObject = character;
				character.interactableBeingUsed = this;
				// Only the character's owning client changes the character's state.
				if (character.photonView.IsMine)
				{
					character.ChangeCharacterState(Character.State.usingInteractable);
				}
				if (character is PlayerController)
				{
					playerInput = character.GetComponent<PlayerInputController>();
				}
				if (characterEntryPosition != null)
				{
					TeleportCharacter(character, characterEntryPosition);
				}
				// Chairs play the sitting animation, and every other object except a Dispenser
				// plays the console animation.
				if (isChair)
				{
					character.model.anim.SetBool("Sitting", value: true);
				}
				else if (!(this is Dispenser))
				{
					character.model.anim.SetBool("isUsingConsole", value: true);
				}
			}
			// Starting to use the object closes an open upgrade panel.
			if ((bool)interactableUpgrade && (bool)interactableUpgrade.upgradePanel && interactableUpgrade.upgradePanel.gameObject.activeInHierarchy)
			{
				interactableUpgrade.ToggleUpgradePanel(on: false, null);
			}
			timeSinceActivated = 0f;
		}
		else if (state == State.beingRepaired)
		{
			if (character != null)
			{
				characterUsingObject = character;
				character.interactableBeingUsed = this;
				if (character.photonView.IsMine)
				{
					character.ChangeCharacterState(Character.State.repairing);
				}
				// Set before StartRepair so that the call already sees beingRepaired; the field is
				// set again after the branches.
				_interactableState = state;
				if ((bool)interactableHealth)
				{
					interactableHealth.StartRepair(character);
				}
				if (character is PlayerController)
				{
					playerInput = character.GetComponent<PlayerInputController>();
				}
			}
		}
		else
		{
			if (state == State.idle || state == State.broken || state == State.unusable)
			{
				// A frozen character, or one being sucked out, stays where it is and keeps its
				// character state.
				if ((bool)character && character.characterState != Character.State.beingSuckedOut_botOnly && character.characterState != Character.State.frozen)
				{
					// The exit teleport is skipped when leaving a repair, because the repair
					// branch never moved the character to the entry point.
					if (characterExitPosition != null && this.state != State.beingRepaired && this.state != State.broken)
					{
						TeleportCharacter(character, characterExitPosition);
					}
					if (character.photonView.IsMine)
					{
						character.ChangeCharacterState(Character.State.idle);
					}
				}
				if ((bool)interactableUpgrade && (bool)interactableUpgrade.upgradePanel && interactableUpgrade.upgradePanel.gameObject.activeInHierarchy)
				{
					interactableUpgrade.ToggleUpgradePanel(on: false, null);
				}
				characterUsingObject = null;
				playerInput = null;
			}
			else
			{
				characterUsingObject = null;
				playerInput = null;
			}
		}
		_interactableState = state;
		// An object that isn't usable when idle moves straight on to unusable. Every client sends
		// this request, and the same-state check drops the duplicates.
		if (state == State.idle && !usableWhenIdle)
		{
			ChangeInteractableState(null, State.unusable);
		}
	}

	/// <summary>
	/// A toolbox is kept while the object is damaged or in pre-fire, so a repair can follow. An
	/// upgrade package is kept in all cases, and any other package is dropped.
	/// </summary>
	public virtual bool ShouldDropPackage(Character character)
	{
		if ((bool)character.packageBeingCarried && character.packageBeingCarried.packageType == Package.Type.toolbox)
		{
			if ((bool)interactableHealth && interactableHealth.currentHealth < interactableUpgrade.maxHealth)
			{
				return false;
			}
			if ((bool)interactableHealth && (bool)interactableHealth.interactableFire && interactableHealth.interactableFire.isPreFire)
			{
				return false;
			}
		}
		if ((bool)character.packageBeingCarried && character.packageBeingCarried.packageType == Package.Type.upgrade)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Releases the object and picks the next state. A running repair is handed to CancelRepair
	/// with no state change here; fire makes the object unusable, health of zero or less breaks it,
	/// and otherwise it returns to idle.
	/// </summary>
	public virtual void Deactivate()
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if ((bool)interactableHealth && state == State.beingRepaired)
		{
			interactableHealth.CancelRepair();
		}
		else if ((bool)interactableHealth && (bool)interactableHealth.interactableFire && interactableHealth.interactableFire.isOnFire)
		{
			ChangeInteractableState(characterUsingObject, State.unusable);
		}
		else if ((bool)interactableHealth && interactableHealth.currentHealth <= 0f)
		{
			ChangeInteractableState(characterUsingObject, State.broken);
		}
		else
		{
			ChangeInteractableState(characterUsingObject, State.idle);
		}
	}

	public virtual void TeleportCharacter(Character character, Transform toPosition)
	{
		if (character != null && toPosition != null)
		{
			// Clears the velocity so the rigidbody doesn't carry the character off the new spot.
			character.rb.velocity = Vector3.zero;
			character.transform.position = toPosition.position;
			character.transform.rotation = toPosition.rotation;
		}
		else
		{
			Debug.LogError("Trying to teleport character, character or toPosition missing");
		}
	}

	/// <summary>
	/// Calls the RPC handler directly instead of sending it, so the break is applied only on this
	/// client. An object that is being repaired is not broken.
	/// </summary>
	public virtual void BreakInteractable()
	{
		if (state != State.beingRepaired)
		{
			int viewID = -1;
			if (characterUsingObject != null)
			{
				viewID = characterUsingObject.photonView.ViewID;
			}
			ChangeInteractableStateSynced(viewID, (byte)State.broken);
			if ((bool)interactableBoost)
			{
				interactableBoost.ToggleBoost(on: false, 0f, Upgrade.Type.damage, 0f);
			}
		}
	}

	public virtual void CompleteRepair()
	{
		if (usableWhenIdle)
		{
			ChangeInteractableState(characterUsingObject, State.idle);
		}
		else
		{
			ChangeInteractableState(characterUsingObject, State.unusable);
		}
	}

	/// <summary>
	/// Empty hooks that subclasses can override.
	/// </summary>
	public virtual void PowerUp()
	{
	}

	public virtual void PowerDown()
	{
	}

	public virtual void OnPurchase()
	{
	}

	/// <summary>
	/// Runs each physics step while a collider stays inside the trigger. The PlayerController may
	/// be on the collider's object or on one of its parents.
	/// </summary>
	public virtual void OnTriggerStay(Collider collision)
	{
		if (!collision.gameObject.CompareTag("Player"))
		{
			return;
		}
		PlayerController component = collision.GetComponent<PlayerController>();
		if (!component)
		{
			component = collision.GetComponentInParent<PlayerController>();
		}
		if ((bool)component && component.characterState != Character.State.usingInteractable && component.characterState != Character.State.inMedbed)
		{
			// A toolbox brings up the health panel. Otherwise an idle or unusable object can bring
			// up its upgrade panel.
			if ((bool)component.packageBeingCarried && component.packageBeingCarried.packageType == Package.Type.toolbox)
			{
				if ((bool)interactableHealth && !interactableHealth.healthPanel.panelIsVisible)
				{
					interactableHealth.healthPanel.ToggleHealthPanel(on: true);
				}
			}
			else if ((state == State.idle || state == State.unusable) && (bool)interactableUpgrade && (bool)interactableUpgrade.upgradePanel)
			{
				if ((bool)component.packageBeingCarried && component.packageBeingCarried.packageType == Package.Type.upgrade)
				{
					UpgradePackage component2 = component.packageBeingCarried.GetComponent<UpgradePackage>();
					// Opens the panel for upgrading only when the upgrade type fits and the panel
					// is free or already held by this player.
					if (interactableUpgrade.CheckIfCanAcceptUpgrade(component2.upgrade.type) && ((interactableUpgrade.playerUpgradingInteractable == null && interactableUpgrade.playerInspectingInteractable == null) || (interactableUpgrade.playerUpgradingInteractable && interactableUpgrade.playerUpgradingInteractable == component) || (interactableUpgrade.playerInspectingInteractable && interactableUpgrade.playerInspectingInteractable == component)))
					{
						interactableUpgrade.ToggleUpgradePanel(on: true, component);
					}
				}
				else if ((bool)component.input && component.input.inspectHold && component.packageBeingCarried == null && interactableUpgrade.canBeUpgraded && ((interactableUpgrade.playerUpgradingInteractable == null && interactableUpgrade.playerInspectingInteractable == null) || interactableUpgrade.playerInspectingInteractable == component))
				{
					// Holding inspect with empty hands opens a view-only panel, if the panel is
					// free or this player is already inspecting it.
					interactableUpgrade.ToggleUpgradePanel(on: true, component, inspectOnly: true);
				}
			}
		}
		// Checked again every step, so the list follows changes in this object's state or in the
		// player's package.
		if (PlayerCanInteract(component))
		{
			if (!component.nearbyInteractables.Contains(this))
			{
				component.nearbyInteractables.Add(this);
			}
		}
		else if (component.nearbyInteractables.Contains(this))
		{
			component.nearbyInteractables.Remove(this);
		}
		// Staying in the trigger stops any pending end of repair that OnTriggerExit started.
		if (triggerRepairExit != null)
		{
			StopCoroutine(triggerRepairExit);
			triggerRepairExit = null;
		}
	}

	public virtual void OnTriggerExit(Collider collision)
	{
		if (!collision.gameObject.CompareTag("Player"))
		{
			return;
		}
		PlayerController component = collision.GetComponent<PlayerController>();
		if (!component)
		{
			component = collision.GetComponentInParent<PlayerController>();
		}
		if (!component)
		{
			return;
		}
		if (component.nearbyInteractables.Contains(this))
		{
			component.nearbyInteractables.Remove(this);
		}
		// Leaving during a repair doesn't end it at once. A coroutine ends it after
		// triggerRepairExitFrames frames unless OnTriggerStay stops it first.
		if (state == State.beingRepaired && component == characterUsingObject)
		{
			if (triggerRepairExit != null)
			{
				StopCoroutine(triggerRepairExit);
			}
			triggerRepairExit = DeactivateRepairAfterTriggerSafetyTime();
			StartCoroutine(triggerRepairExit);
		}
		if ((bool)interactableUpgrade && (interactableUpgrade.playerUpgradingInteractable == component || interactableUpgrade.playerInspectingInteractable == component))
		{
			interactableUpgrade.ToggleUpgradePanel(on: false, null);
		}
	}

	/// <summary>
	/// With triggerRepairExitFrames at 2 this yields twice and then calls Deactivate, which cancels
	/// the repair.
	/// </summary>
	private IEnumerator DeactivateRepairAfterTriggerSafetyTime()
	{
		for (int i = 0; i < triggerRepairExitFrames; i++)
		{
			yield return null;
		}
		Deactivate();
		triggerRepairExit = null;
		yield return null;
	}
}
