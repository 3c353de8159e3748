using UnityEngine;
using Photon.Pun;

/// <summary>
/// Toggles the inner airlock door when a player presses interact inside its trigger. The blocking
/// collider is switched off only after a short delay once the door opens.
/// </summary>
public class AirlockDoorFunction : MonoBehaviour
{
    [Header("Main Airlock Script")]
    [SerializeField] private Airlock airlockScript;

    [Header("Collider")]
    [SerializeField] private Collider physicalCol;

    private float physicalDisableMax = 0.5f;
    public float physicalDisable;
    public bool doorOpen;
    private int lastToggleFrame = -1;


    private void Update()
    {

        // Counts down the delay started by OpenDoor; the collider stays solid until it reaches
        // zero, so nothing passes before the open animation has had time to play.
        if (physicalDisable > 0)
        {
            physicalDisable -= Time.deltaTime;
        }
        else if (physicalDisable <= 0 && physicalCol.enabled && doorOpen == true)
        {
            physicalCol.enabled = false;
        }

    }


    private void CloseDoor()
    {
        airlockScript.innerDoorAnim.SetBool("DoorOpen", false);
        doorOpen = false;
        // Closing restores the blocking collider at once, with no delay.
        physicalCol.enabled = true;
    }

    private void OpenDoor()
    {
        airlockScript.innerDoorAnim.SetBool("DoorOpen", true);
        doorOpen = true;
        // Restarts the countdown on every open, giving 0.5 seconds before the collider is
        // disabled.
        physicalDisable = physicalDisableMax;
    }

    void OnTriggerStay(Collider collision)
    {
        // OnTriggerStay runs on every physics step, so toggling is limited to once per frame so a
        // single button-down frame toggles the door once. It assumes anything tagged "Player" carries a PlayerController.
        if (Time.frameCount != lastToggleFrame && collision.gameObject.CompareTag("Player") && collision.GetComponent<PlayerController>().input.interactButtonDown)
        {
            lastToggleFrame = Time.frameCount;
            if (doorOpen)
            {
                CloseDoor();
            }
            else
            {
                OpenDoor();
            }
        }

    }
}
