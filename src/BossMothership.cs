/*
 * Runs the mothership boss's final stages. It switches the HUD, asteroid spawner and debris into
 * survival mode, plays the fly-away and explosion ending, starts the epilogue mission, and offers
 * debug skips that destroy child ships.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class BossMothership : MonoBehaviourPun
{
	[SerializeField] private float exhaustFlyAwayExplosionDelay = 1;

	public MothershipChildShip[] childShips;
	public HullHealthSlider[] healthSliders;
	[SerializeField] private Animator anim;
	public Transform model;
	public BossCanvas bossCanvas;
	public SurvivalAsteroidSpawner survivalSpawner;

	[Header("Debug")]
	[ReadOnly] public int currentChildShipIndex = 0;

	MothershipExhaustPort exhaustPort;

	MothershipBackgroundScroller _backgroundScroller;
	/// <summary>
	/// Looked up on the same GameObject on first use and cached after that.
	/// </summary>
	public MothershipBackgroundScroller backgroundScroller
	{
		get
		{
			if (_backgroundScroller == null)
			{
				_backgroundScroller = GetComponent<MothershipBackgroundScroller>();
			}
			return _backgroundScroller;
		}
	}

	public void StartSurvival()
	{		
		bossCanvas.ToggleHealthPanel(false);

		GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.survival);
		survivalSpawner.StartSpawningCoroutine();
		survivalSpawner.GetComponentInChildren<DebrisController>().StartDebrisCoroutine();
	}

	public void FlyAway()
	{
		// The exhaust port is found at fly-away time. FlyAwayExplosion reads it, which is why
		// Explode calls FlyAway before starting that coroutine.
		exhaustPort = FindObjectOfType<MothershipExhaustPort>();

		if (exhaustPort)
		{
			exhaustPort.LockToMothershipPosition();
		}

		var background = GameController.I.variables.background;
		var pos = background.transform.position;
		// Moves the game background down to y = -400 and keeps its x and z.
		pos.y = -400;
		background.transform.position = pos;

		AudioController.I.SwitchMusicTrack(AudioController.MusicName.epilogue);

		anim.SetTrigger("flyAway");
	}

	public void Explode()
	{
		FlyAway();

		// The coroutine waits exhaustFlyAwayExplosionDelay seconds, with no wait at 0 or less,
		// then triggers "explode" on the exhaust port's animator.
		StartCoroutine(FlyAwayExplosion());
	}

	IEnumerator FlyAwayExplosion()
	{
		if(exhaustFlyAwayExplosionDelay > 0)
			yield return new WaitForSeconds(exhaustFlyAwayExplosionDelay);

		exhaustPort.flyAwayExplosionAnim.SetTrigger("explode");

		yield return null;
	}

	public void StartEpilogueMission()
	{
		GameController.I.missionC.StartMission(GameController.I.missionC.epilogue);
	}

	public void SkipToFinalBattle()
	{
		// Damage equal to the current hull health takes each ship's hull to zero. This skip
		// destroys the first two child ships and only turns off the third ship's asteroids, so
		// childShips needs at least three entries.
		childShips[0].ship.health.TakeShipDamage(childShips[0].ship.health.currentHullHealth, false, false);
		childShips[1].ship.health.TakeShipDamage(childShips[1].ship.health.currentHullHealth, false, false);
		childShips[2].ToggleMothershipAsteroids(false);
	}

	public void SkipToExhaustPort()
	{
		// Unlike SkipToFinalBattle, this also destroys the third child ship.
		childShips[0].ship.health.TakeShipDamage(childShips[0].ship.health.currentHullHealth, false, false);
		childShips[1].ship.health.TakeShipDamage(childShips[1].ship.health.currentHullHealth, false, false);
		childShips[2].ship.health.TakeShipDamage(childShips[2].ship.health.currentHullHealth, false, false);

		childShips[2].ToggleMothershipAsteroids(false);
	}
}
