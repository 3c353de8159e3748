using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An interactable that opens the outer door and ejects crew without spacesuits, and loose objects,
/// into space; closing it reopens the inner door.
/// </summary>
public class Airlock : Interactable {
    [Header("Airlock")]
    // Gameobject used to keep track of all colliders inside the airlock
    [Tooltip("Gameobject that keeps track of whether players are inside the airlock")]
    [SerializeField]
    private AirlockInteriorCheck airlockInteriorCheck;
    // An object outside the ship that will have everything in the airlock moved to it
    [Tooltip("Reference to the gameobject outside the ship that hull breach pulls characters/packages towards")]
    public Transform pullPoint;
    // Should players be able to use this airlock in the shop
    [Tooltip("Whether players can use the airlocks while in the shop")]
    [SerializeField]
    private bool usableInShop;


    [Header("Doors")]
    // Doors at either end of the airlock
    [Tooltip("Reference to the doors at either end of the airlock")]
    [SerializeField]
    private Animator outerDoorAnim;
    [SerializeField]
    public Animator innerDoorAnim;
    // Whether or not the outer doors are open - allows players to open and close them
    [SerializeField]
    public bool outerDoorOpen;

    // FMOD Sounds to play
    [FMODUnity.EventRef]
    public string doorSound = "";
    [FMODUnity.EventRef]
    public string airBlowoutSound = "";

    // Particle effect
    [SerializeField]
    private ParticleSystem[] atmosphereParticles;
    // Particles used for the inner door
    [SerializeField]
    private ParticleSystem[] innerDoorParticles;

    [Header("Debug")]
    [ReadOnly]
    public bool innerDoorOpen;


    public override void OnEnable() {
        base.OnEnable();

        // Each enable resets the inner door to open.
        OpenInnerDoor();
    }

    //Use 'PlayerCanInteract' in specializations of this class to define
    //what criteria the player must meet to interact with the object
    public override bool PlayerCanInteract(PlayerController player) {
        // Block use in a shop mission unless allowed, and block it while the character is frozen,
        // in a medbed, repairing, or using another interactable.
        if ((GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.type == Mission.Type.shop &&
            !usableInShop) || player.characterState == Character.State.frozen || player.characterState == Character.State.inMedbed ||
            player.characterState == Character.State.usingInteractable || player.characterState == Character.State.repairing) {
            return false;
        }
        return true;
    }

    // Change the interactable state
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex) {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        //If the interactible is being activated
        if (toStateIndex == (byte)State.inUse) {
            // Opening
            if (!outerDoorOpen) {
                outerDoorAnim.SetBool("DoorOpen", true);
                outerDoorOpen = true;

                foreach (ParticleSystem ps in atmosphereParticles) {
                    ps.Play();
                }

                // Just in case it isn't shut from a previous failure
                CloseInnerDoor();
                // The list is passed by reference, so the ejection uses its contents as they are
                // after the half-second delay, not at the moment of opening.
                StartCoroutine(PushIntoSpace(airlockInteriorCheck.objectsInAirlock));
            } else if (outerDoorOpen) { // Closing
                outerDoorAnim.SetBool("DoorOpen", false);
                outerDoorOpen = false;
                OpenInnerDoor();
                foreach (ParticleSystem ps in innerDoorParticles) {
                    ps.Play();
                }
            }


            //Play the air hissing sound at the airlock interactable
            AudioController.I.PlayOneShot(doorSound, transform, ship.shipType);

            // Resets the interactable so the next use can toggle the doors again.
            Deactivate();
        }
    }

    public override bool ShouldDropPackage(Character character) {
        // Characters keep carried packages when they use the airlock.
        return false;
    }

    // Close the inner door so the crew can safely get pushed into space
    private void CloseInnerDoor() {
        innerDoorAnim.SetBool("DoorOpen", false);
        innerDoorOpen = false;
    }

    // Open the inner door so the crew can return to repair the hull breach
    private void OpenInnerDoor() {
        innerDoorAnim.SetBool("DoorOpen", true);
        innerDoorOpen = true;
    }

    // Moves all unprotected objects in the airlock outside the doors and sends them into space
    private IEnumerator PushIntoSpace(List<GameObject> objectsInAirlock) {
        // This delay lets the outer door animation start before anything is ejected.
        yield return new WaitForSeconds(0.5f);

        //When the door opens, play the blowout affect
        AudioController.I.PlayOneShot(airBlowoutSound, transform, ship.shipType);

        foreach (GameObject go in objectsInAirlock) {
            //If they are wearing a spacesuit, they are safe! Do not push them out
            if (go) {
                Character c = go.GetComponent<Character>();
                if (c && c.isWearingSpacesuit) {
                } else {  // If they aren't wearing the spacesuit or couldn't figure out the character, send an floorcheck to space
                    FloorCheck fc = go.GetComponent<FloorCheck>();
                    // Objects without a FloorCheck, and objects being carried, stay in place; the
                    // carrier is ejected on their own if they have no spacesuit.
                    if (fc && fc.state != FloorCheck.State.beingCarried) {
                        // Move character to outside the airlock doors, keeping the y variable consistent
                        Vector3 newCharacterPosition = this.transform.InverseTransformPoint(go.transform.position);
                        // Setting local x to 0 moves the object onto the airlock's x = 0 plane
                        // while keeping its local y and z.
                        newCharacterPosition.x = 0;
                        go.transform.position = this.transform.TransformPoint(newCharacterPosition);

                        fc.ChangeState(FloorCheck.State.inSpace);
                    }
                }
            }
        }
        yield return null;
    }
}
