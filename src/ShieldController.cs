/*
 * Runs a ship's shield station, which charges a battery, raises a movable shield bubble when a
 * player uses it, and spends the bubble's time as it lasts or takes damage. FixedUpdate does three
 * jobs each step: it moves the bubble from stick or mouse input, charges the battery on the master
 * client while the bubble is off, and drains the bubble's duration while it is on. Only the photon
 * view's owner may toggle the bubble or apply damage. It does so through RPCs, so every client
 * runs ToggleShieldBubbleSynced and TakeBubbleDamageSynced with the same values. Each charge
 * allows interactableUpgrade.capacity activations before the battery empties again.
 */
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class ShieldController : Interactable, IPunObservable
{
    [Header("Shield Controller")]
    public Battery battery;
    [Header("Shield Bubble")]
    public float movementSpeed = 10;
    [SerializeField] private bool canMoveShieldWithMouse = false;
    [SerializeField] private Slider durationSlider = null;
    [SerializeField] private Transform sliderWorldPosition = null;
    [Tooltip("The small version of the bubble that sits on the shield controller to indicate it's ready to use")]
    [SerializeField] private GameObject bubblePreview;
    [Tooltip("The shield cylinder that hovers above the ship")]
    public ShieldBubble shieldBubble;

    [Tooltip("Whether the shield times out, or is just a permanent fixture on the ship")]
    [SerializeField] private bool hasBubbleDuration = true;
    [Tooltip("Whether the shield's duration can be reduced as the shield takes damage")]
    [SerializeField] private bool hasBubbleHealth = true;
    [EventRef]
    public string shieldBubbleSound = "";
    public float bubbleDuration = 20;
    [Tooltip("How much max health should the shield bubble have, set by the ship's total hull health")]
    [Range(0, 1)]
    public float bubbleHealthPercentOfHull = 0.2f;
    [Range(0, 1)][ReadOnly][SerializeField] private float currentBubbleDurationPercent = 1f;
    [Tooltip("Health that the bubble started with when it was enabled most recently")]
    [ReadOnly][SerializeField] private float startingHealthWhenEnabled = 1f;

    [Header("Debug")]
    [ReadOnly] public int currentTimesActivatedThisCharge = 0;
    /// <summary>
    /// Mirrors whether the bubble should be on, as last set through ToggleShieldBubbleSynced; it
    /// guards ToggleShieldBubble against repeat calls.
    /// </summary>
    [ReadOnly][SerializeField] private bool bubbleIsActive;




    private Camera _cam;

    //What the bubble's health should start with, based on the ship's hull health and the bubbleHealthPercentOfHull
    public float bubbleMaxHealth
    {
        // Example: a hull with 500 max health and the default 0.2 gives the bubble 100 health.
        get
        {
            return ship.health.maxHullHealth * bubbleHealthPercentOfHull;
        }
    }

    private Camera cam
    {
        get
        {
            if (_cam == null)
            {
                _cam = Camera.main;
            }
            return _cam;
        }
    }


    



    public override void OnEnable()
    {
        base.OnEnable();

        // Each time the station is enabled it starts fully charged.
        currentChargePercent = 1;
        battery.UpdateBatteryCharge(currentChargePercent);
    }

    public override void Start()
    {
        base.Start();

        // Seeds the guard flag from the bubble's actual state, so the first ToggleShieldBubble
        // call is not swallowed.
        bubbleIsActive = shieldBubble.gameObject.activeInHierarchy;
    }



    private void FixedUpdate()
    {
        // Input is ignored for the first 0.1 s after activation. The stick takes priority, and the
        // mouse is used only when the stick is idle, the setting allows it and the cursor is
        // visible.
        if (state == State.inUse && playerInput != null && timeSinceActivated >= 0.1f)
        {
            if (shieldBubble && shieldBubble.gameObject.activeSelf)
            {
                Vector2 playerAxisInput = playerInput.moveVector;
                if (playerAxisInput.magnitude != 0)
                {
                    MoveShield(playerAxisInput);
                }
                else if (canMoveShieldWithMouse && playerInput.rewiredPlayer != null && playerInput.rewiredPlayer.controllers.hasMouse && Cursor.visible == true)
                {
                    MoveShieldWithMouse();
                }
            }
        }

        //Charging the shield
        if(!shieldBubble.gameObject.activeInHierarchy && PhotonNetwork.IsMasterClient && interactableUpgrade.cooldown > 0)
        {
            if (state == State.idle || state ==  State.inUse)
            {
                currentChargePercent = Mathf.Clamp(currentChargePercent + (Time.deltaTime / interactableUpgrade.cooldown), 0f, 1f);
                battery.UpdateBatteryCharge(currentChargePercent);

                if (currentChargePercent >= 1f)
                {
                    // The preview RPC is sent once, when charging completes. Its handler also sets
                    // the charge to 1 on every client.
                    if (!bubblePreview.activeInHierarchy)
                    {
                        photonView.RPC("ToggleBubblePreview", RpcTarget.All, true);
                    }
                }
            }
        }

        //Shield bubble duration
        if (hasBubbleDuration && shieldBubble.gameObject.activeInHierarchy)
        {
            // Each fixed step, where deltaTime is the fixed step, removes deltaTime /
            // bubbleDuration; with 20 s a full bubble lasts 20 s unless damage cuts it short. At
            // 0, ToggleShieldBubble(false) is called on every step, but the bubbleIsActive guard
            // stops all but the first.
            if(currentBubbleDurationPercent > 0)
            {
                currentBubbleDurationPercent = Mathf.Clamp(currentBubbleDurationPercent - (Time.deltaTime / bubbleDuration), 0f, 1f);
                if (durationSlider)
                {
                    durationSlider.value = currentBubbleDurationPercent;
                }
            }
            else
            {
                ToggleShieldBubble(false);
            }
        }


        if (durationSlider && sliderWorldPosition)
        {
            // The slider is re-projected every step so it stays over its world anchor while the
            // ship or camera moves.
            durationSlider.transform.position = RectTransformUtility.WorldToScreenPoint(cam, sliderWorldPosition.position);
        }

    }


    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);
        // While the battery is not full and the bubble is off, only players carrying a toolbox or
        // an upgrade package may use the station. In every other case the base rule decides.
        if(canInteract && currentChargePercent < 1f && !shieldBubble.gameObject.activeInHierarchy)
        {
            if(!player.packageBeingCarried || (player.packageBeingCarried.packageType != Package.Type.toolbox && player.packageBeingCarried.packageType != Package.Type.upgrade))
            {
                canInteract = false;
            }
        }
        return canInteract;
    }


    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        if((State)toStateIndex == State.inUse)
        {
            Character characterInteracting = null;
            if(characterPhotonViewId >= 0)
            {
                PhotonView characterView = PhotonView.Find(characterPhotonViewId);
                characterInteracting = characterView != null ? characterView.GetComponent<Character>() : null;
            }

            // The carried package is checked before the base call. A player bringing an upgrade
            // uses the interaction for the upgrade instead of raising the bubble.
            bool wasPackageUpgradeRepairBay = false;
            if (characterInteracting && characterInteracting.packageBeingCarried && characterInteracting.packageBeingCarried.packageType == Package.Type.upgrade)
            {
                wasPackageUpgradeRepairBay = true;
            }

            base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

            // The bubble is raised only for a player character, with a full charge and while it is
            // not already showing.
            if (!wasPackageUpgradeRepairBay && characterInteracting && (characterInteracting is PlayerController) && currentChargePercent >= 1f && !shieldBubble.gameObject.activeInHierarchy)
            {
                ToggleShieldBubble(true);
            }
        }
        else
        {
            base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        }
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();

        // A broken station drops its bubble, and the owner also hides the ready preview on all
        // clients.
        ToggleShieldBubble(false);

        if (photonView.IsMine)
        {
            photonView.RPC("ToggleBubblePreview", RpcTarget.All, false);
        }
    }




    private void MoveShield(Vector2 playerAxisInput)
    {
        if (shieldBubble == null || ship == null)
        {
            return;
        }

        Vector3 shieldBubblePos = shieldBubble.transform.position;
        // Stick up moves the bubble toward negative world x and stick right toward positive z.
        // Each axis is clamped to the ship's bounds offset by the ship's position.
        shieldBubblePos.x -= playerAxisInput.y * movementSpeed * Time.deltaTime;
        shieldBubblePos.x = Mathf.Clamp(shieldBubblePos.x, ship.transform.position.x + ship.minBounds.x, ship.transform.position.x + ship.maxBounds.x);

        shieldBubblePos.z += playerAxisInput.x * movementSpeed * Time.deltaTime;
        shieldBubblePos.z = Mathf.Clamp(shieldBubblePos.z, ship.transform.position.z + ship.minBounds.z, ship.transform.position.z + ship.maxBounds.z);

        shieldBubble.transform.position = shieldBubblePos;
    }

    private void MoveShieldWithMouse()
    {
        if (shieldBubble == null || ship == null)
        {
            return;
        }

        float shieldControllerDistFromCam = Vector3.Distance(shieldBubble.transform.position, cam.transform.position);
        // The mouse is projected at the bubble's distance from the camera. The offset to it is
        // clamped to length 1, so the bubble moves at most movementSpeed and slows as the cursor
        // gets near it.
        Vector3 directionToMouse = Vector3.ClampMagnitude(cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, shieldControllerDistFromCam)) - shieldBubble.transform.position, 1f);

        Vector3 shieldBubblePos = shieldBubble.transform.position;
        shieldBubblePos.x += directionToMouse.x * movementSpeed * Time.deltaTime;
        shieldBubblePos.x = Mathf.Clamp(shieldBubblePos.x, ship.transform.position.x + ship.minBounds.x, ship.transform.position.x + ship.maxBounds.x);

        shieldBubblePos.z += directionToMouse.z * movementSpeed * Time.deltaTime;
        shieldBubblePos.z = Mathf.Clamp(shieldBubblePos.z, ship.transform.position.z + ship.minBounds.z, ship.transform.position.z + ship.maxBounds.z);

        shieldBubble.transform.position = shieldBubblePos;
    }



    [PunRPC]
    private void ToggleBubblePreview(bool on)
    {
        bubblePreview.SetActive(on);
        if (on)
        {
            // Turning the preview on also marks the battery full, which keeps every client's
            // charge level in step with the master's.
            currentChargePercent = 1f;
            battery.UpdateBatteryCharge(currentChargePercent);
        }
    }




    public void ToggleShieldBubble(bool on)
    {
        // Nothing happens when the requested state is already the current one.
        if(bubbleIsActive == on)
        {
            return;
        }

        Vector3 bubbleLocalPos = shieldBubble.transform.localPosition;

        if(photonView.IsMine)
        {
            // The bubble's current local position is sent with the RPC, so every client places the
            // bubble at the owner's spot.
            photonView.RPC("ToggleShieldBubbleSynced", RpcTarget.All, on, bubbleLocalPos);

            if (!on)
            {
                // Only the owner runs Deactivate when the bubble turns off.
                Deactivate();
            }
        }
    }




    [PunRPC]
    private void ToggleShieldBubbleSynced(bool on, Vector3 bubbleLocalPos)
    {
        bubbleIsActive = on;
        if (on)
        {
            currentTimesActivatedThisCharge++;
            // The health for this activation is fixed from the hull's max health now;
            // TakeBubbleDamageSynced divides by it.
            startingHealthWhenEnabled = bubbleMaxHealth;

            if (hasBubbleDuration)
            {
                currentBubbleDurationPercent = 1f;
                if (durationSlider)
                {
                    durationSlider.value = currentBubbleDurationPercent;
                }
            }

            // A re-raise from the off branch below finds the bubble still fading out, so it is
            // restarted; otherwise the fade would switch it off behind bubbleIsActive.
            if (shieldBubble.gameObject.activeSelf)
            {
                shieldBubble.gameObject.SetActive(false);
            }
            shieldBubble.transform.localPosition = bubbleLocalPos;
            shieldBubble.gameObject.SetActive(on);

            AudioController.I.PlayOneShot(shieldBubbleSound, transform, ship.shipType);

        }
        else
        {
            shieldBubble.TurnOffShield();

            // Example with a capacity of 2: the second activation's end empties the battery,
            // resets the count and hides the preview. After the first one, a player still at the
            // station gets a new bubble right away through the else branch.
            if(currentTimesActivatedThisCharge >= interactableUpgrade.capacity)
            {
                currentChargePercent = 0f;
                battery.UpdateBatteryCharge(currentChargePercent);
                currentTimesActivatedThisCharge = 0;

                if (photonView.IsMine)
                {
                    photonView.RPC("ToggleBubblePreview", RpcTarget.All, false);
                }
            }
            else
            {
                if (state == State.inUse)
                {
                    // bubbleIsActive was set false above, so this call passes the guard; only the
                    // owner's call sends the RPC.
                    ToggleShieldBubble(true);
                }
            }

            if (CompareTag("ShieldModController"))
            {
                GameController.I.variables.hud.modsPanel.ModTriggered(GameController.I.modC.shieldMod);
            }
        }
    }


    public void TakeBubbleDamage(float damageAmount)
    {
        if (!hasBubbleHealth)
        {
            return;
        }

        if (photonView.IsMine)
        {
            // Every client may call this after a hit, but only the owner sends the RPC, so each
            // hit reduces the duration once.
            photonView.RPC("TakeBubbleDamageSynced", RpcTarget.All, damageAmount);
        }

    }

    [PunRPC]
    private void TakeBubbleDamageSynced(float damageAmount)
    {
        // Damage is taken as a share of the remaining duration. With 100 starting health, a
        // 25-damage hit removes 0.25, for example from 0.8 to 0.55; the next FixedUpdate turns the
        // bubble off once this reaches 0.
        float damagePercent = damageAmount / startingHealthWhenEnabled;
        currentBubbleDurationPercent = Mathf.Clamp(currentBubbleDurationPercent - damagePercent, 0f, 1f);
        if (durationSlider)
        {
            durationSlider.value = currentBubbleDurationPercent;
        }
    }


    public bool CheckIfWithinShield(Vector3 positionToCheck)
    {
        if (shieldBubble && shieldBubble.gameObject.activeInHierarchy)
        {
            Vector3 shieldCenterToPos = (shieldBubble.transform.position - positionToCheck);
            // An axis-aligned box test using half the bubble's world scale per axis, ignoring
            // rotation. A scale of (10, 4, 10) counts points within 5 units in x and z and 2 units
            // in y.
            if (Mathf.Abs(shieldCenterToPos.x) < Mathf.Abs(shieldBubble.transform.lossyScale.x) / 2 && Mathf.Abs(shieldCenterToPos.y) < Mathf.Abs(shieldBubble.transform.lossyScale.y) / 2 && Mathf.Abs(shieldCenterToPos.z) < Mathf.Abs(shieldBubble.transform.lossyScale.z) / 2)
            {
                return true;
            }
        }
        return false;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match: the charge first, then the bubble's local position.
        if (stream.IsWriting)
        {
            stream.SendNext(currentChargePercent);
            stream.SendNext(shieldBubble.transform.localPosition);
        }
        else if (stream.IsReading)
        {
            currentChargePercent = (float)stream.ReceiveNext();
            battery.UpdateBatteryCharge(currentChargePercent);
            Vector3 bubbleLocalPos = (Vector3)stream.ReceiveNext();
            shieldBubble.transform.localPosition = bubbleLocalPos;
        }
    }
}
