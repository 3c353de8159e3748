using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Interactable bed that holds carried player characters and returns them to play one at a time,
/// first in first out, while the ship has oxygen.
/// </summary>
public class Medbed : Interactable {
	[Tooltip("Where a respawned player will be moved to")]
	[SerializeField] private Transform respawnPosition;
	[Tooltip("Where a player will be moved to while in the medbed")]
	public Transform inMedbedPosition;
	[Tooltip("Whether or not the bedbed will automatically respawn any character transported to it")]
	[SerializeField] private bool autoRespawn;
	[Header("Respawning")]
	[Tooltip("How long it takes from initializing respawn to completion")]
	[SerializeField] private float respawnTime = 5;
	
	[Header("Charging")]
	[SerializeField] private MeshRenderer centerTexture;
	[SerializeField] private float defaultCenterTextureOffset = 0.5f;
	[SerializeField] private float chargedCenterTextureOffset = -0.5f;
	
	[Header("Tooltips")]
	[Tooltip("The sprite that will be displayed if a player is trying to respawn another but the ship doesn't have oxygen")]
	[SerializeField] private Sprite oxygenTooltipSprite;

	[Header("Debug")] [ReadOnly] public int charactersInMedbed = 0;
	[ReadOnly] public Character firstCharacterInMedbed = null;
	[ReadOnly] [SerializeField] private float currentMedbedChargePercent = 0f;
	[ReadOnly] public bool nextCharacterTeleportsInstantly = false;
	private Animator anim;
	
	[HideInInspector] public IEnumerator respawnCoroutine = null;
	
	//--
	
	public override void OnEnable () {
		base.OnEnable();
		anim = GetComponentInChildren<Animator>();
	}
	
	//Interactable range trigger's OnTriggerEnter is sufficient for us
	public override bool PlayerCanInteract (PlayerController player) {
		bool canInteract = false;

		if (player.packageBeingCarried != null) { //Character is carrying a package
			if (player.packageBeingCarried.GetComponent<Package>().packageType == Package.Type.character) { //The package the player is carrying is a character
				canInteract = true; //Player can always put a character in a medbed, regardless of ship oxygen
			}
		} else { //Otherwise, if they're not carrying a package
			// Interacting with an empty hand only starts a respawn, so it needs someone in the
			// bed, no respawn already running and ship oxygen.
			if (charactersInMedbed > 0 && respawnCoroutine == null && ship.health.healthSlider.oxygenMeter.shipHasOxygen) { //There is a character in the medbed, the medbed isn't respawning a character currently, and the ship has oxygen
				canInteract = base.PlayerCanInteract(player); //Player has to be in range, not already interacting, and the ship can't be jumping
			}
		}

		return canInteract;
	}

	/// <summary>
	/// Runs on every client, so the bed state, counter and coroutine are driven the same way
	/// everywhere.
	/// </summary>
	[PunRPC] public override void ChangeInteractableStateSynced (int characterPhotonViewId, byte toStateIndex) {
		base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

		if (toStateIndex == (byte)State.inUse) {
			Character sourceCharacter = null;
			if (characterPhotonViewId >= 0) {
				sourceCharacter = PhotonView.Find(characterPhotonViewId).GetComponent<Character>();
			}

			// sourceCharacter stays null when the id is negative, so this line expects a
			// non-negative view id.
			Package package = sourceCharacter.packageBeingCarried; //Get the carried package

			if (package != null) { //Character is carrying a packag
				if (package.packageType == Package.Type.character) { //Character is carrying a character
					PlayerController character = package.GetComponentInParent<PlayerController>(); //The package character will always be a player controller
					character.StopFreezeTimer(); //Stop the character's freeze timer

					// While a respawn runs, the carried character is not dropped here and the bed
					// count is unchanged.
					if (respawnCoroutine == null) { //If the medbed isn't currently respawning a character
						package.Drop(null, packageDropPosition.position, false); //Drop the package the character is carrying

						// Only the owning client changes the carrier's state, so the change is not
						// issued once per client.
						if (sourceCharacter.photonView.IsMine) {
							sourceCharacter.ChangeCharacterState(Character.State.idle); //Set the source character's state to idle
						}
						
						TransportCharacterToMedbed(character);
						
					}
				}
			} else { //Otherwise character is not carrying a package
				// The empty-handed path respawns the first player found in the bed; the bed is
				// deactivated either way so it is not selected again.
				foreach (PlayerController player in GameController.I.variables.players) {
					if (player != null && player.characterState == Character.State.inMedbed) { //If any player is in a medbed
						if (respawnCoroutine == null) { //If the medbed isn't currently respawning a character
							respawnCoroutine = RespawnCharacter(player); //Invoke the respawn coroutine
							StartCoroutine(respawnCoroutine);
						}
						
						Deactivate();
						return; //Otherwise, return at here to disable the medbed from being selected again
					}
				}
			}

			Deactivate(); //If the interactable can't do anything, deactivate it
		}
	}

