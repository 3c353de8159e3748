/*
 * Tracks a heat level from 0 to 1 that rises with each shot and drains over time, and locks the
 * gun while it is full until it drains back to zero. Fire adds heat and Update drains it. The
 * clamping property setter refreshes the radial UI and fires the overheat toggle when heat reaches
 * either bound. Only the owning photon view sends that toggle, as an RPC to all clients, so the
 * locked state, icon, particles and sound stay matched across the network.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using Photon.Pun;

[RequireComponent(typeof(Gun))]
public class GunOverheating : MonoBehaviourPun
{
	[Tooltip("Radial image used to show current overheat percentage")]
	[SerializeField]
	private Image overheatRadial;
	[Tooltip("Particles that play when gun is overheated")]
	[SerializeField]
	private ParticleSystem overheatParticles;
	[Tooltip("Sound played when a gun overheats")]
	[EventRef]
	public string overheatedSound;
	[Tooltip("Icon that appears over gun when it overheats")]
	[SerializeField]
	private Tooltip overheatIcon;

	[Header("Debug")]
	[Tooltip("Is the gun currently overheated (i.e. unusable) or not")]
	[ReadOnly]
	public bool isOverheated;
	[Tooltip("If the gun has overheated, how long is it unusable for")]
	[SerializeField]
	private float overheatedDuration = 15f;
	[Tooltip("How close the gun is to overheating")]
	[Range(0f, 1f)]
	[ReadOnly]
	[SerializeField]
	private float _currentOverheatPercentage = 0f;
	/// <summary>
	/// Every write is clamped, and the setter detects bound crossings. Reaching 1 while cool starts
	/// an overheat, and reaching 0 while overheated ends it.
	/// </summary>
	private float currentOverheatPercentage
	{
		get
		{
			return _currentOverheatPercentage;
		}
		set
		{
			_currentOverheatPercentage = Mathf.Clamp(value, 0f, 1f);
			overheatRadial.fillAmount = _currentOverheatPercentage;
			if(_currentOverheatPercentage >= 1 && !isOverheated) ToggleOverheated(true);
			else if(_currentOverheatPercentage <= 0 && isOverheated) ToggleOverheated(false);
			return;
		}
	}
	private Gun gun;

	private void OnEnable()
	{
		gun = gameObject.GetComponent<Gun>();
	}

	private void Update()
	{
		// Heat drains at 1/overheatedDuration per second, so a full gun stays locked for
		// overheatedDuration seconds (15 by default) before the setter clears it at zero.
		if(isOverheated)
		{
			// Reduce current overheat percentage based on duration it should be unusable for
			currentOverheatPercentage -= Time.deltaTime / overheatedDuration;
			return;
		}
		else if(currentOverheatPercentage > 0)
		{
			// Reduce current overheat percentage based on duration it should be unusable for
			currentOverheatPercentage -= Time.deltaTime / overheatedDuration;
		}
	}

	public void Fire()
	{
		// Heat per shot is overheatPerClip spread over the clip and scaled by the scenario. For
		// example, overheatPerClip 0.5, capacity 10 and scenario overheat 1 give 0.05 per shot, so
		// 20 shots overheat a cold gun.
		currentOverheatPercentage += (gun.interactableUpgrade.overheatPerClip / gun.interactableUpgrade.capacity) * ScenarioController.I.currentScenario.overheat;
	}

	private void ToggleOverheated(bool on)
	{
		// Non-owners do nothing here and rely on the owner's RPC to change their state.
		if(photonView.IsMine)
		{
			photonView.RPC("ToggleOverheatedSynced", RpcTarget.All, new object[] { on });
		}
	}
	[PunRPC]
	private void ToggleOverheatedSynced(bool on)
	{
		isOverheated = on;
		overheatIcon.ToggleTooltip(on);
		if(on)
		{
			// Stops any running continuous-fire coroutine so the gun doesn't keep firing while
			// overheated.
			if(gun.continuousFire && gun.continuousFire.continuousFireCoroutine != null) gun.continuousFire.DisableContinuousFire();
			overheatParticles.Play();
			// The sound is tagged with the ship type when the gun is on a ship, otherwise with
			// none.
			AudioController.I.PlayOneShot(overheatedSound, transform, gun.ship ? gun.ship.shipType : Ship.Type.none);
		}
		else overheatParticles.Stop();
	}

	public void ResetOverheating()
	{
		// Sends the cleared state explicitly, because the setter only untoggles when isOverheated
		// is already true.
		ToggleOverheated(false);
		currentOverheatPercentage = 0f;
	}
}
