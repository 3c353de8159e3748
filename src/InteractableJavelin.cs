/*
 * Marks where a javelin hitting this interactable is placed, and exposes the javelin currently
 * lodged in it.
 */
using UnityEngine;
using Photon.Pun;

public class InteractableJavelin : MonoBehaviour
{
    [Tooltip("If a javelin hits the interactable, it is moved to this position on impact")]
    public Transform javelinPosition;

    [Header("Debug")]
    public DroneGun javelinInInteractable;
}
