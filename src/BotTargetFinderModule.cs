/*
 * Chooses a bot's next task on the master client by scoring candidate targets, where a lower
 * number means more urgent. FindTopPriorityTarget returns a delivery target at once for a bot
 * carrying a package that has somewhere to go. Otherwise it gathers eligible loose packages and
 * usable interactables into potentialTargets, in random order, and skips any target another bot
 * already holds. Where a task first needs an extinguisher, toolbox or ammo, it swaps in a
 * dispenser. It then returns the smallest priority. TryToFindHigherPriorityTarget reuses this
 * search to interrupt a current task, and FindRandomTarget supplies an idle target.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class BotTargetFinderModule : MonoBehaviour
{
    private Bot _bot;
    private Bot bot { get { if (_bot == null) { _bot = GetComponent<Bot>(); } return _bot; } }

    [Header("Searching")] // ------------------------------------------------------
    [SerializeField] private bool includeShieldsInTargetSearch = true;
    [SerializeField] private bool includeBuffsInTargetSearch = true;

    [Header("Potential Targets")] // ----------------------------------------------
    [SerializeField] private List<BotTargetPriority> potentialTargets = new List<BotTargetPriority>();

    public virtual BotTargetPriority FindTopPriorityTarget()
	{
        // Target choice runs on the master client only; other clients get null.
        if (!PhotonNetwork.IsMasterClient)
		{
            return null;
		}

        // The list is a field reused across searches, so it is cleared first; the delivery return
        // below leaves it empty.
        potentialTargets.Clear();
		if (bot.packageBeingCarried) // deliver package target is always top priority for bots carrying a package
		{
            Interactable interactable = bot.packageModule.FindInteractableToUsePackageOn(bot.packageBeingCarried.packageType);
			if (interactable)
			{
                // Priority 1 matches what CalculatePriority gives a favorite, and
                // TryToFindHigherPriorityTarget never interrupts a task at 1 or below. With
                // nowhere to deliver, the search falls through to the normal candidates.
                return new BotTargetPriority(interactable.botTarget, 1);
			}
		}

        Transform packageParent = bot.ship.packagesParent;
        if (packageParent.childCount > 0)
		{
			foreach (Transform packageTransform in packageParent)
			{
                Package package = packageTransform.GetComponent<Package>();
				if (package && package.botTarget != null && package.botTarget.PackageCanBePickedUp(bot)
                    && !OtherBotsDoingTask(package.botTarget))
				{
                    // The favorite package is added here whatever its distance or usefulness. If
                    // it is also a bomb or a nearby usable package, it gets a second identical
                    // entry below, which leaves the sort result unchanged.
                    if (bot.favoriteTarget != null && bot.favoriteTarget.package && bot.favoriteTarget.package == package) // always add the package if it is a favorite target
					{
                        BotTargetPriority favoritePriority = new BotTargetPriority(package.botTarget, CalculatePriority(package.botTarget));
                        potentialTargets.Add(favoritePriority);
					}

					// Bombs skip the distance and usability checks when the bot may carry them.
					// Other packages need canPickupNearbyPackages and must lie within
					// nearbyPackageRadius of this bot.
					if (bot.packageModule.canPickupBombs && package is BombPackage) // always add bombs if bot bot can pickup
					{
                        BotTargetPriority bombTargetPriority = new BotTargetPriority(package.botTarget, CalculatePriority(package.botTarget));
                        potentialTargets.Add(bombTargetPriority);
					}
					else if (bot.packageModule.canPickupNearbyPackages && Vector3.Distance(transform.position, package.transform.position) <= bot.packageModule.nearbyPackageRadius)
					{
						if (bot.packageModule.FindInteractableToUsePackageOn(package.packageType) != null) // and other packages if they're nearby and usable
						{
                            BotTargetPriority packageTargetPriority = new BotTargetPriority(package.botTarget, CalculatePriority(package.botTarget));
                            potentialTargets.Add(packageTargetPriority);
						}
					}
				}
			}
		}

		// A shuffled copy is walked so that, among equal priorities, the target that ends up first
		// varies between searches. The ship's own list is not reordered.
		List<Interactable> interactables = RandomizeInteractableList(bot.ship.interactables);
        for (int i = 0; i < interactables.Count; i++)
		{
            BotTarget botTarget = interactables[i].botTarget;
            bool isValidTarget = false;
            if (botTarget != null)
            {
                if (botTarget.CanBeUsed(bot) || bot.repairModule.ShouldRepair(botTarget.interactable) || botTarget.CanBeExtinguished(bot, false)) // checking if the target is actually something the bot can do before checking priority, since priority is calculated on a concept of health percent as well, making 100% healthy things irrelevant
                {
                    isValidTarget = true;
                }
                // An assigned favorite stays a candidate even with nothing to do, unless the
                // settings let crew take other tasks while assigned.
                if (bot.favoriteTarget != null && bot.favoriteTarget == botTarget && !SettingsController.I.crewCanDoOtherTasksWhileAssigned)
				{
                    isValidTarget = true;
                }
            }

            if (isValidTarget)
			{
                BotTargetPriority targetPriority = new BotTargetPriority(botTarget, CalculatePriority(botTarget));
                // The returned target becomes the dispenser while the priority stays the final
                // task's. For example, a burning interactable scored 3 comes back as an
                // extinguisher dispenser at priority 3.
                BotTarget waypointTarget = FindWaypointTarget(botTarget.interactable);
                if (waypointTarget != null)
                {
                    targetPriority.target = waypointTarget;
                }

                // Shields and buff dispensers excluded by the inspector toggles are still kept
                // when they need repair or extinguishing.
                if (!ShouldSkipIfNotRepairing(botTarget.interactable) || bot.repairModule.ShouldRepair(botTarget.interactable) || botTarget.CanBeExtinguished(bot, false))
				{
                    if (!OtherBotsDoingTask(botTarget))
                    {
                        potentialTargets.Add(targetPriority);
                    }
                }
			}
		}

		if (potentialTargets.Count > 0)
		{
            // Ascending order puts the most urgent first. For example, priorities 4, 1, 3 sort to
            // 1, 3, 4, and the priority-1 entry is returned.
            potentialTargets.Sort((p2, p1) => p2.priority.CompareTo(p1.priority));
            return potentialTargets[0];
		}

        return null;
	}

    /// <summary>
    /// Returns true for targets the bot should take only when they need repair or extinguishing. A
    /// null interactable is always skipped, and the favorite's interactable never is.
    /// </summary>
    private bool ShouldSkipIfNotRepairing(Interactable interactable)
	{
        if (interactable == null)
		{
            return true;
		}

        if (bot.favoriteTarget && bot.favoriteTarget.interactable == interactable)
		{
            return false;
		}

        if (interactable is ShieldController && !includeShieldsInTargetSearch)
		{
            return true;
		}

        if (interactable is Dispenser dispenser && dispenser.packageType == Package.Type.characterBuff && !includeBuffsInTargetSearch)
		{
            return true;
		}

        return false;
	}

    /// <summary>
    /// The first matching check wins. A favorite scores 1 and a bomb 2. Something needing repair
    /// takes the repair module's priority, and a spacesuit dispenser takes the oxygen module's.
    /// Anything else uses the target's default, and null scores 5, the same value FindRandomTarget
    /// uses.
    /// </summary>
    private int CalculatePriority(BotTarget target)
	{
        if (target == null)
		{
            return 5;
		}

        if (bot.favoriteTarget != null && bot.favoriteTarget == target)
		{
            return 1;
		}
		else if (target.package && target.package is BombPackage)
		{
            return 2;
		}
		else if (target.interactable != null && bot.repairModule.ShouldRepair(target.interactable))
		{
            return bot.repairModule.GetRepairPriority(target.interactable);
		}
		else if (target.interactable && target.interactable is Dispenser dispenser && dispenser.packageType == Package.Type.spacesuit)
		{
			return bot.oxygenModule.GetSpacesuitPriority();
		}
		else
		{
            return target.defaultPriority;
		}
    }

    /// <summary>
    /// Fire is checked before repair and repair before ammo, so a burning target that also needs
    /// repair sends the bot for an extinguisher first. Each branch applies only when the bot isn't
    /// already carrying that supply and the ship has such a dispenser. One dispenser is picked at
    /// random, and null is returned if this bot can't use it.
    /// </summary>
    public BotTarget FindWaypointTarget(Interactable endTargetInteractable)
	{
		if (!PhotonNetwork.IsMasterClient)
		{
			return null;
		}

		if (endTargetInteractable == null)
		{
			return null;
		}

		BotTarget botTarget = null;
		if (bot.repairModule && bot.repairModule.IsOnFire(endTargetInteractable) && !bot.packageModule.IsCarrying(Package.Type.extinguisher) && bot.ship.extinguisherDispensers.Count > 0)
		{
			botTarget = bot.ship.extinguisherDispensers[Random.Range(0, bot.ship.extinguisherDispensers.Count)].botTarget;
		}
		else if (bot.repairModule && bot.repairModule.ShouldRepair(endTargetInteractable) && !bot.packageModule.IsCarrying(Package.Type.toolbox) && bot.ship.toolboxDispensers.Count > 0)
		{
            botTarget = bot.ship.toolboxDispensers[Random.Range(0, bot.ship.toolboxDispensers.Count)].botTarget;
		}
		else if (bot.gunModule && bot.gunModule.RequiresAmmo(endTargetInteractable) && !bot.packageModule.IsCarrying(Package.Type.ammo) && bot.ship.ammoDispensers.Count > 0)
		{
            botTarget = bot.ship.ammoDispensers[Random.Range(0, bot.ship.ammoDispensers.Count)].botTarget;
		}

		if (botTarget != null)
		{
			if (!botTarget.CanBeUsed(bot))
			{
				botTarget = null;
			}

			return botTarget;
		}

		return null;
	}

    /// <summary>
    /// A full search is returned only when it is strictly more urgent than the current task. For
    /// example, current 3 with a found 2 returns the found target, while a found 3 returns null.
    /// </summary>
    public BotTargetPriority TryToFindHigherPriorityTarget(int currentTargetPriority)
	{
		if (currentTargetPriority <= 1)
		{
			return null;
		}

		BotTargetPriority targetPriority = FindTopPriorityTarget();
		if (targetPriority != null && targetPriority.target != null && targetPriority.priority < currentTargetPriority)
		{
			return targetPriority;
		}

		return null;
	}

	public BotTargetPriority FindRandomTarget()
	{
		if (!PhotonNetwork.IsMasterClient)
		{
			return null;
		}

		// Up to five random draws; an interactable without a botTarget costs one draw, and null
		// comes back after five misses.
		for (int i = 0; i < 5; i++)
		{
			int index = Random.Range(0, bot.ship.interactables.Count);
			if (bot.ship.interactables[index].botTarget != null)
			{
				BotTargetPriority randomTargetPriority = new BotTargetPriority(bot.ship.interactables[index].botTarget, 5);
				return randomTargetPriority;
			}
		}

		return null;
	}

	public List<Interactable> RandomizeInteractableList(List<Interactable> interactablesToRandomize)
	{
        List<Interactable> newList = new List<Interactable>(interactablesToRandomize);

        if (newList != null && newList.Count > 0)
		{
            for (int i = 0; i < newList.Count; i++)
			{
                Interactable temp = newList[i];
                // Each position swaps with a random index from itself to the end, since
                // Random.Range excludes the int maximum. This gives an unbiased shuffle of the
                // copy.
                int randomIndex = Random.Range(i, newList.Count);
                newList[i] = newList[randomIndex];
                newList[randomIndex] = temp;
			}
		}

        return newList;
	}

    /// <summary>
    /// True when any other active bot already has this target as currentTarget. That covers bots in
    /// the ship's bot controller and helper bots of every HelperBotLauncher on the ship. Inactive
    /// bots and this bot are ignored.
    /// </summary>
    public bool OtherBotsDoingTask(BotTarget targetToCheck)
	{
        foreach (Bot otherBot in bot.ship.botController.bots)
		{
			if (otherBot != null && otherBot != bot && otherBot.gameObject.activeSelf && otherBot.currentTarget != null && otherBot.currentTarget == targetToCheck)
			{
                return true;
			}
		}

        foreach (Interactable interactable in bot.ship.interactables)
		{
            if (interactable is HelperBotLauncher launcher)
			{
                foreach (Bot helperBot in launcher.helperBots)
				{
                    if (helperBot != null && helperBot != bot && helperBot.gameObject.activeSelf && helperBot.currentTarget != null && helperBot.currentTarget == targetToCheck)
					{
                        return true;
					}
				}
			}
		}

        return false;
	}
}
