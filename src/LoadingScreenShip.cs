/*
 * Passes StartFadeOut and GoToGameScene on to the assigned LoadingScreen, so another object can
 * call them.
 */
using UnityEngine;

public class LoadingScreenShip : MonoBehaviour
{
    [SerializeField] private LoadingScreen loadingScreen;

    public void StartFadeOut()
    {
        loadingScreen.StartFadeOut();
    }

    public void GoToGameScene()
    {
        loadingScreen.GoToGameScene();
    }
}