	//MEDBED LOGIC--------------------------------------------------------------------------------------------------------/
	public void TransportCharacterToMedbed (Character character) {
		// An empowered bed spends its charge on this one transport and turns it off for every
		// client.
		if (nextCharacterTeleportsInstantly) { //If the medbed is empowered
			outline.ToggleOutlineComponents(true, GameController.I.modC.respawnMod.highlightColor, GameController.I.modC.respawnMod.effectDuration);
			outline.PlayModParticles(GameController.I.modC.respawnMod.material);
			ToggleInstantTeleport(false);
		}
		
		// Only the first arrival is tracked; later ones wait until RespawnCharacter finds them
		// again.
		if (firstCharacterInMedbed == null) { //Track the first character that was put in the medbed since it's the one that'll be respawned first
			firstCharacterInMedbed = character;
		}

		if (character.characterState != Character.State.inMedbed) { //Send the character to the medbed
			character.ChangeCharacterState(Character.State.inMedbed);
		}
		
		TeleportCharacter(character, inMedbedPosition);
		
		// Counted after the teleport; RespawnCharacter decrements it, never below zero.
		charactersInMedbed++; //Increase the medbed's character count
		
		//Determine whether or not the medbed can initialize a respawn
		if (autoRespawn || character is Bot) {
			if (respawnCoroutine == null) {
				respawnCoroutine = RespawnCharacter(firstCharacterInMedbed);
				StartCoroutine(respawnCoroutine);
			}
		} else { //Otherbot, if the medbed isn't configured to auto respawn, enable the arrow tooltip and only allow respawning once all players have been transported to the medbed
			bool allPlayersInMedbed = true;
			PlayerController[] players = ship.GetComponentsInChildren<PlayerController>();
			foreach (Character player in players) {
				if (player != null && player.characterState != Character.State.inMedbed) {
					allPlayersInMedbed = false;
					break;
				}
			}

			if (allPlayersInMedbed) {
				if (respawnCoroutine == null) {
					respawnCoroutine = RespawnCharacter(firstCharacterInMedbed);
					StartCoroutine(respawnCoroutine);
				}
			} else {
				arrowTooltip.ToggleTooltip(true);
			}
		}
	}

	//MODS
	public void ToggleInstantTeleport (bool on) {
		photonView.RPC("ToggleInstantTeleportSynced", RpcTarget.All, on);
	}

	[PunRPC] private void ToggleInstantTeleportSynced (bool on) {
		nextCharacterTeleportsInstantly = on;

		// Only switching off is logged, since that happens when the charge is used.
		if (on == false) { //Update the HUD event log if this was triggered by a medbed respawn
			GameController.I.variables.hud.modsPanel.ModTriggered(GameController.I.modC.respawnMod);
		}
	}

	/// <summary>
	/// Fills the charge over respawnTime seconds, releases the character, picks the next one and
	/// chains another respawn for bots or auto-respawn beds.
	/// </summary>
	IEnumerator RespawnCharacter(Character character) {
		character.StopFreezeTimer(); //Stop the character's freeze timer
		
		// With no oxygen meter the ship counts as having oxygen; without oxygen the character
		// stays in the bed and the count is unchanged.
		if ((ship.health.healthSlider.oxygenMeter == null) || (ship.health.healthSlider.oxygenMeter.shipHasOxygen)) { //If the ship doesn't have oxygen, skip all steps of respawning
			//Ship has oxygen, so fill the respawn meter
			currentMedbedChargePercent = 0f;
			while (currentMedbedChargePercent < 1) {
				// With respawnTime 5 at 60 fps each frame adds about 0.0033, so the fill takes
				// about 300 frames.
				currentMedbedChargePercent += Time.deltaTime/respawnTime;

				// Lerps from the default offset to the charged one; with 0.5 and -0.5 a half
				// charge gives 0.
				float newYOffset = defaultCenterTextureOffset - (defaultCenterTextureOffset - chargedCenterTextureOffset) * currentMedbedChargePercent;
				centerTexture.materials[1].SetTextureOffset("_BaseMap", new Vector2(newYOffset, 0f));
		        
				yield return null;
			}
			//--
			character.ChangeCharacterState(Character.State.idle); //Set the character's state to idle
			
			TeleportCharacter(character, respawnPosition);

			centerTexture.materials[1].SetTextureOffset("_BaseMap", new Vector2(defaultCenterTextureOffset, 0f));

			//Move next character to the first position, hiding arrow guidance tooltip if needed
			Character[] characters = ship.GetComponentsInChildren<Character>();
			foreach (Character c in characters) {
				if (c != null && c.characterState == Character.State.inMedbed) {
					firstCharacterInMedbed = c;
				}
			}
			// Still pointing at the released character means nobody else is waiting, so the
			// tracker and guidance arrow are cleared.
			if (firstCharacterInMedbed == character) {
				firstCharacterInMedbed = null;
				arrowTooltip.ToggleTooltip(false);
			}

			//Update character count
			if(charactersInMedbed > 0) {
				charactersInMedbed -= 1;
			}
		}

		yield return null;
		
		//Prepare medbed for next respawn
		respawnCoroutine = null;
		if (firstCharacterInMedbed != null) {
			if (autoRespawn || firstCharacterInMedbed is Bot) {
				respawnCoroutine = RespawnCharacter(firstCharacterInMedbed);
				StartCoroutine(respawnCoroutine);
			}
		}

		yield return null;
	}

	//INTERACTION EVENTS
	
	//Prevent the player from dropping characters in a medbed since it's for respawning
	public override bool ShouldDropPackage (Character character) {
		bool dropPackage = base.ShouldDropPackage(character);

		if (character.packageBeingCarried.packageType == Package.Type.character) { //A character is being carried, they shouldn't drop it
			dropPackage = false;
		}

		return dropPackage;
	}

	//ANIMATION---------------//
	public override void OnTriggerStay (Collider collision) {
		base.OnTriggerStay(collision);
		
		// The nearby animation plays only when the bed is empty.
		if (collision.gameObject.CompareTag("Player") && !anim.GetBool("playerNearby") && charactersInMedbed <= 0) { //Enable the player being nearby animation bool
			anim.SetBool("playerNearby", true);
		}
	}
	
	public override void OnTriggerExit (Collider collision) {
		base.OnTriggerExit(collision);
		
		if (collision.gameObject.CompareTag("Player")) { //Enable the player not being nearby animation bool
			anim.SetBool("playerNearby", false);
		}
	}
}
