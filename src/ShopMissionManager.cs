/*
 * Drives the ship's stop at the shop. Start halts hovering, sets demo challenge balances on the
 * master client, re-enables player input, locks ship interactables and holds friendly bots still.
 * The public methods are driven by animation events, which shake the camera, move the arm and
 * ramps, open the hull breaches, start a repair and play sounds. LeaveShop broadcasts
 * LeaveShopSynced to all clients, which plays the exit animation and restores hovering, music,
 * bots and interactables. OnDisable unlocks the interactables again if the game controller still
 * exists.
 */
using System;
using UnityEngine;
using FMODUnity;
using Photon.Pun;

public class ShopMissionManager : MonoBehaviourPun
{
    [SerializeField] Animator anim;

    [SerializeField] Animator repairArmAnimator;
    [SerializeField] Animator shopArmAnimator;
    [SerializeField] Animator rampAnimator;

    [SerializeField] bool lockInteractables = true;

    [Tooltip("Used by captain's chair to delay opening map until clear of shop")]
    public float timeToLeaveShop = 4f;

    [SerializeField] bool shakeCamera = true;
    [SerializeField] bool rumbleControllers = true;

    [Tooltip("The sound played as the ship lands on the shop platform"), EventRef] public string shipLandingSound = "";

    [SerializeField] ShopExchangeWithdraw withdrawInteractable;

    [Header("Debug")]
    [ReadOnly] public bool shopCanBeUsed = false;

    void Start()
    {
        Hover hover = GameController.I.variables.playerShip.GetComponent<Hover>();
        if(hover){
            hover.ToggleHovering(false, false);
        }

        // if in demo mode, all players start with same amount of money
        if(DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge){
            // Splits the total evenly and rounds: 1000 across 3 active players gives 333.33, so
            // each player gets 333.
            int startingBalance = Mathf.RoundToInt((float)DemoController.I.demoChallengeStartingTotalMoney / (float)GameController.I.variables.activePlayerCount);
            for(int i = 0; i < GameController.I.variables.players.Length; i++){
                // Only the master client writes balances, and it skips empty player entries.
                if(PhotonNetwork.IsMasterClient && GameController.I.variables.players[i] != null){
                    GameController.I.walletC.SetPlayerBalance(GameController.I.variables.players[i].playerId, startingBalance);
                }
            }
        }

        // Unlock all player controllers
        for(int i = 0; i < GameController.I.variables.players.Length; i++){
            if(GameController.I.variables.players[i] != null){
                GameController.I.variables.players[i].input.inputEnabled = true;
            }
        }

        // used so multiple gunners dont hop in all the gun seats when you skip the loading screen
        if(lockInteractables){
            foreach(Interactable interactable in GameController.I.variables.playerShip.interactables){
                // Stay locked until LeaveShopSynced or OnDisable unlocks them.
                interactable.isLockedForPlayers = true;
            }   
        }

        // prevent friendly bots from interacting with world while the shop is loading in, they'll shoot as normal
        foreach(Bot bot in GameController.I.variables.playerShip.botController.bots){
            if(bot.gameObject.activeInHierarchy && bot.friendlyModule){
                bot.friendlyModule.shouldStayStill = true;
            }
        }
    }

    // Called in animation events (LC Gameplay)
    public void ShakeCameraAndControllers(){
        // Unlocks only the captain's chair at this animation moment; the other interactables stay
        // locked.
        GameController.I.variables.captainsChair.isLockedForPlayers = false;

        if(shakeCamera){
            GameController.I.variables.cam.ShakeCamera(CameraController.ShakeType.small);
        }

        if(rumbleControllers){
            for(int i = 0; i < GameController.I.variables.players.Length; i++){
                if(GameController.I.variables.players[i] && GameController.I.variables.players[i].input){
                    GameController.I.variables.players[i].input.RumbleController(PlayerInputController.RumbleIntensity.low, PlayerInputController.RumbleDuration.low, 0);
                }
            }
        }
    }

    public void MoveShopArmIntoPosition(){
        // This method and MoveShopArmBackToWall fire the same "Next" trigger, so the arm's
        // animator state decides which move plays, and the calls must alternate.
        shopArmAnimator.SetTrigger("Next");
    }

    public void MoveShopArmBackToWall(){
        shopArmAnimator.SetTrigger("Next");
    }

    public void LowerRamps(){
        // The music switches to the shop track as the ramps go down.
        AudioController.I.SwitchMusicTrack(AudioController.MusicName.shop);
        rampAnimator.SetTrigger("Next");
    }

    public void RaiseRamps(){
       rampAnimator.SetTrigger("Next");
    }

    public void LowerHullBreaches(){
        foreach(Animator hullBreach in GameController.I.variables.shopHullBreachAnims){
            hullBreach.SetBool("isOpen", true);
        }

        // Moves the camera framing to the shop position; RaiseHullBreaches returns it to the left
        // position.
        GameController.I.variables.cam.ChangeShipPosition(CameraController.ShipPosition.shop);
    }

    public void RaiseHullBreaches(){
        foreach(Animator hullBreach in GameController.I.variables.shopHullBreachAnims){
            hullBreach.SetBool("isOpen", false);
        }

        GameController.I.variables.cam.ChangeShipPosition(CameraController.ShipPosition.left);
    }

    public void TriggerRepairArm(){
        // Don't automatically repair the ship if it's already full hull            Don't repair if the hull is full but there's uncured grey damage
        if(GameController.I.variables.playerShip.health.currentHullHealth + 0.1f >= GameController.I.variables.playerShip.health.maxHullHealth - GameController.I.variables.playerShip.health.currentGreyDamage){
            return;
        }
        
        repairArmAnimator.SetTrigger("Repair");
    }

    public void DisableShipEngines(){
        foreach(Engine engine in GameController.I.variables.captainsChair.engines){
            engine.ChangeMode(Engine.Mode.off);
        }
    }

    public void PlayLandingSound(){
        AudioController.I.PlayOneShot(shipLandingSound, transform, Ship.Type.none);
    }

    // Called by Captains chair trigger 
    public void LeaveShop(){
        // RpcTarget.All includes the caller, so the leaving client runs the same steps.
        photonView.RPC("LeaveShopSynced", RpcTarget.All);
    }
    
    [PunRPC]
    void LeaveShopSynced(){
        AudioController.I.SwitchMusicTrack(AudioController.MusicName.map);

        anim.SetTrigger("shopExit");

        Hover hover = GameController.I.variables.playerShip.GetComponent<Hover>();
        if(hover){
            hover.ToggleHovering(true, false);
        }

        // Each client checks its own withdraw balance and records the achievement if money is
        // left.
        if(withdrawInteractable && withdrawInteractable.currentBalance > 0){
            AchievementController.I.list.LeaveMoneyInTheShop();
        }

        // allow friendly bots to interact once again
        foreach(Bot bot in GameController.I.variables.playerShip.botController.bots){
            if(bot.gameObject.activeInHierarchy && bot.friendlyModule){
                bot.friendlyModule.shouldStayStill = false;
            }
        }

        // return all interactables to unlocked state
        foreach(Interactable interactable in GameController.I.variables.playerShip.interactables){
            interactable.isLockedForPlayers = false;
        }
    }

    // -- Cleanup -- 
    void OnDisable(){
        // Skips cleanup when the controller or its variables are gone, since the loop below reads
        // from them.
        if(!GameController.I || !GameController.I.variables){
            return;
        }

        // return all interactables to unlocked state
        foreach(Interactable interactable in GameController.I.variables.playerShip.interactables){
            interactable.isLockedForPlayers = false;
        }
    }
}
