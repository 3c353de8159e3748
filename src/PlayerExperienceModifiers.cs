/*
 * Gives one player three multipliers (gun, repair, move). Each is read from a per-level table on
 * the experience controller, using that player's points in the matching skill as the index. While
 * enabled, it listens for Photon events and handles add-skill-point events meant for this player
 * by passing them to the experience controller. OnEnable needs a PlayerController on the same
 * object with its playerId set, because that id selects the stats record.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

public class PlayerExperienceModifiers : MonoBehaviour
{
    public float gunModifier
    {
        get
        {
            // The points count is the table index, so 2 gun points reads the third entry. The
            // count must stay below the table's length or the lookup throws.
            return GameController.I.experienceC.gunModifiersPerLevel[playerExperience.gunPoints];
        }
    }

    public float repairModifier
    {
        get
        {
            return GameController.I.experienceC.repairModifiersPerLevel[playerExperience.repairPoints];
        }
    }

    public float moveModifier
    {
        get
        {
            return GameController.I.experienceC.moveModifiersPerLevel[playerExperience.movePoints];
        }
    }


    PlayerController player;
    PlayerExperience playerExperience;

    public int playerId
    {
        get
        {
            return player.playerId;
        }
    }
    private void OnEnable()
    {
        // Subscribing registers this handler for every Photon event, so the handler below filters
        // by event code and by view.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;

        player = GetComponent<PlayerController>();

        playerExperience = GameController.I.experienceC.playerExperienceStats[this.player.playerId];
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.playerAddSkillPoint)
        {
            // The payload is the view id at index 0 and the skill type as a byte at index 1. Every
            // instance gets each event, and only the one whose PhotonView matches gains the point.
            object[] data = (object[])obj.CustomData;

            int playerViewId = (int)data[0];

            if (player != null && player.photonView != null)
            {
                if (player.photonView.ViewID == playerViewId)
                {
                    byte skillType = (byte)data[1];

                    GameController.I.experienceC.GainASkillPoint(this.player.playerId, (ExperienceController.SkillType)skillType);
                }
            }
        }
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
