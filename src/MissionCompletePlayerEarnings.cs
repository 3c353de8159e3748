/*
 * Fills one row of the mission complete screen with a character's portrait, rewards and combat
 * stats, counting each number up from zero. On enable it resolves the character by index from the
 * player list or from the player ship's bots. If none is found it hides the row; otherwise it
 * resets every text to a white "0" and starts DisplayNumbers. That coroutine staggers one
 * IncrementNumber coroutine per value. Each counter enlarges its text while counting, then may
 * recolor it against the highest values held on the parent MissionCompleteScreen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionCompletePlayerEarnings : MonoBehaviour
{
	private enum CharacterType { player, crew};
	[Header("Characters")]
	[SerializeField]
	private CharacterType characterType = CharacterType.player;
	[SerializeField]
	private int characterIndex = 0;
	[SerializeField]
	private CharacterPortrait characterPortrait;

	[Header("Mission Rewards")]
	[SerializeField]
	private Text experienceText;
	[SerializeField]
	private Text moneyText;

	[Header("Animation")]
	[SerializeField]
	private float startingDelay = 0.5f;
	[SerializeField]
	private int textSizeIncreaseWhenIncrementing = 6;
	[SerializeField]
	private float numberIncrementingDuration = 0.3f;
	[SerializeField]
	private float delayBetweenRows = 0.2f;
	[SerializeField]
	private float delayBetweenSections = 0.5f;
	[SerializeField]
	private bool changeNumbersToPlayerColor = true;

	[Header("Combat Stats")]
	[Tooltip("Text objects that should be updated with character stats")]
	[SerializeField]
	private Text damageText;
	[SerializeField]
	private Text disabledText;
	[SerializeField]
	private Text reloadedText;
	[SerializeField]
	private Text repairedText;
	[SerializeField]
	private Text recoveredText;
	[SerializeField]
	private Text statusesText;

	[Header("Debug")]
	[Tooltip("Character these stats are for")]
	[ReadOnly]
	[SerializeField]
	private Character _character;

	private MissionCompleteScreen missionCompleteScreen;

	void OnEnable()
	{
		if (!missionCompleteScreen)
			missionCompleteScreen = GetComponentInParent<MissionCompleteScreen>();

		// Only players and bots get a portrait; a missing or other character deactivates the row
		// before any counting starts.
		if (character && character is PlayerController)
		{
			PlayerController playerController = (PlayerController)character;
			characterPortrait.UpdatePortrait(character, playerController.playerName);
		}
		else if (character && character is Bot)
		{
			Bot crewmember = (Bot)character;
			string characterName = LocalizationController.I.GetLocalizedValue(crewmember.model.characterName.ToString());
			characterPortrait.UpdatePortrait(character, characterName);
		}
		else
		{
			// No character for this space, disable
			gameObject.SetActive(false);
			return;
		}

		ResetNumbers();
		StartCoroutine(DisplayNumbers());

	}

	public Character character
	{
		get
		{
			// Resolved once and cached in the serialized field. The crew lookup needs the player
			// ship; without it an error is logged and null is returned, which makes OnEnable hide
			// the row.
			if (_character == null)
			{
				if (characterType == CharacterType.player)
				{
					_character = GameController.I.variables.players[characterIndex];
				}
				else if (characterType == CharacterType.crew && GameController.I.variables.playerShip != null)
				{
					_character = GameController.I.variables.playerShip.botController.bots[characterIndex];
				}
				else
					Debug.LogError("Character type not recognized");
			}

			return _character;
		}
	}

	public void ResetNumbers()
	{
		experienceText.text = "0";
		experienceText.color = Color.white;
		moneyText.text = "0";
		moneyText.color = Color.white;
		damageText.text = "0";
		damageText.color = Color.white;
		disabledText.text = "0";
		disabledText.color = Color.white;
		reloadedText.text = "0";
		reloadedText.color = Color.white;
		repairedText.text = "0";
		repairedText.color = Color.white;
		recoveredText.text = "0";
		recoveredText.color = Color.white;
		statusesText.text = "0";
		statusesText.color = Color.white;
	}

	private IEnumerator DisplayNumbers()
	{
		if (startingDelay > 0f)
			yield return new WaitForSeconds(startingDelay);

		// Experience and money count up only for player characters; for bots these rows stay at
		// "0" and only the combat stats run.
		var playerController = character.GetComponent<PlayerController>();

		if (playerController && GameController.I.missionC.currentMission)
		{
			StartCoroutine(IncrementNumber(0, GameController.I.missionC.currentMission.xpReward, experienceText));
		}

		if (delayBetweenRows > 0f)
			yield return new WaitForSeconds(delayBetweenRows);

		if (playerController && GameController.I.missionC.currentMission)
		{
			if (GameController.I.missionC.currentMission.splitMissionRewardEvenly)
			{
				// Splits the total evenly among active players and rounds it, e.g. a reward of
				// 1000 with 3 players gives 333 each.
				int reward = Mathf.RoundToInt((float)GameController.I.missionC.currentMission.missionCompleteReward / (float)GameController.I.variables.activePlayerCount);
				StartCoroutine(IncrementNumber(0, reward, moneyText));
			}
			else
			{
				// Otherwise the row shows what this player earned individually, looked up by
				// player id.
				StartCoroutine(IncrementNumber(0, GameController.I.walletC.rewardsDuringMission[playerController.playerId], moneyText));
			}
		}

		if (delayBetweenSections > 0f)
			yield return new WaitForSeconds(delayBetweenSections);

		if (GameController.I.missionC.currentMission && character.missionStats)
		{
			StartCoroutine(DisplayCombatStats());
		}

		yield return null;
	}

	private IEnumerator DisplayCombatStats()
	{
		// Each counter starts without waiting for the previous one to finish, so rows begin
		// delayBetweenRows apart and overlap while counting.
		StartCoroutine(IncrementNumber(0, Mathf.RoundToInt(character.missionStats.damageDealt), damageText));

		var rowDelay = new WaitForSeconds(delayBetweenRows);

		if (delayBetweenRows > 0f)
			yield return rowDelay;

		StartCoroutine(IncrementNumber(0, character.missionStats.disabledInteractables, disabledText));

		if (delayBetweenRows > 0f)
			yield return rowDelay;

		StartCoroutine(IncrementNumber(0, character.missionStats.reloadedInteractables, reloadedText));

		if (delayBetweenRows > 0f)
			yield return rowDelay;

		StartCoroutine(IncrementNumber(0, character.missionStats.repairedInteractables, repairedText));

		if (delayBetweenRows > 0f)
			yield return rowDelay;

		StartCoroutine(IncrementNumber(0, Mathf.RoundToInt(character.missionStats.recoveredHullDamage), recoveredText));

		if (delayBetweenRows > 0f)
			yield return rowDelay;

		StartCoroutine(IncrementNumber(0, character.missionStats.statusRemovedInteractables, statusesText));

		yield return null;
	}

	private IEnumerator IncrementNumber(int startingNumber, int targetNumber, Text textToUpdate)
	{
		// The step delay spreads the count over numberIncrementingDuration, e.g. a target of 30
		// over 0.3 seconds gives 0.01 seconds per step. A WaitForSeconds resumes no sooner than
		// the next frame, so large targets take longer than the set duration. A target of 0 is
		// treated as a difference of 1 to avoid dividing by zero, and "0" is still shown once.
		int numberDifference = targetNumber - startingNumber;

		if (numberDifference <= 0)
			numberDifference = 1;

		float numberIncrementingDelay = numberIncrementingDuration / numberDifference;

		// Increase font size to prepare for counter going up
		int originalTextSize = textToUpdate.fontSize;
		textToUpdate.fontSize += textSizeIncreaseWhenIncrementing;

		// Loop to count number
		int safetyCheck = 0;
		var delay = new WaitForSeconds(numberIncrementingDelay);

		// Counts inclusively up to targetNumber with one step per yield; safetyCheck ends the loop
		// after 10001 steps and logs an error as the count nears that cap.
		while (startingNumber <= targetNumber && safetyCheck <= 10000)
		{
			// Reward rows get a "+" prefix, while stat rows show the bare number.
			if (textToUpdate == experienceText || textToUpdate == moneyText)
			{
				textToUpdate.text = "+" + startingNumber.ToString();
			}
			else
			{
				textToUpdate.text = startingNumber.ToString();
			}
			
			startingNumber++;
			safetyCheck++;

			if (safetyCheck > 9999)
				Debug.LogError("Mission complete loop error");

			yield return delay;
		}

		textToUpdate.fontSize = originalTextSize;

		if (changeNumbersToPlayerColor)
		{
			textToUpdate.color = ChangeTextColorIfHighestValue(textToUpdate, targetNumber);
		}

		yield return null;
	}

	private Color ChangeTextColorIfHighestValue(Text text, int value)
	{
		Color c = Color.white;
		int highestValue = 0;

		// Experience text matches none of these branches, so its highestValue stays 0 and any
		// positive experience of a player gets colored.
		if (text == moneyText)
		{
			highestValue = missionCompleteScreen.highestMoney;
		}
		else if (text == damageText)
		{
			highestValue = missionCompleteScreen.highestDamage;
		}
		else if (text == disabledText)
		{
			highestValue = missionCompleteScreen.highestDisabled;
		}
		else if (text == reloadedText)
		{
			highestValue = missionCompleteScreen.highestReloaded;
		}
		else if (text == repairedText)
		{
			highestValue = missionCompleteScreen.highestRepaired;
		}
		else if (text == recoveredText)
		{
			highestValue = missionCompleteScreen.highestRecovered;
		}
		else if (text == statusesText)
		{
			highestValue = missionCompleteScreen.highestStatuses;
		}

		// Only player characters are recolored, and only when the value is above zero and ties or
		// beats the screen's highest, so rows where nobody scored stay white.
		if (character && character is PlayerController)
		{
			if (value > 0 && value >= highestValue)
			{
				c = character.model.playerColor;
			}
		}

		return c;
	}
}
