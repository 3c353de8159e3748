using UnityEngine;

/// <summary>
/// The loading screen's planet cinematic. Once the game scene has loaded and the cinematic has
/// played through (or a player skipped it), it fades out and hands on to the loading screen, as
/// LoadingScreenShip does for the warp ship.
/// </summary>
public class Planet_Explosion_Slow_Beam : MonoBehaviour
{
    [SerializeField] private LoadingScreen loadingScreen;

    [Tooltip("How long the cinematic plays before it may hand on to the game scene")]
    [SerializeField] private float cinematicDuration = 12f;
    [Tooltip("Delay between the fade out starting and the game scene activating")]
    [SerializeField] private float fadeOutDuration = 1f;

    [ReadOnly] public bool gameSceneLoaded = false;
    [ReadOnly] public bool playerSkipped = false;

    private float timePlayed;
    private bool handedOn;

    private void OnEnable()
    {
        timePlayed = 0;
        handedOn = false;
        if (loadingScreen == null)
        {
            loadingScreen = GetComponentInParent<LoadingScreen>();
        }
    }

    private void Update()
    {
        timePlayed += Time.deltaTime;

        if (handedOn || !gameSceneLoaded || (timePlayed < cinematicDuration && !playerSkipped))
        {
            return;
        }

        handedOn = true;
        loadingScreen.StartFadeOut();
        loadingScreen.GoToGameSceneAfterDelay(fadeOutDuration);
    }
}
