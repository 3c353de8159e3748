/*
 * Runs the enemy ship in the intro. On enable it registers its ship with the scene's
 * IntroController. On the owning client it also ties the ship's death to removing the intro bot
 * and moving the controller to its cracks stage. The bot's forced target then steps through a
 * fixed cycle: first two seconds after enabling, then again on each shot of the intro gun.
 * OnDisable removes the same listeners under the same ownership check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class IntroEnemy : MonoBehaviourPun
{
    [SerializeField]
    private IntroController introController;
    [SerializeField]
    private Gun introGun;
    public Ship ship;

    [Header("Debug")]
    [SerializeField]
    private Bot introBot;

    private void OnEnable()
    {
        introController = FindObjectOfType<IntroController>();
        introController.enemyShipInstance = ship;

        // Only the owning client hooks events and steers the bot; other clients only register the
        // ship.
        if (!photonView.IsMine) return;

        ship.health.shipStartDeath.AddListener(RemoveIntroBot);
        ship.health.shipStartDeath.AddListener(introController.ChangeToCracksStage);

        introGun.firingEvent.AddListener(SwitchAimTarget);

        StartCoroutine(SwitchAimAfterDelay());
    }

    IEnumerator SwitchAimAfterDelay()
    {
        yield return new WaitForSeconds(2);
        SwitchAimTarget();
    }

    public void SwitchAimTarget()
    {
        if (!photonView.IsMine) return;

        if (introBot == null) ConfigureIntroBot();

        if (introBot == null)
        {
            Debug.LogError("Couldn't find intro bot");
            return;
        }

        // The cycle runs none, then the first player ammo dispenser, then the intro door, then
        // none again. The door step also takes the intro gun out of the ship's interactables, and
        // a later call starts over at the dispenser.
        InteractableHealth aimTarget = introBot.gunModule.alwaysShootAtInteractable;

        if (aimTarget == null)
        {
            introBot.gunModule.alwaysShootAtInteractable = GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth;
            return;
        }

        if (aimTarget == GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth)
        {
            introBot.gunModule.alwaysShootAtInteractable = GameController.I.variables.introDoor.interactableHealth;
            return;
        }

        if (aimTarget == GameController.I.variables.introDoor.interactableHealth)
        {
            introBot.gunModule.alwaysShootAtInteractable = null;

            if (ship.interactables.Contains(introGun))
            {
                ship.interactables.Remove(introGun);
            }

            return;
        }
        Debug.LogError("Intro aim target not recognized");
    }

    private void ConfigureIntroBot()
    {
        if (!photonView.IsMine) return;

        // Takes the first bot on this ship; if the ship has none, introBot stays null and
        // SwitchAimTarget logs an error.
        if (ship.botController.bots.Count > 0)
        {
            introBot = ship.botController.bots[0];
        }

        if (introBot != null) introBot.canSprint = false;
    }

    private void RemoveIntroBot()
    {
        if (!photonView.IsMine) return;

        if (introBot != null)
        {
            PhotonNetwork.Destroy(introBot.gameObject);
        }
    }

    private void OnDisable()
    {
        if (!photonView.IsMine) return;

        ship.health.shipStartDeath.RemoveListener(RemoveIntroBot);
        ship.health.shipStartDeath.RemoveListener(introController.ChangeToCracksStage);

        introGun.firingEvent.RemoveListener(SwitchAimTarget);
    }
}
