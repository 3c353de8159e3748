/*
 * Sets up the epilogue by hiding the HUD, player panels, hull display and boss health bars, and by
 * freezing player input and active friendly bots. It then shows one of two ending texts depending
 * on whether the killedNorgMothership dialogue tag is present. EndGame ends the game as a win, at
 * most once.
 */
using UnityEngine;

public class EpilogueMissionController : MonoBehaviour {
	[SerializeField]
	private GameObject norgDefeatedText;
	[SerializeField]
	private GameObject norgSparedText;

	private void Start () {
		GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.none);
		// Hides the shared parent of the player panels, taking every panel under it along.
		GameController.I.variables.hud.playerPanels[0].transform.parent.gameObject.SetActive(false);
		GameController.I.variables.hud.playerHull.gameObject.SetActive(false);
		
		if (GameController.I.variables.activeEnemyShips.Count > 0) {
			for (int i = 0; i < GameController.I.variables.activeEnemyShips.Count; i++) {
				Ship ship = GameController.I.variables.activeEnemyShips[i];
				// Ships lacking a health slider, or with no BossCanvas above it, are skipped.
				if (ship != null && ship.health != null && ship.health.healthSlider != null) {
					BossCanvas bossCanvas = ship.health.healthSlider.GetComponentInParent<BossCanvas>();
					if (bossCanvas != null) {
						bossCanvas.ToggleHealthPanel(false);
					}
				}
			}
		}

		foreach (PlayerController player in GameController.I.variables.players) {
			if (player != null) {
				player.input.inputEnabled = false;
			}
		}

		foreach (Bot bot in GameController.I.variables.playerShip.botController.bots) {
			// Only bots that are set and active in the hierarchy are told to stay still.
			if (bot && bot.gameObject.activeInHierarchy) {
				bot.GetComponent<BotFriendlyModule>().shouldStayStill = true;
			}
		}

		DialogueTagRequirement destroyedLastNorgShip = new DialogueTagRequirement();
		destroyedLastNorgShip.tag = DialogueController.Tag.killedNorgMothership;
		System.Collections.Generic.List<DialogueTagRequirement> requirements = new System.Collections.Generic.List<DialogueTagRequirement> { destroyedLastNorgShip };
		if (GameController.I.dialogueC.CheckIfHasTag(requirements) == true) {
			norgDefeatedText.SetActive(true);
			norgSparedText.SetActive(false);
		} else {
			norgDefeatedText.SetActive(false);
			norgSparedText.SetActive(true);
		}
	}

	public void EndGame () {
		// The gameHasEnded check keeps repeated calls from ending the game twice.
		if (!GameController.I.gameHasEnded) {
			GameController.I.EndGame(true);
		}
	}
}
