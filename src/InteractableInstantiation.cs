/*
 * Reparents a network-spawned object under the PhotonView whose ID is the first instantiation data
 * item; with no data or no matching view, it stays where it was spawned.
 */
using UnityEngine;
using Photon.Pun;

public class InteractableInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        if (data == null)
        {
            return;
        }

        PhotonView parentPhotonView = PhotonView.Find((int)data[0]);
        if (parentPhotonView == null)
        {
            return;
        }

        transform.parent = parentPhotonView.transform;
    }
}
