/*
 * Runs a networked pickup that wanders between the player ship's interior floor points and steers
 * away from player characters. Update counts ticks, and each tick either starts a new destination
 * search once the bot has waited at its goal or replans when a character comes within range.
 * FindNextTargetPosition starts the CalculateTargetPosition coroutine. That coroutine tries random
 * floor points through the A* seeker and keeps the first path whose sampled points stay clear of
 * characters. thinkingCoroutine is the shared flag that stops two searches overlapping. On pickup
 * the bot hides its visuals, and a second later the master client removes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Pathfinding.Examples;
using Pathfinding;

/* Bot that roams the player ship interior, keeping away from characters until it is picked up */
public class ChaseBotPackage : Package
{
	[Header("Chase Bot Properties")]
	[Tooltip("Delay between each time the bot thinks")]
	[SerializeField]
	float delayBetweenTicks = 0.5f;
	[Tooltip("Particles that play when bot is collected")]

	[SerializeField]
	ParticleSystem pickupParticles;
	[Tooltip("How long the bot waits when it has reached its destination")]
	[SerializeField]
	float destinationReachedWaitTime = 2f;

	[SerializeField]
	ParticleSystem spawnParticles;

	[Header("Debug")]
	[ReadOnly]
	[SerializeField]
	Transform targetPosition;
	[ReadOnly]
	[SerializeField]
	bool isWaiting;
	[Tooltip("True when the bot is actively going on a path it knows is blocked by a character")]
	[ReadOnly]
	[SerializeField]
	bool isOnBlockedPath;

	[SerializeField]
	GameObject model;
	[SerializeField]
	GameObject colliderGO;

	[Header("Navigation")]
	[Tooltip("Within what distance of a character will the bot recalculate a path")]
	[SerializeField]
	float characterAvoidanceDistance = 10f;
	[Tooltip("How far away from characters the bot tries to stay when plotting a path")]
	[SerializeField]
	float characterAvoidancePathDistance = 5f;
	[Tooltip("How far away from target interactable before bot considers itself at destination")]
	[SerializeField]
	float destinationAccuracy = 4f;
	[Tooltip("How many times bot will try to plot a path that avoids the player before giving up until next tick")]
	[SerializeField]
	int navigationAttemptsPerTick = 5;
	[Tooltip("When comparing points along a path to character positons, what % of path points should be checked (1 = all points)")]
	[SerializeField]
	float percentageOfPathPointsToCheck = 0.2f;

	/// <summary>
	/// Filled by TooCloseToCharacters only while empty, so players who appear after it has entries
	/// are not avoided.
	/// </summary>
	List<Character> charactersToAvoid = new List<Character>();
	List<Transform> allPossibleDestinations = new List<Transform>();

	Seeker seeker;
	LocalSpaceRichAI ai;
	AIDestinationSetter destinationSetter;
	float tickTimer;
	float waitTimer;
	/// <summary>
	/// Non-null while a search runs; FindNextTargetPosition will not start another until
	/// CalculateTargetPosition clears it.
	/// </summary>
	IEnumerator thinkingCoroutine;

	protected override void OnEnable()
	{
		base.OnEnable();

		if (!seeker)
		{
			seeker = GetComponent<Seeker>();
		}

		if (!ai)
		{
			ai = GetComponent<LocalSpaceRichAI>();
		}
		ai.canSearch = true;

		if (!destinationSetter)
		{
			destinationSetter = GetComponent<AIDestinationSetter>();
		}

		if (!ai.graph)
		{
			ai.graph = GameController.I.variables.playerShip.GetComponent<LocalSpaceGraph>();
		}

		// Only filled while empty, so re-enabling the bot does not add the floor points twice.
		if (allPossibleDestinations.Count <= 0)
		{
			foreach (Transform floorPoint in GameController.I.variables.playerShip.interiorFloorPointsParent)
			{
				allPossibleDestinations.Add(floorPoint);
			}
		}
		// Disabling the object stops its coroutines without clearing this reference, so it is
		// reset here; otherwise FindNextTargetPosition would see a search in progress and never
		// start one.
		thinkingCoroutine = null;
		FindNextTargetPosition();
	}

