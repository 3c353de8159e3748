/*
 * Tracks the target a player delegates to a bot and shows a tooltip marker above it.
 * SetDelegationTarget makes a target on the bot's own ship its favorite and shows the tooltip. A
 * target on another ship instead has its interactable's health component flagged. LateUpdate keeps
 * the tooltip over the favorite each frame. Once the owning client sees the tooltip still shown
 * but the favorite gone, it calls RemoveDelegationTarget, which RPCs every client to clear the
 * flag and the favorite and to hide the tooltip.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(Bot))]
public class BotDelegationModule : MonoBehaviourPun
{
    [SerializeField] private Tooltip delegationTooltip;
    [SerializeField] private Vector3 delegationTooltipOffset = new Vector3(0, 3f, 0);
    private Bot _bot;
    public Bot bot { get { if (_bot == null) { _bot = GetComponent<Bot>(); } return _bot; } }

    private void LateUpdate()
	{
        if (bot.favoriteTarget != null)
		{
            delegationTooltip.transform.position = bot.favoriteTarget.transform.position + delegationTooltipOffset;
            // Rotation is reset to identity every frame, so the tooltip keeps a fixed world
            // orientation however the target turns.
            delegationTooltip.transform.rotation = Quaternion.identity;
		}

        // Only the owner sends the removal RPC, which keeps other clients out of the error branch
        // in RemoveDelegationTarget and sends the RPC once instead of from every client.
        if (photonView.IsMine && delegationTooltip.model.activeInHierarchy && bot.favoriteTarget == null)
		{
            RemoveDelegationTarget();
		}
    }

    public void SetDelegationTarget(BotTarget target)
	{
        if (target && target.ship)
        {
            if (target.ship == bot.ship)
            {
                bot.favoriteTarget = target;
                delegationTooltip.transform.position = target.transform.position + delegationTooltipOffset;
                delegationTooltip.ToggleTooltip(true);
                target.isDelegationTarget = true;
            }
            else if (target.interactable && target.interactable.interactableHealth)
			{
                target.interactable.interactableHealth.ToggleBotDelegationTarget(true);
            }
			else
			{
                Debug.Log("Can't aim at interactables without health component: " + target.interactable);
			}
        }
		else
		{
            Debug.Log("Bot delegation target not valid");
		}
    }

    public void RemoveDelegationTarget()
	{
        if (photonView.IsMine)
		{
            photonView.RPC(nameof(RemoveDelegationTargetSynced), RpcTarget.All);
        }
		else
		{
            Debug.LogError("Trying to trigger remove delegation RPC when player isn't bot's owner");
        }
    }

    [PunRPC]
    public void RemoveDelegationTargetSynced()
	{
        if (bot.favoriteTarget != null)
		{
            bot.favoriteTarget.isDelegationTarget = false;
            bot.favoriteTarget = null;
        }

        delegationTooltip.ToggleTooltip(false);
    }
}
