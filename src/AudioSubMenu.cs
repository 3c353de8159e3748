using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class AudioSubMenu : MonoBehaviour
{
    [EventRef][Tooltip("Sound played when a gun is fired")] public string firingSound = "";

    [Header("Music Volume Variables")]
    [Tooltip("The visual number to the right of the slider to show the current volume levels")]
    [SerializeField] Text musicDisplay;
    public Slider musicSlider;

    [Header("SFX Volume Variables")]
    [Tooltip("The visual number to the right of the slider to show the current volume levels")]
    [SerializeField] Text sfxDisplay;
    public Slider sfxSlider;

    //Replay timer is used so that the user doesn't get spammed with SFX if they slide to the top or bottom of the allowed slider ranges
    [HideInInspector][SerializeField] float sfxReplayTimer;
    [SerializeField] bool firstLoad = false;

    //Handles decreasing the replay timer over time

    private void Update()
    {
        // Unscaled time lets the throttle run down even while the game is paused.
        if (sfxReplayTimer > 0) sfxReplayTimer -= Time.unscaledDeltaTime;
    }

    private void OnEnable()
    {
        // Setting the slider values below fires updateSFXVolume, and firstLoad keeps that call
        // from playing the test sound.
        firstLoad = true;

        // Volumes are stored from 0 to 1 and shown as a percentage, so 0.75 is shown as 75%.
        musicDisplay.text = Mathf.RoundToInt(AudioController.I.musicVolume * 100f) + "%";
        musicSlider.value = AudioController.I.musicVolume;

        sfxDisplay.text = Mathf.RoundToInt(AudioController.I.sfxVolume * 100f) + "%";
        sfxSlider.value = AudioController.I.sfxVolume;
    }

    public void updateMusicVolume()
    {
        musicDisplay.text = Mathf.RoundToInt(musicSlider.value * 100f) + "%";
        AudioController.I.musicVolume = musicSlider.value;
    }

    public void updateSFXVolume()
    {
        sfxDisplay.text = Mathf.RoundToInt(sfxSlider.value * 100f) + "%";
        AudioController.I.sfxVolume = sfxSlider.value;

        //Play a feedback sound immediately after adjusting the value. Checks to make sure the firstLoad is passed since the slider will set off this method
        //immediately when the menu is loaded. The firstLoad value will reset during the OnEnable
        if (sfxReplayTimer <= 0f && !firstLoad)
        {
            // Plays the test sound at most once every 0.5s while the slider is being dragged.
            sfxReplayTimer = 0.5f;
            AudioController.I.PlayOneShot(firingSound, this.transform, Ship.Type.none);
        }

        firstLoad = false;
    }

}
