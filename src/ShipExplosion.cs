/*
 * Public steps of a ship explosion sequence. A small blast plays a sound, breaks a few random
 * unbroken interactables, rumbles the controllers of players standing on the floor, and shakes the
 * camera. A large blast uses a stronger rumble and shake and adds a white canvas flash that lasts
 * a few frames. DisableGameObjects hides the listed objects, and CompleteExplosion hands over to
 * the ship's health to finish the death.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using FMODUnity;

public class ShipExplosion : MonoBehaviour {
    [EventRef] public string smallExplosionSound = "";
    [EventRef] public string largeExplosionSound = "";
    [SerializeField] private int interactablesToBreakPerSmallExplosion = 3;
    [SerializeField] private bool shakesCamera = true;
    [SerializeField] private CameraController.ShakeType smallExplosionCamShake;
    [SerializeField] private CameraController.ShakeType largeExplosionCamShake = CameraController.ShakeType.medium;
    [SerializeField] private GameObject[] gameObjectsToDisable;
    [SerializeField] private GameObject canvas;
    [SerializeField] private int whiteFrames = 2;

    private Ship ship;
    private CameraController cam;

    private void OnEnable() {
        // The ship and the camera controller are cached on enable. The camera is found through
        // Camera.main.
        ship = GetComponentInParent<Ship>();
        cam = Camera.main.GetComponent<CameraController>();
    }

    public void PlaySmallExplosionSound() {
        AudioController.I.PlayOneShot(smallExplosionSound, transform, ship.shipType);

        // Only interactables that have a health component and are not already broken are
        // candidates.
        List<InteractableHealth> interactables = new List<InteractableHealth>();
        for (int i = 0; i < ship.interactables.Count; i++) {
            if (ship.interactables[i].interactableHealth && ship.interactables[i].state != Interactable.State.broken) {
                interactables.Add(ship.interactables[i].interactableHealth);
            }
        }
        if (interactables.Count > 0) {
            for (int i = 0; i < interactablesToBreakPerSmallExplosion; i++) {
                // Picks with replacement from a list built once, so the same interactable can be
                // chosen more than once. For example, with one candidate and a count of 3,
                // BreakModel is called on it three times.
                int randomIndex = Random.Range(0, interactables.Count);
                interactables[randomIndex].BreakModel(false);
            }
        }

        //rumble controllers of alive players
        foreach (PlayerController player in GameController.I.variables.players) {
            // Only players that exist, are active and are standing on the floor get rumble.
            if (player && player.gameObject.activeInHierarchy && player.floorCheck.state == FloorCheck.State.onFloor) {
                player.input.RumbleController(PlayerInputController.RumbleIntensity.medium, PlayerInputController.RumbleDuration.low, 0);
            }
        }

        if (shakesCamera) {
            cam.ShakeCamera(smallExplosionCamShake);
        }
    }

    public void PlayLargeExplosionSound() {
        AudioController.I.PlayOneShot(largeExplosionSound, transform, ship.shipType);

        //rumble controllers of living players
        foreach (PlayerController player in GameController.I.variables.players) {
            if (player && player.gameObject.activeInHierarchy && player.floorCheck.state == FloorCheck.State.onFloor) {
                player.input.RumbleController(PlayerInputController.RumbleIntensity.high, PlayerInputController.RumbleDuration.medium, 0);
            }
        }

        if (shakesCamera) {
            cam.ShakeCamera(largeExplosionCamShake);
        }

        StartCoroutine(Flash());
    }

    IEnumerator Flash() {
        // Shows the canvas for whiteFrames frames and then hides it; 2 means two yields before
        // hiding. Skipped when there is no canvas or whiteFrames is zero or less.
        if ((canvas != null) && (whiteFrames > 0)) {
            canvas.gameObject.SetActive(true);
            for (int i = 0; i < whiteFrames; i++) {
                yield return null;
            }
            canvas.gameObject.SetActive(false);
        }
        yield return null;
    }

    public void DisableGameObjects() {
        foreach(GameObject obj in gameObjectsToDisable) {
            obj.SetActive(false);
        }
    }

    public void CompleteExplosion() {
        ship.health.CompleteDeath();
    }
}
