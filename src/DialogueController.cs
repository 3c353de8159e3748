using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the story tags that make some dialogue outcomes possible or impossible.
/// </summary>
public class DialogueController : MonoBehaviour
{
	//As dialogue choice outcomes are happening in game, will apply relevant tags so future outcomes can be effected by previous outcomes
    public enum Tag { killedPirate, pirateAlly, spacepuffs, hasEmptyCrewSlot, offensiveLootbox, defensiveLootbox, killedNorgMothership, recruitedCrew, hasMinimumFunds }

	[Header("Dialogue Tags")]
	[Tooltip("The tags currently applied to the player")]
	[SerializeField] List<Tag> tags = new List<Tag>();

	[Tooltip("For minimum funds tag, how much should player combined wallets contain")]
	[SerializeField] int minimumFundAmount = 150;
	
    /// <summary>
    /// Adds a new tag if the player doesn't have it already. Also resolves any tag conflicts.
    /// </summary>
    /// <param name="tag">Tag to add</param>
    public void AddTag(Tag tag)
    {	
        // Adding a tag that is already present causes no duplicate, but the conflict rules below
        // still run.
        if(!tags.Contains(tag)) tags.Add(tag);
		

		//Handles conflicting tags
		if(tag == Tag.killedPirate && tags.Contains(Tag.pirateAlly))
		{
			tags.Remove(Tag.pirateAlly);
		}
		else if(tag == Tag.pirateAlly && tags.Contains(Tag.killedPirate))
		{
			 tags.Remove(Tag.killedPirate);
		}
		
		if(tag == Tag.offensiveLootbox && tags.Contains(Tag.defensiveLootbox))
		{
			tags.Remove(Tag.defensiveLootbox);
		}
		else if(tag == Tag.defensiveLootbox && tags.Contains(Tag.offensiveLootbox))
		{
			tags.Remove(Tag.offensiveLootbox);
		}
    }

	/// <summary>
	/// Removes a tag from the player's tag list if it exists
	/// </summary>
	/// <param name="tag">Tag to remove</param>
    public void RemoveTag(Tag tag)
    {
        if(tags.Contains(tag)) tags.Remove(tag);
    }

	/// <summary>
	/// Checks if a set of tags contains a tag
	/// </summary>
	/// <param name="tagsToCheck">A list of tags and whether they're required or not</param>
	/// <returns>True or False for whether player has tag</returns>
    public bool CheckIfHasTag(List<DialogueTagRequirement> tagsToCheck)
    {
	    if(tagsToCheck.Count > 0)
	    {
		    for(int i = 0; i < tagsToCheck.Count; i++)
		    {
				// hasMinimumFunds is never read from the stored list; it is worked out live from
				// the wallets each time.
				if(tagsToCheck[i].tag == Tag.hasMinimumFunds)
				{
					if(tagsToCheck[i].tagRequirement == true && HasMinimumFunds() == false)
					{
						return false;
					}
					else if(tagsToCheck[i].tagRequirement == false && HasMinimumFunds() == true)
					{
						return false;
					}
				}
				else if(tagsToCheck[i].tagRequirement == true && tags.Contains(tagsToCheck[i].tag) == false)
				{
					return false;
				}
				else if(tagsToCheck[i].tagRequirement == false && tags.Contains(tagsToCheck[i].tag) == true)
				{
					return false;
				}
		    }

		    return true;
	    }
	    else
	    {
		    return true;
	    }
    }

	private bool HasMinimumFunds()
	{
		// Strictly greater than: with the default of 150, a combined balance of exactly 150 fails.
		if(GameController.I.walletC.GetTotalBalanceForAllPlayers() > minimumFundAmount) return true;
		
		return false;
	}

	/// <summary>
	/// Adding killedPirate and pirateAlly in enum order leaves only pirateAlly, and adding the two
	/// lootbox tags leaves only defensiveLootbox, so the result is never every tag.
	/// </summary>
	public void AddAllTags()
	{
		foreach(Tag tag in System.Enum.GetValues(typeof(Tag)))
		{
			AddTag(tag);
		}
	}
	
	public void ClearAllTags()
	{
		tags.Clear();
	}
}
