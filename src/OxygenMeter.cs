/*
 * Tracks the ship's oxygen as a percentage, draining it while hulls are breached and refilling it
 * when there are no breaches and no oxygen bombs are active. Breach reports arrive through
 * ChangeNumberOfBreachedHulls, which picks the multiplier that FixedUpdate applies to the drain
 * rate. DrainOxygen and RefillOxygen then push the level to the slider, arrows, panel colours,
 * vignette and warning loop. When the level reaches zero, ToggleShipOxygen decides the crew's
 * fate, ending the game or destroying a non-player ship if nobody wears a spacesuit.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
public class OxygenMeter : MonoBehaviour
{
	[Header("Depletion")]
	[Tooltip("How fast oxygen will deplete per hull breach")]
	[SerializeField] private float defaultDepletionRate = 1f;
	[Tooltip("The multiplier applied to the default depletion rate for each additional breach (index 0 is first breach, 1 is second, etc)")]
	[SerializeField] private float[] depletionMultipliers; 
	[Tooltip("How fast oxygen replenishes")]
	[SerializeField] private float refillSpeed = 1f;
	[Tooltip("Oxygen warning sound will start playing when oxygen under this amount")]
	[SerializeField] private float warningSoundThreshold = 30f;

	[Tooltip("Sound loop that will play when low on oxygen")]
	[EventRef] public string oxygenWarningSoundLoop = "";

	[Header("Canvas References")]
    [SerializeField] private Slider oxygenSlider;
	[Tooltip("Arrows to visualise which direction the oxygen meter is going")]
    [SerializeField] private GameObject[] greenArrows, redArrows;
	[Tooltip("Panels in the UI that flash when oxygen is low")]
	[SerializeField] private Image[] uiPanels;
	[Tooltip("Red death vignette around the edge of the screen")]
	[SerializeField] private CanvasGroup vignette;

	[Header("Debug")]
	[Tooltip("Whether or not there is still oxygen in the ship")]
	[ReadOnly] public bool shipHasOxygen = true;
	[Tooltip("Multipler currently applied to depletion rate based on how many hulls are breached")]
	[ReadOnly] private float activeDepletionMultiplier = 1f;
	[Tooltip("Current % of oxygen level")]
	[ReadOnly] public float oxygenLevel = 100f;
	[ReadOnly] public ShipHealth shipHealth;
	[Tooltip("How many hulls are breached at any given moment")]
	[ReadOnly] public int numberOfHullBreaches;
    [ReadOnly,SerializeField] private bool warningSoundPlaying;

	[Tooltip("Are there currently bombs on the ship actively draining oxygen")]
	[ReadOnly] public bool activeOxygenBombsOnShip;

    private Color panelDefaultColor;
    /// <summary>
    /// Holds the current flash cycle; null means no flashing is running, which
    /// UpdateOxygenMeterColors checks before starting or stopping one.
    /// </summary>
    private IEnumerator flashingCoroutine;
    private FMOD.Studio.EventInstance warningSoundLoopInstance;

    /// <summary>
    /// Runs at the physics rate, so the Time.deltaTime read by the drain and refill calls is the
    /// fixed step. In tutorial missions drain halts once oxygen is at or below 10, so the level
    /// cannot run out there.
    /// </summary>
    void FixedUpdate()
	{
		if (numberOfHullBreaches > 0)//if breaches exist
		{
			if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission.type == Mission.Type.tutorial)//if tutorial
			{
				if (oxygenLevel > 10)//if not under 10% oxygen during tutorial
				{
					DrainOxygen(defaultDepletionRate*activeDepletionMultiplier);
				}
			}
			else//if any other mission type
			{
				DrainOxygen(defaultDepletionRate*activeDepletionMultiplier);
			}
		}
		else if (oxygenLevel < 100)//if breaches do not exist, refill oxygen
		{
			if (!activeOxygenBombsOnShip) //if there is no active oxygen bombs on ship, then refill
			{
                // Refill is passed an amount already scaled by time, whereas drain is passed a
                // rate and applies time itself.
                RefillOxygen(refillSpeed * Time.deltaTime);
            }
		}
		else//if there are no breaches and oxygen is full, reset arrows
		{
			for (int i = 0; i < greenArrows.Length; i++)
			{
				greenArrows[i].SetActive(false);
			}
			for (int i = 0; i < redArrows.Length; i++)
			{
				redArrows[i].SetActive(false);
			}
		}

		// A meter with no ShipHealth assigned is held at full oxygen.
		if (shipHealth == null && oxygenLevel < 100)
		{
			ResetOxygen();
		}
		
		// ToggleShipOxygen fires only on a change of state, so the survival check runs once per
		// emptying rather than every step.
		if (oxygenLevel <= 0)//if ship has no oxygen left
		{
			if (shipHasOxygen)
			{
				ToggleShipOxygen(false);
			}
		}
		else//if ship still has oxygen
		{
			if (!shipHasOxygen)
			{
				ToggleShipOxygen(true);
			}
		}
	}	

	/// <summary>
	/// Restores full oxygen and zero breaches, then refreshes colours and sound so flashing and the
	/// warning loop stop, and hides every direction arrow.
	/// </summary>
	public void ResetOxygen()
	{
		oxygenLevel = 100;

		if (!oxygenSlider)
		{
            print(transform.parent.gameObject.name);
        }
		oxygenSlider.value = oxygenLevel; 
		numberOfHullBreaches = 0;

		UpdateOxygenMeterColors();
		UpdateOxygenWarningSound();

		foreach (GameObject go in greenArrows)
		{
			go.SetActive(false);
		}
		foreach (GameObject go in redArrows)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Each call counts one breach opened (true) or repaired (false). The multiplier is the entry
	/// at breaches minus one, capped at the last entry: with multipliers {1, 1.5, 2}, two breaches
	/// give 1.5 and five give 2. While breaches are positive the array must hold at least one
	/// entry.
	/// </summary>
	public void ChangeNumberOfBreachedHulls(bool hullWasBreached)
	{
		if (hullWasBreached)//if hull got breached
		{
			numberOfHullBreaches++;//update breaches
		}
		else//if hull was fixed
		{
			numberOfHullBreaches--;//update breaches
		}

		if (numberOfHullBreaches <= 0)//if there are no breaches 
		{
			activeDepletionMultiplier = 1;//reset depletion multiplier
		}
		else//if breaches exist
		{
			if (numberOfHullBreaches <= depletionMultipliers.Length)//if breaches are fewer than total multiplier count
			{
				activeDepletionMultiplier = depletionMultipliers[numberOfHullBreaches-1];//get current multiplier
			}
			else//otherwise use last multiplier in array
			{
				activeDepletionMultiplier = depletionMultipliers[depletionMultipliers.Length-1];
			}
		}
	}

	/// <summary>
	/// Takes a rate per second, scaled by the scenario's oxygenDrain factor and the step time: rate
	/// 1, factor 2 and a 0.02 step remove 0.04. The subtraction is skipped once the level is at or
	/// below zero, but the final step can leave it slightly negative.
	/// </summary>
	public void DrainOxygen(float drainAmount)
    {
		if(drainAmount <= 0)
        {
			return;
        }
		if (GameController.I.gameHasEnded) {
			return;
		}

		drainAmount *= ScenarioController.I.currentScenario.oxygenDrain;
		
		if (oxygenLevel > 0)
		{
			oxygenLevel -= drainAmount * Time.deltaTime;
		}
		oxygenSlider.value = oxygenLevel; 
		if (oxygenLevel > 0)
		{
			shipHasOxygen = true; 
		}

		UpdateOxygenMeterColors();
		UpdateOxygenWarningSound();

        foreach (GameObject go in greenArrows)
        {
            go.SetActive(false);
        }

        // Lights one red arrow per breach in order, so two breaches light the first two.
        for (int i = 0; i < redArrows.Length; i++)
        {
            if (numberOfHullBreaches >= (i + 1))
            {
                redArrows[i].SetActive(true);
            }
        }
    }


	/// <summary>
	/// Also scaled by the scenario's oxygenDrain factor; it adds only while the level is below 100
	/// and shows the green arrows in place of the red ones.
	/// </summary>
	public void RefillOxygen(float refillAmount)
    {
		refillAmount *= ScenarioController.I.currentScenario.oxygenDrain;
		
		if (oxygenLevel < 100)
		{
			oxygenLevel += refillAmount;
		}
		oxygenSlider.value = oxygenLevel; 
		UpdateOxygenMeterColors();
		UpdateOxygenWarningSound();

		foreach (GameObject go in greenArrows)
		{
			go.SetActive(true);
		}
		foreach (GameObject go in redArrows)
		{
			go.SetActive(false);
		}
    }

	/// <summary>
	/// Panels flash only below 30; at 30 or more any running flash is stopped and the panels go
	/// back to panelDefaultColor. Below 70 the vignette alpha is 1 divided by half the level,
	/// clamped to at least 1: level 60 gives about 0.03, level 10 gives 0.2, and level 2 or less
	/// gives full opacity.
	/// </summary>
	public void UpdateOxygenMeterColors()
    {
		if (oxygenLevel >= 70)
		{
			if (flashingCoroutine != null)
			{ 
				StopCoroutine(flashingCoroutine);
				flashingCoroutine = null;

				foreach (Image panel in uiPanels)
				{
					panel.color = panelDefaultColor;
				}
			}
		}
		else if (oxygenLevel >= 30)
		{
			if (flashingCoroutine != null)
			{ 
				StopCoroutine(flashingCoroutine);
				flashingCoroutine = null;

				foreach (Image panel in uiPanels)
				{
					panel.color = panelDefaultColor;
				}
			}
		}
		else if (oxygenLevel < 30)
		{
			if (flashingCoroutine == null)
			{
				flashingCoroutine = LowOxygenInterfaceFlashing(); 
				StartCoroutine(flashingCoroutine);
			}
		}

		if (oxygenLevel < 70)
		{
			if (vignette)
			{
				float alphaByOxygenLevel = 1 / Mathf.Clamp(oxygenLevel / 2 , 1, 100f);
				vignette.alpha = alphaByOxygenLevel;
			}
		}
		else
		{
			if (vignette)
			{
				vignette.alpha = 0;
			}
		}
	}

	/// <summary>
	/// One cycle of red then default colour, half a second each. It then starts a fresh copy of
	/// itself and stores it in flashingCoroutine, so StopCoroutine in UpdateOxygenMeterColors
	/// targets the cycle that is currently running.
	/// </summary>
	IEnumerator LowOxygenInterfaceFlashing()
	{
		WaitForSeconds delay = new WaitForSeconds(0.5f);

		foreach (Image panel in uiPanels)
		{
			panel.color = Color.red;
		}
		yield return delay;
		foreach (Image panel in uiPanels)
		{
			panel.color = panelDefaultColor;
		}
		yield return delay;

		flashingCoroutine = LowOxygenInterfaceFlashing();
		StartCoroutine(flashingCoroutine);
		yield return null;
	}

	/// <summary>
	/// The loop plays while oxygen is at or below the threshold, breaches exist and the game is
	/// still running. The warningSoundPlaying flag makes the start and stop happen once per
	/// transition rather than every step.
	/// </summary>
	private void UpdateOxygenWarningSound()
    {
		if (oxygenLevel <= warningSoundThreshold && numberOfHullBreaches > 0 && !GameController.I.gameHasEnded) 
		{
			if (warningSoundPlaying == false) 
			{
                warningSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, oxygenWarningSoundLoop, warningSoundLoopInstance, Ship.Type.none, false);
                AudioController.I.PlayLoop(warningSoundLoopInstance, "oxygen warning");
                
				warningSoundPlaying = true;
			}
		}
		else 
		{
			if (warningSoundPlaying == true) 
			{
				AudioController.I.StopLoop(warningSoundLoopInstance, false);

                warningSoundPlaying = false;
			}
		}
	}

	/// <summary>
	/// When oxygen runs out, a player ship ends the game as a loss unless some player wears a
	/// spacesuit. Any other ship takes damage equal to its current hull health unless one of its
	/// bots wears a spacesuit. Restoring oxygen only sets the flag.
	/// </summary>
	void ToggleShipOxygen(bool oxygenOn)
	{
		shipHasOxygen = oxygenOn;

		if (oxygenOn == false)
		{
			if (shipHealth.ship.shipType == Ship.Type.playerShip)
			{
				bool gameShouldEnd = true;

				foreach (PlayerController controller in GameController.I.variables.players)
				{
					if (controller != null)
					{
						if (controller.isWearingSpacesuit == true)
						{
							gameShouldEnd = false;
							break;
						}
					}
				}

				if (gameShouldEnd == true && !GameController.I.gameHasEnded)
				{
					GameController.I.EndGame(false);
				}
			}
			else
			{
				bool gameShouldEnd = true;

				foreach (Bot bot in shipHealth.ship.botController.bots)
				{
					if (bot != null)
					{
						if (bot.isWearingSpacesuit == true)
						{
							gameShouldEnd = false;
							break;
						}
					}
				}

				if (gameShouldEnd == true)
				{
					shipHealth.TakeShipDamage(shipHealth.currentHullHealth, false, true, null);
				}
			}
		}
	}

    /// <summary>
    /// Stops the warning loop whenever the meter is disabled, so it does not keep sounding.
    /// </summary>
    void OnDisable()
    {
		AudioController.I.StopLoop(warningSoundLoopInstance, true);
	}
}