	protected override void Update()
	{
		base.Update();

		tickTimer += Time.deltaTime;

		if (tickTimer >= delayBetweenTicks)
		{
			Tick();
			tickTimer = 0;
		}

		if (isWaiting)
		{
			waitTimer += Time.deltaTime;
		}
	}

	void Tick()
	{
		// Break out of coroutine to find destination if destination reached
		if (HasReachedDestination())
		{
			isWaiting = true;
			// With the defaults, waitTimer reaches 2 s about four 0.5 s ticks after the bot first
			// counts as arrived.
			if (waitTimer >= destinationReachedWaitTime)
			{
				FindNextTargetPosition();
				return;
			}
		}

        // Search for a new path if character is too close to bot and bot can get away
        if (!isOnBlockedPath && TooCloseToCharacters(transform.position, characterAvoidanceDistance))
        {
            // An arrived bot that is still waiting also reaches this check, so a nearby character
            // can end its wait early.
            FindNextTargetPosition();
            return;
        }
    }

    bool HasReachedDestination()
    {
        if (targetPosition && Vector3.Distance(transform.position, targetPosition.position) <= destinationAccuracy)
        {
            return true;
        }
        return false;
    }

    bool TooCloseToCharacters(Vector3 positionToCheck, float distanceToCheck)
    {
        // The first call only fills the list and reports no conflict; distance checks begin on the
        // next call.
        if (charactersToAvoid.Count <= 0)
        { 
            for (int i = 0; i < GameController.I.variables.players.Length; i++)
            {
				if (GameController.I.variables.players[i])
				{
					charactersToAvoid.Add((Character)GameController.I.variables.players[i]);
				}
			}
            return false;
        }

        for (int i = 0; i < charactersToAvoid.Count; i++)
        {
            if (charactersToAvoid[i] != null)
            {
                float characterDistanceToPositionToCheck = Vector3.Distance(positionToCheck, charactersToAvoid[i].transform.position);
                // Example with range 5: a path point 3 units from a player who is 8 units from the
                // bot counts as too close. When the bot's own position is checked, both distances
                // are equal, so only the range test matters.
                float characterDistanceToChaseBot = Vector3.Distance(transform.position, charactersToAvoid[i].transform.position);

                // Only return character too close if they're closer to the position we're checking than the actual chase bot is - otherwise change path
                if (characterDistanceToPositionToCheck <= distanceToCheck && characterDistanceToPositionToCheck <= characterDistanceToChaseBot)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void FindNextTargetPosition()
    {
        // activeInHierarchy is checked because Unity cannot start a coroutine on an inactive
        // object.
        if (thinkingCoroutine == null && gameObject.activeInHierarchy)
        {
            thinkingCoroutine = CalculateTargetPosition();
            StartCoroutine(thinkingCoroutine);
        }
    }

    IEnumerator CalculateTargetPosition()
    {
        waitTimer = 0;
        isWaiting = false;
        isOnBlockedPath = false;

        // Refreshes the list of possible destinations, without old target destination in it
        List<Transform> possibleDestinationsForThisPath = new List<Transform>();
        for (int i = 0; i < allPossibleDestinations.Count; i++)
        {
            possibleDestinationsForThisPath.Add(allPossibleDestinations[i]);
        }

        if (possibleDestinationsForThisPath.Contains(targetPosition))
        {
            possibleDestinationsForThisPath.Remove(targetPosition);
        }

        // Go through all the possible destinations and find the first valid one. Returns path
        bool foundClearPath = false;
        // Picks are removed from this copy, so each attempt tries a different floor point; the
        // loop also stops once the copy is empty.
        int attempts = 0;
        
        while(attempts < navigationAttemptsPerTick)
        {
            attempts++;
            if (possibleDestinationsForThisPath.Count <= 0)
            {
                break;
            }

            Transform targetDestination = possibleDestinationsForThisPath[Random.Range(0, possibleDestinationsForThisPath.Count)];

            targetPosition = targetDestination;
            // The target is set before the search, so if every attempt fails the bot is left
            // heading to the last candidate tried, with isOnBlockedPath set.
            destinationSetter.target = targetDestination;

            possibleDestinationsForThisPath.Remove(targetDestination);

            ai.SearchPath();

            // Path search takes at least a frame, so this waits until the seeker has finished
            // the search.
            yield return null;

            while (seeker.GetCurrentPath() == null)
            {
                yield return null;
            }

            Path path = seeker.GetCurrentPath();

            // Search for a path toward the target destination that doesn't get too close to player characters
            while (!seeker.IsDone())
            {
                yield return null;
            }

            // An errored or empty path still uses up one attempt.
            if (path.error || path.vectorPath.Count <= 0)
            {
                continue;
            }

            if (CheckIfPathIsClear(path.vectorPath))
            {
                foundClearPath = true;
                break;
            }
        }
        if (!foundClearPath)
        {
            isOnBlockedPath = true;
        }
        
        // Clearing the reference lets FindNextTargetPosition start the next search.
        thinkingCoroutine = null;
        yield return null;
    }

    bool CheckIfPathIsClear(List<Vector3> pointsAlongPath)
    {
        bool pathIsClear = true;

        if (pointsAlongPath.Count > 0)
        {
            // Calculates interval between points so can iterate over x number of points rather than every point (for performance)
            int pointCheckInterval = Mathf.RoundToInt(1 / percentageOfPathPointsToCheck);

            for (int i = 0; i < pointsAlongPath.Count; i += pointCheckInterval)
            {
                if (TooCloseToCharacters(pointsAlongPath[i], characterAvoidancePathDistance))
                {
                    pathIsClear = false;
                    break;
                }
            }
        }
		else
		{
			Debug.LogError("Checking empty path");
		}
       
        return pathIsClear;
    }

	[PunRPC]
	protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID)
	{
		base.PickupSynced(characterPhotonID, dispenserPhotonID);

		Character characterWhoPickedUp = null;
		if (characterPhotonID >= 0)
		{
			characterWhoPickedUp = PhotonView.Find(characterPhotonID).GetComponent<Character>();
		}

		// canBePickedUp is still true on the first pickup call, so the sound plays then; it is set
		// false below, so a repeated call stays silent.
		if (canBePickedUp)
		{
			// Play audio for all players
			AudioController.I.PlayOneShot(pickUpSound, transform, Ship.Type.playerShip);
		}

		// Particles
		if (pickupParticles)
		{
			// The bot object stays active while its model and collider are hidden, so these
			// particles can keep playing.
			pickupParticles.Play();
		}

		if (spawnParticles)
		{
			spawnParticles.gameObject.SetActive(false);
		}

		if (model)
		{
			model.SetActive(false);
		}

		if (colliderGO)
		{
			colliderGO.SetActive(false);
		}
		
		canBePickedUp = false;

		// Mix of unity events and explicit calls
		if (characterWhoPickedUp != null && characterWhoPickedUp is PlayerController)
		{
			PlayerController controller = characterWhoPickedUp as PlayerController;
			controller.ToggleInteractionHighlight(false, controller.transform, false);
		}

		// DisableBot delays removal by a second, and only the master client calls DropAndDestroy;
		// other clients just hide the bot.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DisableBot());
		}
	}

	IEnumerator DisableBot()
	{
		yield return new WaitForSeconds(1f);
		if (PhotonNetwork.IsMasterClient)
		{
			DropAndDestroy();
		}

		yield return null;
	}
}
