/*
 * Picks which outcome of a dialogue choice happens. selectedMissionIndex keeps only the outcomes
 * whose tag requirements pass in the dialogue controller. If several remain, it makes a weighted
 * random draw among them using their probability values, seeded from the current mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DialogueChoice
{
	[Header("Dialogue Choice")]
	public string textKey = "ok";

	public DialogueOutcome[] outcomes = new DialogueOutcome[1];
	
	public int selectedMissionIndex
	{
		get
		{
			if(outcomes.Length > 1)
			{
				List<int> possibleIndexes = new List<int>();

				for(int i = 0; i < outcomes.Length; i++)
				{
					if(GameController.I.dialogueC.CheckIfHasTag(outcomes[i].tagsRequired)) possibleIndexes.Add(i);
				}

				if(possibleIndexes.Count <= 0)
				{
					Debug.LogError("Couldn't find possible outcome with correct dialogue tags for dialogue: " + textKey);
					// If no outcome passes its tag check, the error is logged and the first
					// outcome is used anyway.
					return 0;
				}
				else if(possibleIndexes.Count == 1)
				{
					return possibleIndexes[0];
				}
				else
				{
					int chosenIndex = 0;
					float totalProbability = 0;

					for(int i = 0; i < possibleIndexes.Count; i++)
					{
						var possibleOutcome = possibleIndexes[i];
						totalProbability += outcomes[possibleOutcome].probability;
					}

					// Example: two candidates with probabilities 0.5 and 1 give a total of 1.5. A
					// roll of 0.7 passes the running sum 0.5, stops at 1.5 and picks the second
					// candidate.
					float randomNumber = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, totalProbability);
					float cumulativeProbability = 0;

					for(int i = 0; i < possibleIndexes.Count; i++)
					{
						var possibleOutcome = possibleIndexes[i];
						cumulativeProbability += outcomes[possibleOutcome].probability;

						if(randomNumber <= cumulativeProbability)
						{
							// This is a position in possibleIndexes, so it is mapped back to the
							// real outcome index on return.
							chosenIndex = i;
							break;
						}
					}

					return possibleIndexes[chosenIndex];
				}
			}
			else
			{
				// With zero or one outcome, tags are never checked and index 0 is returned.
				return 0;
			}
		}
	}
}
