using UnityEngine;

public class EpilogueSkipPanel : MonoBehaviour {
	private void Update () {
		if (GameController.I.gameHasEnded) {
			return;
		}

		// Don't explicitly list the player so it works in player-agnostic situations like the title screen
		for (int i = 0; i < Rewired.ReInput.players.playerCount; i++) {
			// Several players pressing in one frame are harmless, because the panel deactivates
			// and the gameHasEnded check stops later frames.
			if (Rewired.ReInput.players.GetPlayer(i).GetButtonDown("Skip")) {
				AudioController.I.TriggerEndOfTrack();
				GameController.I.EndGame(true);
				gameObject.SetActive(false);
			}
		}
	}
}
