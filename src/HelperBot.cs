/*
 * Shared behavior for bots that belong to a launcher. While docked, the bot is pinned to the
 * launcher's bot position every frame. It goes home by targeting the launcher's bot target, and
 * its docked flag is reported to the launcher and streamed to other clients. ResetToDock snaps the
 * bot home and clears its target and carried package.
 */
using Pathfinding;
using Photon.Pun;
using UnityEngine;

public class HelperBot : Bot, IPunObservable
{
    [Header("Helper Bot Attributes")]
    public Transform carryingPosition;

    [ReadOnly] public HelperBotLauncher launcher;
    [Header("Debug")]
    [ReadOnly] public bool isDocked = true;

    float startingMoveSpeed = 1f;

    public override void Start()
    {
        base.Start();
        startingMoveSpeed = ai.maxSpeed;
    }

    public override void Update()
    {
        base.Update();

        // keep position and rotation locked while docked
        if (isDocked)
        {
            transform.position = launcher.botPosition.position;
            transform.rotation = launcher.botPosition.rotation;
        }
    }

    public override void Respawn()
    {
        ResetToDock(false);
    }

    public virtual void HeadBackToDock()
    {
        // Does nothing when already docked or already heading home, so calling it every tick never
        // resets the target.
        if (isDocked || currentTarget == launcher.botTarget)
            return;

        // A bot that is busy using or repairing something lets go of it before turning back.
        if(characterState == State.usingInteractable || characterState == State.repairing)
        {
            interactableBeingUsed.Deactivate();
        }

        SetCurrentTarget(new BotTargetPriority(launcher.botTarget, 1));
    }

    public virtual void ResetToDock(bool refillBattery)
    {
        // Docking is reported to the launcher first. The launcher may destroy this bot if another
        // bot is already docked there.
        ToggleIsDocked(true, refillBattery);
        SetCurrentTarget(null);

        if(floorCheck.pushCoroutine != null)
        {
            StopCoroutine(floorCheck.pushCoroutine);
        }

        if(packageBeingCarried)
        {
            packageBeingCarried.DropAndDestroy();
        }

        transform.position = launcher.botPosition.position;
        transform.rotation = launcher.botPosition.rotation;

        model.anim.SetBool("Walking", false);
    }

    public void ToggleIsDocked(bool docked, bool refillBattery)
    {
        isDocked = docked;

        if (launcher)
        {
            launcher.ToggleBotDocked(docked, this, refillBattery);
        }
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        // The flag is written after the base class fields, so readers must take it from the same
        // position in the stream.
        if (stream.IsWriting)
        {
            // We own this player: send the others our data
            stream.SendNext(isDocked);
        }
        else if (stream.IsReading)
        {
            isDocked = (bool)stream.ReceiveNext();
        }
    }
}
