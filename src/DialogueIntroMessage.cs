/*
 * One intro line of a conversation: who speaks it and the localization key of its text.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogueIntroMessage
{
	[Tooltip("Who is sending the message")]
	public CharacterSelectController.CharacterName speaker = CharacterSelectController.CharacterName.shipAI;

	[Tooltip("Key for the text that appears in the message")]
	public string textKey = "";
}
