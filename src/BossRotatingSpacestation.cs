/*
 * Runs a three-arm boss that turns about its Y axis to show one arm at a time. The master client
 * switches off arms 1 and 2 at start and switches on arm 0 after a delay. When an arm's ship dies,
 * RotateSpacestation queues a turn through WaitToRotate, which waits for any Rotate still running.
 * Rotate switches off every arm, swaps the HUD slider on all clients, turns by
 * 360/armParents.Length degrees, switches on the next arm near the end of the turn and tidies the
 * arm it leaves behind. After three arm deaths the master destroys the station and completes the
 * mission.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class BossRotatingSpacestation : MonoBehaviourPun
{
    [Header("Spacestation Arms")]
    public Transform[] armParents;
    [Header("Debug")]
    [ReadOnly] public RotatingSpacestationArm[] arms = new RotatingSpacestationArm[3];

    [Header("Rotation")]
    [Tooltip("How long it takes to rotate between arms")]
    [SerializeField] private float rotationDuration = 2f;
    [Tooltip("How long the spacestation will wait before enabling the bot/nuke of the first arm")]
    [SerializeField] private float firstArmBotDelay = 6f;

    [Header("HUD")]
    public HullHealthSlider[] healthSliders;
    [SerializeField] private Animator healthSliderAnim;
    [ReadOnly] public int currentArmIndex;

    [Tooltip("Counts how many arms the player has killed")]
    [ReadOnly] [SerializeField] private int deadArms = 0;

    private float degreesPerRotation;
    public IEnumerator waitCoroutine;
    public IEnumerator rotationCoroutine;

    private void OnEnable()
    {
        // With three arm parents, each turn is 120 degrees.
        degreesPerRotation = 360f / armParents.Length;
        transform.parent = GameController.I.variables.enemyParent;
    }

    private void Start()
    {
        // Only the master drives arm state, and ToggleArmEnabled relays the change to every client
        // by RPC.
        if (PhotonNetwork.IsMasterClient)
            StartCoroutine(EnableFirstArm());
    }

    private IEnumerator EnableFirstArm()
    {
        ToggleArmActive(false, 1);
        ToggleArmActive(false, 2);

        if (firstArmBotDelay > 0)
            yield return new WaitForSeconds(firstArmBotDelay); //Delay's the bot/nuke of the first arm, so the player can get a sense of the battle before it becomes relevant

        ToggleArmActive(true, 0);

        yield return null;
    }

    private void ToggleArmActive(bool on, int armIndex)
    {
        if (arms[armIndex])
            arms[armIndex].ToggleArmEnabled(on);
    }

    public void RotateSpacestation()
    {
        if (waitCoroutine != null)
            StopCoroutine(waitCoroutine);

        if (!PhotonNetwork.IsMasterClient)
            return;

        // The pending wait was stopped above, so repeated calls leave at most one queued rotation.
        waitCoroutine = WaitToRotate();
        StartCoroutine(waitCoroutine);
    }

    private IEnumerator WaitToRotate()
    {
        int safetyCheck = 0;
        // Frames are counted only while the game is unpaused. After about 10000 of them an error
        // is logged and the rotation starts anyway.
        while (rotationCoroutine != null && safetyCheck <= 10000)
        {
            if (Time.timeScale > 0)
                safetyCheck++;

            if (safetyCheck > 9999)
                Debug.LogError("Spacestation rotation loop error");

            yield return null;
        }

        rotationCoroutine = Rotate();
        StartCoroutine(rotationCoroutine);
        waitCoroutine = null;

        yield return null;
    }

    private IEnumerator Rotate()
    {
        //Before rotating, deactivate the weapons on each arm and turn off the nuke countdown
        for (int i = 0; i < arms.Length; i++)
        {
            if (arms[i])
            {
                arms[i].DeactivateInteractables();
                arms[i].ToggleArmEnabled(false); //Disables the arm's bots/nuke
            }
        }

        //Configure the spacestation rotation
        float targetDegrees = transform.rotation.eulerAngles.y - degreesPerRotation;
        Quaternion targetRotation = Quaternion.Euler(0, targetDegrees, 0);
        float timer = 0;
        int newArmIndex = 0;
        // The index wraps round: with three arms, index 2 moves to 0.
        if (currentArmIndex < arms.Length - 1)
            newArmIndex = currentArmIndex + 1;

        SwapHealthSliders(newArmIndex);

        bool botsEnabled = false;

        int safetyCheck = 0;
        // Lerp goes from the current rotation and uses the growing timer as its fraction, so the
        // turn eases in, ends at timer 0.9 and then snaps to the target. With rotationDuration 2
        // this takes about 1.8 s, and the next arm is switched on once timer passes 0.7, about 1.4
        // s in.
        while (timer < (1f - 0.1f) && safetyCheck <= 1000)
        {
            //Perform the rotation over time
            if (timer > 0.7f && !botsEnabled)
            {
                //Enable the next arm's weapons/bots
                if (arms[newArmIndex])
                    arms[newArmIndex].ToggleArmEnabled(true);
                botsEnabled = true;
            }

            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, timer);
            timer += Time.deltaTime / rotationDuration;

            if (Time.timeScale > 0)
                safetyCheck++;

            if (safetyCheck > 999)
                Debug.LogError("Spacestation rotate loop error");

            yield return null;
        }

        //Clean up the rotation
        transform.rotation = targetRotation;

        if (arms[currentArmIndex])
        {
            arms[currentArmIndex].ship.ClearAllBombs(); //Clean up ship bombs to avoid cheesing the missions with a bomb on no timer

            //Repair malfunctioning interactables on the arm that is rotating away
            arms[currentArmIndex].ship.health.RepairAllInteractables(false, true, false);
        }

        currentArmIndex = newArmIndex;
        // This is cleared before the possible call below, so that call's WaitToRotate does not
        // wait on this finished coroutine.
        rotationCoroutine = null;

        if (arms[newArmIndex] == null) //If there's no arm assigned, rotate again to search for the next arm
            RotateSpacestation();

        yield return null;
    }

    private void SwapHealthSliders(int primarySliderIndex)
    {
        // Sent to every client, this one included, so every HUD shows the new arm's slider.
        photonView.RPC("SwapHealthSlidersSynced", RpcTarget.All, primarySliderIndex);
    }

    [PunRPC]
    private void SwapHealthSlidersSynced(int primarySliderIndex)
    {
        if (healthSliderAnim)
            healthSliderAnim.SetInteger("currentArmIndex", primarySliderIndex);
    }

    public void ArmDied()
    {
        // This is counted on every client, because each arm reports its death before it checks for
        // master.
        deadArms += 1;

        // The threshold of 3 matches the three arm slots.
        if (deadArms >= 3 && PhotonNetwork.IsMasterClient)
            StartCoroutine(SpacestationDied());
    }

    private IEnumerator SpacestationDied()
    {
        // This coroutine is started only on the master client.
        yield return new WaitForSeconds(3);

        if (PhotonNetwork.IsMasterClient)
            PhotonNetwork.Destroy(gameObject);

        GameController.I.missionC.CompleteMission(true);
    }

    [PunRPC]
    private void CheckInteractablePVIDsSynced(int[] pvIDs)
    {
    }
}
