/*
 * One possible result of a dialogue choice: the mission it leads to, its speaker, its tag
 * conditions, its weight and the tags it applies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DialogueOutcome
{
	public Mission mission;
	public CharacterSelectController.CharacterName speaker;

	[Tooltip("When this outcome is triggered, should the resulting mission's briefing be shown before the mission?")]
	public bool forceMissionBriefing = false;

	/// <summary>
	/// CheckIfHasTag returns false at the first unmet entry, so every entry must hold. An empty
	/// list always passes.
	/// </summary>
	[Tooltip("Can only trigger if no tags required, or player has been tagged with ANY of the below (only one required, not all)")]
	public List<DialogueTagRequirement> tagsRequired = new List<DialogueTagRequirement>();

	/// <summary>
	/// Used as a relative weight summed across the matching outcomes, so the weights need not add
	/// up to 1.
	/// </summary>
	[Range(0f, 1f)]
	public float probability = 1;

	public string responseTextKey = "";
	
	public List<DialogueController.Tag> tagsAppliedOnOutcome = new List<DialogueController.Tag>();
}
