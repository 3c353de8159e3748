/*
 * Closes the quit confirmation one frame later, ignoring repeat requests meanwhile. It can also
 * leave any Steam lobby and the Photon room, destroy the persistent CharacterSelectController so a
 * new one is made next time, and move to the main menu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelectMainMenuConfirmation : MonoBehaviour
{
    #region Cancel
    IEnumerator closeCoroutine;
    public void CloseConfirmation()
    {
        if (closeCoroutine != null)
            return;

        closeCoroutine = Close();
        StartCoroutine(closeCoroutine);
    }

    /// <summary>
    /// Deactivation is deferred by a frame. Clearing closeCoroutine afterwards lets the dialog be
    /// closed again once reopened.
    /// </summary>
    IEnumerator Close()
    {
        yield return null;

        gameObject.SetActive(false);
        closeCoroutine = null;

        yield return null;
    }

    public void OpenMainMenu()
    {
        //leave the lobby
        if (NetworkingController.I != null && NetworkingController.I.characterSelectNetworking != null)
        {
            if (NetworkingController.I.characterSelectNetworking.steamController != null)
                NetworkingController.I.characterSelectNetworking.steamController.LeaveSteamLobby();

            NetworkingController.I.characterSelectNetworking.LeaveRoom();
        }

        //destroy the character select controller
        if (CharacterSelectController.I != null)
            Destroy(CharacterSelectController.I.gameObject);

        //exit the scene
        if (NetworkingController.I != null && NetworkingController.I.sceneController != null)
            NetworkingController.I.sceneController.StartSceneTransition(false, "MainMenu");
        else
            Debug.LogError("Couldn't quit to main menu: " + NetworkingController.I + ", " + (NetworkingController.I != null ? NetworkingController.I.sceneController : null));
    }
    #endregion
}
