/*
 * Asset holding one conversation: intro messages, then the player's response choices.
 */
using UnityEngine;

[CreateAssetMenu]
public class DialogueObject : ScriptableObject
{
	[Header("Intro Dialogue")]
	public DialogueIntroMessage[] introMessages;

	[Header("Dialogue Choices")]
	[Tooltip("Player dialogue response options (max 3)")]
    public DialogueChoice[] dialogueChoices;
}
