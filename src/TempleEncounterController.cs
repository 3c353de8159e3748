/*
 * Keeps a temple model matching the player ship's position and rotation every frame while
 * moveWithPlayerShip is set. It plays the "templeExit" animation trigger when the map is opened.
 */
using UnityEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine.UI;

public class TempleEncounterController : MonoBehaviour
{
    [SerializeField]
    private bool moveWithPlayerShip = true;

    [SerializeField]
    private Transform model;

    [SerializeField]
    private Animator anim;

    void Start()
    {
        GameController.I.missionC.openMap.AddListener(Exit);
    }

    private void LateUpdate()
    {
        if(moveWithPlayerShip && GameController.I.variables && GameController.I.variables.playerShip)
        {
            // The ship's world pose is written to the model's local pose. LateUpdate runs after
            // every Update, so the model follows the ship's pose for the current frame.
            model.localPosition = GameController.I.variables.playerShip.transform.position;
            model.localRotation = GameController.I.variables.playerShip.transform.rotation;
        }
    }

    void Exit() 
    {
        // Subscribed in Start, which runs once, and removed in OnDisable.
        anim.SetTrigger("templeExit");
    }

    private void OnDisable()
    {
        GameController.I.missionC.openMap.RemoveListener(Exit);
    }
}
