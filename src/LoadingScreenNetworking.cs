/*
 * Shows the disconnect canvas with the cause's name when Photon reports a disconnect while this
 * component is enabled.
 */
using Photon.Pun;
using Photon.Realtime;

public class LoadingScreenNetworking : MonoBehaviourPunCallbacks
{
    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        // A disconnect started by the client's own logic is ignored and shows no canvas.
        if (cause == DisconnectCause.DisconnectByClientLogic) 
        { 
            return; 
        }

        NetworkingController.I.disconnectCanvas.ToggleDisconnectCanvas(true, cause.ToString());        
    }
}
