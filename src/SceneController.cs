/*
 * Fades a full-screen CanvasGroup in or out using unscaled time, and after a fade-out loads a
 * scene through Photon, either locally or on every client by RPC. Only one fade coroutine is
 * tracked; starting a new transition stops the stored one first. A scene load waits for Photon's
 * loading progress to reach 1 and then starts a fade-in on this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.Events;

public class SceneController : MonoBehaviour
{

    AsyncOperation aSyncLoad;
    [SerializeField] bool fadeInOnAwake = true;
    [SerializeField] float fadeTime = 1f;

    /// <summary>
    /// Holds the running fade so a later StartSceneTransition can stop it; each fade sets it back
    /// to null when it ends.
    /// </summary>
    [HideInInspector] public IEnumerator transitionCoroutine;


    CanvasGroup canvasGroup;
    PhotonView photonView;

    [HideInInspector] public UnityEvent startTransitionEvent;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        if (fadeInOnAwake)
        {
            canvasGroup.alpha = 1f;
            // Alpha starts at 1, so the scene opens covered and fades to clear.
            StartSceneTransition(true, "", false);
        }
    }

    public void StartSceneTransition(bool fadeInNewScene, string toScene, bool syncAcrossPlayers = false)
    {
        if (transitionCoroutine != null)
            StopCoroutine(transitionCoroutine);

        if (fadeInNewScene)
        {
            canvasGroup.alpha = 1f;

            transitionCoroutine = TransitionSceneIn();
            StartCoroutine(transitionCoroutine);
        } else
        {
            canvasGroup.alpha = 0f;

            transitionCoroutine = TransitionSceneOut(toScene, syncAcrossPlayers);
            StartCoroutine(transitionCoroutine);
        }

    }

    IEnumerator TransitionSceneIn()
    {
        float timer = 0f;
        // The timer advances by unscaledDeltaTime / fadeTime, so the fade still runs while
        // timeScale is 0; with fadeTime 1 at 60 fps it gains about 0.0167 per frame and ends after
        // roughly 61 frames.
        while (timer <= 1f)
        {
            canvasGroup.alpha = 1f - timer;
            timer += Time.unscaledDeltaTime / fadeTime;

            yield return null;
        }
        canvasGroup.alpha = 0f;
        transitionCoroutine = null;

        yield return null;
    }


    IEnumerator TransitionSceneOut(string toScene, bool syncAcrossPlayers)
    {

        // this should tell most necessary scripts to wrap things up, such as any pre-animation
        startTransitionEvent.Invoke();


        float timer = 0f;
        while (timer <= 1f)
        {
            canvasGroup.alpha = timer;
            timer += Time.unscaledDeltaTime / fadeTime;

            yield return null;
        }
        canvasGroup.alpha = 1f;
        transitionCoroutine = null;

        // An empty scene name makes this a fade-out with no load.
        if (toScene != "")
        {
            if (syncAcrossPlayers)
            {
                photonView = PhotonView.Get(this);
                // The RPC goes to RpcTarget.All, so LoadLevel also runs on the client that sent
                // it.
                photonView.RPC("LoadLevel", RpcTarget.All, toScene);
            }
            else
            {
                LoadLevel(toScene);
            }
        }

        yield return null;
    }


    [PunRPC]
    void LoadLevel(string toScene)
    {
        StartCoroutine(LoadYourAsyncScene(toScene));
    }

    IEnumerator LoadYourAsyncScene(string toScene)
    {

        PhotonNetwork.LoadLevel(toScene);
        // The fade-in is held back until Photon reports the level fully loaded.
        while (PhotonNetwork.LevelLoadingProgress < 1f)
        {
            yield return null;
        }


        transitionCoroutine = TransitionSceneIn();
        StartCoroutine(transitionCoroutine);
        yield return null;
    }
}
