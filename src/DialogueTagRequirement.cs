/*
 * One tag condition: the tag must be present, or absent when tagRequirement is false.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogueTagRequirement
{
	public DialogueController.Tag tag;
	
	[Tooltip("Whether the tag is required, or NOT having the tag is required")]
	public bool tagRequirement = true;
}
