/*
 * Runs the ship's escape chair. While the local owner sits in it and holds interact, a charge
 * fraction rises from 0 to 1 over a duration set by the mode. The value is mirrored on a battery
 * display and streamed to other clients through OnPhotonSerializeView. At full charge the chair's
 * owner either switches every client to map navigation through the ChangeMode RPC or shows the
 * confirm panel, whose visible buttons then decide whether a second interact press warps or just
 * releases the seat. Entering navigatingMap ramps up the background parallax and clears enemy
 * ships, then opens the map, leaves the shop or advances the boss sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;

public class CaptainsChair : Interactable, IPunObservable
{
    /// <summary>
    /// Display fed with the charge fraction on every change, both from local charging and from
    /// network reads.
    /// </summary>
    public Battery battery;

    [FMODUnity.EventRef]
    public string chargingSoundLoop;

    [Header("Confirm Panel")]
    [SerializeField]
    private CaptainsChairConfirmPanel confirmPanel;

    [Header("Charging")]
    [SerializeField]
    private float slowChargeDuration = 5;
    [SerializeField]
    private float fastChargeDuration = 2;
    [Tooltip("How long it takes to reach 'warp speed'")]
    [SerializeField]
    private float timeToFastSpeed = 2;
    [Tooltip("How fast enemies are moved off screen when warping")]
    [SerializeField]
    private float enemyShipMoveSpeed = 100;

    [Header("Map Control")]
    [Tooltip("Reference to the ship on the map screen")]
    [SerializeField]
    private MapShipController shipController;

    [Header("Warp")]
    [Tooltip("Reference to the system controlling the background parallax effect")]
    [SerializeField]
    private backgroundParallax parallax;
    [Tooltip("Reference to the engine that gets turned on while warping")]
    public Engine[] engines;

    [Header("Button Prompt")]
    [Tooltip("How long should the player be sitting on the chair without pressing a button before the prompt appears")]
    [SerializeField]
    private float buttonPromptWaitDuration = 1f;
    [SerializeField]
    private RectTransform buttonPromptPanel;
    [SerializeField]
    private GameObject waypointTooltip;

    [Header("Debug")]
    [ReadOnly]
    public Mode mode;
    [ReadOnly]
    [SerializeField]
    private float captainsChairChargePercent = 0;
    [ReadOnly]
    [SerializeField]
    private float timeActiveSinceButtonPressed = 0;

    private RectTransform confirmPanelRect;
    Vector3 confirmPanelStartingPos = Vector3.zero;
    private FMOD.Studio.EventInstance chargingSoundLoopInstance;
    /// <summary>
    /// Tracks the loop's current state so PlayLoop and StopLoop are called only when it changes,
    /// not on every frame.
    /// </summary>
    private bool chargingSoundIsPlaying = false;

    public enum Mode
    {
        slowEscape,
        fastEscape,
        navigatingMap
    }

    /// <summary>
    /// Binds the charging loop to this chair's transform and ship type, caches the confirm panel
    /// rect, and starts each enable with an empty battery.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        chargingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargingSoundLoop, chargingSoundLoopInstance, ship.shipType, false);
        confirmPanelRect = confirmPanel.GetComponent<RectTransform>();
        confirmPanelStartingPos = confirmPanelRect.position;
        ResetBatteryFill();
    }

    public override void Start()
    {
        base.Start();
        // Every kind of mission start empties the charge, so a new mission never begins
        // half-charged.
        GameController.I.missionC.startCombatMission.AddListener(ResetBatteryFill);
        GameController.I.missionC.startBossMission.AddListener(ResetBatteryFill);
        GameController.I.missionC.startNonCombatMission.AddListener(ResetBatteryFill);
        GameController.I.missionC.startMinigameMission.AddListener(ResetBatteryFill);
    }

    public override void Update()
    {
        base.Update();
        // Starts false each frame and is set only by a frame that adds charge, so the sound stops
        // on the first frame interact is released.
        bool isPlayingChargingSound = false;

        if (state == State.inUse && playerInput && playerInput.inputEnabled)
        {
            // The hint shows only to the seated owner who is not charging, before the panel is up
            // or the charge is full, outside map mode, and outside the intro mission.
            if (playerInput.player.photonView.IsMine && !playerInput.interactHold && !confirmPanel.gameObject.activeInHierarchy && captainsChairChargePercent < 1
                && mode != Mode.navigatingMap && GameController.I.missionC.currentMission != GameController.I.missionC.intro)
            {
                timeActiveSinceButtonPressed += Time.deltaTime;
                // With a wait of 1, the prompt appears after one full second of sitting idle and
                // follows the chair's screen position every frame after that.
                if (timeActiveSinceButtonPressed >= buttonPromptWaitDuration)
                {
                    buttonPromptPanel.position = Camera.main.WorldToScreenPoint(transform.position);
                    buttonPromptPanel.gameObject.SetActive(true);
                }
            }
            else
            {
                timeActiveSinceButtonPressed = 0;
                buttonPromptPanel.gameObject.SetActive(false);
            }

            // In map mode the seated player's input is forwarded to the map ship, whose ownership
            // was handed to them when they sat down.
            if (mode == Mode.navigatingMap && GameController.I.variables.hud.mapControlsEnabled)
            {
                shipController.moveVector = playerInput.moveVector;
                shipController.interactHold = playerInput.interactHold;
                shipController.sprintHold = playerInput.sprintHold;
            }
            else if (mode == Mode.slowEscape || mode == Mode.fastEscape)
            {
                // Charging happens only while the panel is hidden. Once the panel is shown,
                // interact presses are read as confirm or cancel instead.
                if (!confirmPanel.gameObject.activeSelf)
                {
                    if (playerInput.interactHold)
                    {
                        float timeToFillBattery = 0;
                        if (mode == Mode.slowEscape)
                        {
                            timeToFillBattery = slowChargeDuration;
                        }
                        else if (mode == Mode.fastEscape)
                        {
                            timeToFillBattery = fastChargeDuration;
                        }

                        // The rate is linear and unclamped, so the last frame can push the value
                        // slightly past 1. The >= 1 check below still catches it.
                        captainsChairChargePercent += (1 / timeToFillBattery) * Time.deltaTime;
                        isPlayingChargingSound = true;
                        battery.UpdateBatteryCharge(captainsChairChargePercent);
                        // Only the owner of the chair's view makes the decision, so a single RPC
                        // or panel results. Other clients just see the synced charge.
                        if (photonView.IsMine && captainsChairChargePercent >= 1)
                        {
                            // Warping straight to the map needs a finished mission and no open
                            // hull breach. In every other case, the panel explains what happens or
                            // why it is blocked.
                            if (GameController.I.missionC.missionComplete)
                            {
                                if (CheckIfCanWarp())
                                {
                                    // The epilogue always asks for confirmation, even when warping
                                    // is otherwise allowed.
                                    if ((bool)GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.type == Mission.Type.epilogue)
                                    {
                                        ShowConfirmPanel();
                                    }
                                    else
                                    {
                                        ChangeMode(Mode.navigatingMap);
                                    }
                                }
                                else
                                {
                                    ShowConfirmPanel();
                                }
                            }
                            else
                            {
                                ShowConfirmPanel();
                            }
                        }
                    }
                }
                else if (confirmPanel.gameObject.activeSelf && playerInput.interactButtonDown)
                {
                    if (confirmPanel.confirmButton.gameObject.activeSelf)
                    {
                        ChangeMode(Mode.navigatingMap);
                    }
                    else
                    {
                        Deactivate();
                    }
                }
                
            } 
        }
        // Runs even when the chair is not in use, so leaving the seat also stops the charging
        // sound.
        ToggleChargingSound(isPlayingChargingSound);
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        // Runs on all clients. Every state change clears the idle prompt and its timer.
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        timeActiveSinceButtonPressed = 0;
        buttonPromptPanel.gameObject.SetActive(false);

        State toState = (State)toStateIndex;
        if (toState == State.inUse)
        {
            Character characterUsingObj;
            if (characterPhotonViewId < 0)
            {
                characterUsingObj = null;
            }
            else
            {
                characterUsingObj = PhotonView.Find(characterPhotonViewId).GetComponent<Character>();
            }

            ToggleArrow(false);
            // Hands the map ship's PhotonView to the seated character's controller, so that
            // player's client drives the map ship.
            if (shipController.photonView.Controller != characterUsingObj.photonView.Controller)
            {
                shipController.photonView.TransferOwnership(characterUsingObj.photonView.Controller);
            }
        }
        else if (toState == State.idle || toState == State.broken || toState == State.unusable)
        {
            // When the seat is freed, broken or disabled, the charge empties only while a mission
            // exists. The arrow returns only when the mission is done, when there is none, or in a
            // shop.
            if ((bool)GameController.I.missionC.currentMission)
            {
                ResetBatteryFill();
            }

            if (confirmPanel.gameObject.activeSelf)
            {
                confirmPanel.ShrinkPanel();
            }

            if (GameController.I.missionC.missionComplete || (GameController.I.missionC.currentMission == null) || GameController.I.missionC.currentMission.type == Mission.Type.shop)
            {
                ToggleArrow(true);
            }  
        }
    }

    public void ChangeMode(Mode toMode)
    {
        // RpcTarget.All includes the sender, so the local state also changes only through
        // ChangeModeSynced.
        photonView.RPC("ChangeModeSynced", RpcTarget.All, (byte)toMode);
    }

    [PunRPC]
    public void ChangeModeSynced(byte toModeByte)
    {
        Mode toMode = (Mode)toModeByte;
        mode = toMode;
        if (confirmPanel.gameObject.activeInHierarchy)
        {
            confirmPanel.ShrinkPanel();
        }
        // Escape modes restart from an empty charge. Map mode overwrites this with 1 just below.
        captainsChairChargePercent = 0;
        if (toMode == Mode.navigatingMap)
        {
            captainsChairChargePercent = 1;
            battery.UpdateBatteryCharge(1);
            // The arrow reappears only while nobody is seated.
            if (characterUsingObject == null)
            {
                ToggleArrow(true);
            }

            foreach (Engine engine in engines)
            {
                engine.ChangeMode(Engine.Mode.fast);
            }
            StartCoroutine(SpeedUpParallax(true));
        }
        else
        {
            foreach (Engine engine in engines)
            {
                engine.ChangeMode(Engine.Mode.standard);
            }
            // Unity cannot start a coroutine on an inactive object, so the slow-down ramp is
            // skipped when the chair is inactive.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SpeedUpParallax(false));
            }
        }
    }

    private void ToggleChargingSound(bool on)
    {
        if (chargingSoundIsPlaying != on)
        {
            if (on)
            {
                AudioController.I.PlayLoop(chargingSoundLoopInstance, "captain's chair charging");
            }
            else
            {
                AudioController.I.StopLoop(chargingSoundLoopInstance, false);
            }
            chargingSoundIsPlaying = on;
        }
    }

    /// <summary>
    /// Resets the idle prompt, lets the panel pick its message and buttons, and places the panel at
    /// the chair's screen position before showing it.
    /// </summary>
    private void ShowConfirmPanel()
    {
        timeActiveSinceButtonPressed = 0;
        buttonPromptPanel.gameObject.SetActive(false);
        confirmPanel.AssignConfirmPanelText();
        confirmPanelRect.position = Camera.main.WorldToScreenPoint(transform.position);
        confirmPanel.gameObject.SetActive(true);
    }

    void LeaveShop()
    {
        StartCoroutine(LeaveShopCo());
    }

    /// <summary>
    /// Waits for the shop departure visuals to finish, then opens the map and autosaves, in that
    /// order.
    /// </summary>
    IEnumerator LeaveShopCo()
    {
        GameController.I.variables.shopVisuals.LeaveShop();
        yield return new WaitForSeconds(GameController.I.variables.shopVisuals.timeToLeaveShop);
        GameController.I.missionC.OpenMap(true);
        SaveController.I.autosaveController.Save();
    }

    /// <summary>
    /// Returns false if any interactable on the player ship is a HullBreach whose state is anything
    /// other than noBreach. Returns true otherwise, including when the ship has no interactables.
    /// </summary>
    bool CheckIfCanWarp()
    {
        foreach (Interactable interactable in GameController.I.variables.playerShip.interactables)
        {
            if (interactable is HullBreach && (((HullBreach)interactable)._breachState != HullBreach.BreachState.noBreach))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies the enemy list first, so removals made after the ramp do not change the collection
    /// being read. Hovering is stopped on every enemy in both directions.
    /// </summary>
    public IEnumerator SpeedUpParallax(bool on)
    {
        float timer = 0;

        List<Ship> enemyShips = new List<Ship>();
        foreach (Ship s in GameController.I.variables.activeEnemyShips)
        {
            enemyShips.Add(s);
            Hover h = s.GetComponent<Hover>();
            if (h)
            {
                h.ToggleHovering(false, false);
            }
        }


        if (on)
        {
            foreach (Ship enemyShip in enemyShips)
            {
                // Packages and bots are networked objects, so only the master client drops or
                // destroys them.
                if (PhotonNetwork.IsMasterClient)
                {
                    if (enemyShip != null)
                    {
                        if (enemyShip.packagesParent.childCount > 0)
                        {
                            for (int i = 0; i < enemyShip.packagesParent.childCount; i++)
                            {
                                enemyShip.packagesParent.GetChild(i).GetComponent<Package>().DropAndDestroy();
                            }
                        }

                        if (enemyShip.botController.bots.Count > 0)
                        {
                            for (int i = 0; i < enemyShip.botController.bots.Count; i++)
                            {
                                PhotonNetwork.Destroy(enemyShip.botController.bots[i].gameObject);
                            }
                        }
                    }
                }
            }

            // The timer goes from 0 to 1 over timeToFastSpeed seconds while speed rises at (fast
            // minus default) / timeToFastSpeed per second. For example, with default 1, fast 11
            // and a ramp of 2, speed rises by 5 per second and reaches 11 after 2 s.
            int safetyCheck = 0;
            // Frames are counted only while timeScale is above 0. While paused, deltaTime is 0, so
            // neither the timer nor the counter moves. The loop ends after about 1000 unpaused
            // frames even if the timer has not reached 1.
            while (timer < 1 && safetyCheck <= 1000)
            {
                parallax.currentShipSpeed += (parallax.fastShipSpeed - parallax.defaultShipSpeed) * (Time.deltaTime / timeToFastSpeed);
                parallax.currentShipSpeed = Mathf.Clamp(parallax.currentShipSpeed, parallax.defaultShipSpeed, parallax.fastShipSpeed);

                foreach (Ship enemyShip in enemyShips)
                {
                    if (enemyShip != null)
                    {
                        // Only ships that flew into position are slid away. Others keep their
                        // place.
                        if (enemyShip.shipMoveIntoPosition && enemyShip.shipMoveIntoPosition.movesIntoPosition)
                        {
                            enemyShip.transform.position -= Vector3.forward * Time.deltaTime * enemyShipMoveSpeed;
                        }
                    }

                }

                timer += Time.deltaTime / timeToFastSpeed;

                // safety check
                if (Time.timeScale > 0)
                {
                    safetyCheck++;
                }
                if (safetyCheck > 999)
                {
                    Debug.LogError("Captains chair loop error");
                }

                yield return null;
            }

            // After the ramp, drifted ships are dropped from the active list on every client and
            // destroyed only by the master.
            foreach (Ship enemyShip in enemyShips)
            {
                if (enemyShip && enemyShip.shipMoveIntoPosition && enemyShip.shipMoveIntoPosition.movesIntoPosition)
                {
                    GameController.I.variables.activeEnemyShips.Remove(enemyShip);
                    if (PhotonNetwork.IsMasterClient)
                    {
                        PhotonNetwork.Destroy(enemyShip.gameObject);
                    }
                }
            }


            // What follows the warp depends on the mission. A shop leaves the shop. The last boss
            // mission, outside demo mode, starts finalBossExhaust. During finalBossExhaust the
            // mothership flies away. Anything else opens the map.
            if (mode == CaptainsChair.Mode.navigatingMap)
            {
                if ((bool)GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.type == Mission.Type.shop)
                {
                    LeaveShop();
                }
                else if (DemoController.I.demoModeEnabled == false && GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission == GameController.I.missionC.bossMissions[GameController.I.missionC.bossMissions.Length - 1])
                {
                    GameController.I.missionC.StartMission(GameController.I.missionC.finalBossExhaust, true);
                }
                else if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission == GameController.I.missionC.finalBossExhaust)
                {
                    BossMothership boss = FindObjectOfType<BossMothership>();
                    if (boss)
                    {
                        boss.FlyAway();
                    }
                    else
                    {
                        Debug.LogError("Trying to fly away from mothership but mothership not found");
                    }
                }
                else
                {
                    GameController.I.missionC.OpenMap(true);
                }

            }
            else
            {
                Debug.Log("Captains chair mode not recognized for speeding up parallax");
            }

            yield return null;
        }
        else
        {
            // Mirror of the ramp up: speed falls at the same rate, clamped at the default, under
            // the same frame cap.
            int safetyCheck = 0;
            while (timer < 1 && safetyCheck <= 1000)
            {
                parallax.currentShipSpeed -= (parallax.fastShipSpeed - parallax.defaultShipSpeed) * (Time.deltaTime / timeToFastSpeed);
                parallax.currentShipSpeed = Mathf.Clamp(parallax.currentShipSpeed, parallax.defaultShipSpeed, parallax.fastShipSpeed);

                timer += Time.deltaTime / timeToFastSpeed;

                // safety check
                if (Time.timeScale > 0)
                {
                    safetyCheck++;
                }
                if (safetyCheck > 999)
                {
                    Debug.LogError("Captains chair loop error 2");
                }

                yield return null;
            }

            yield return null;
        }
    }

    /// <summary>
    /// A broken chair loses its charge and hides both hints.
    /// </summary>
    public override void BreakInteractable()
    {
        base.BreakInteractable();
        ResetBatteryFill();
        ToggleArrow(false);
    }

    /// <summary>
    /// After repair, the arrow returns only when the mission is finished.
    /// </summary>
    public override void CompleteRepair()
    {
        base.CompleteRepair();
        if (GameController.I.missionC.missionComplete)
        {
            ToggleArrow(true);
        }
    }

    /// <summary>
    /// Turning on shows the arrow and waypoint only when the chair is idle or broken. A broken
    /// chair's repair tooltip is hidden so the arrow replaces it. Turning off hides both
    /// unconditionally.
    /// </summary>
    public void ToggleArrow(bool on)
    {
        if (on)
        {
            if (state == State.broken)
            {
                interactableHealth.repairTooltip.ToggleTooltip(false);
            }
            if (state == State.idle || state == State.broken)
            {
                arrowTooltip.ToggleTooltip(true);
                waypointTooltip.SetActive(true);
            }
        }
        else
        {
            arrowTooltip.ToggleTooltip(false);
            waypointTooltip.SetActive(false);
        }
    }

    void ResetBatteryFill()
    {
        captainsChairChargePercent = 0;
        battery.UpdateBatteryCharge(captainsChairChargePercent);
    }

    /// <summary>
    /// An idle chair offers its upgrade panel to a player carrying a mod package. This happens only
    /// if nobody else is upgrading it or this player already is.
    /// </summary>
    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            // The collider may sit on a child of the player, so the lookup falls back to the
            // parents.
            PlayerController player = collision.GetComponent<PlayerController>();
            if (!player)
            {
                player = collision.GetComponentInParent<PlayerController>();
            }

            if (state == State.idle)
            {
                if (player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.mod)
                {
                    if ((interactableUpgrade.playerUpgradingInteractable == null) || (interactableUpgrade.playerUpgradingInteractable == player))
                    {
                        interactableUpgrade.ToggleUpgradePanel(true, player, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the charging loop when the chair is disabled, so it cannot keep playing.
    /// </summary>
    private void OnDisable()
    {
        AudioController.I.StopLoop(chargingSoundLoopInstance, true);
    }

    /// <summary>
    /// The owner writes the single charge value and other clients read it and refresh their
    /// battery, so remote players watch the charge fill.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(captainsChairChargePercent);
        }
        else if (stream.IsReading)
        {
            captainsChairChargePercent = (float)stream.ReceiveNext();
            battery.UpdateBatteryCharge(captainsChairChargePercent);
        }
    }
}
