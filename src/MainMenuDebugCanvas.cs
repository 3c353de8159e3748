/*
 * A debug canvas that persists across scene loads and shows its panel only in development builds.
 * It offers save deletion and a preview of any music track chosen from a dropdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuDebugCanvas : MonoBehaviour {

    [SerializeField] GameObject panel;
    [SerializeField] Dropdown musicDropdown;

    private void OnEnable() {
        // Unity applies this only to root GameObjects, so this canvas must sit at the top of its
        // hierarchy; the call repeats on every enable.
        DontDestroyOnLoad(this.gameObject);
        // Debug.isDebugBuild is true in the Editor and in development builds, so release players
        // never see the panel.
        if(Debug.isDebugBuild) {
            panel.SetActive(true);
        }
        else {
            panel.SetActive(false);
        }
    }

    public void DeleteSave() {
        SaveController.I.DeleteSaveFiles();
    }

    public void PlayMusic() {

        // Dropdown indices 0–15 map one-to-one onto the cases below, so the dropdown's option
        // order must match them; for example, index 3 plays combat.
        int choice = musicDropdown.value;
        AudioController.MusicName trackName = AudioController.MusicName.none;
        switch(choice) {
            case 0:
                trackName = AudioController.MusicName.mainMenu;
                break;
            case 1:
                trackName = AudioController.MusicName.characterSelect;
                break;
            case 2:
                trackName = AudioController.MusicName.map;
                break;
            case 3:
                trackName = AudioController.MusicName.combat;
                break;
            case 4:
                trackName = AudioController.MusicName.boss;
                break;
            case 5:
                trackName = AudioController.MusicName.shop;
                break;
            case 6:
                trackName = AudioController.MusicName.gameOver;
                break;
            case 7:
                trackName = AudioController.MusicName.combat2;
                break;
            case 8:
                trackName = AudioController.MusicName.minigame;
                break;
            case 9:
                trackName = AudioController.MusicName.combat3;
                break;
            case 10:
                trackName = AudioController.MusicName.tutorial;
                break;
            case 11:
                trackName = AudioController.MusicName.finalBoss;
                break;
            case 12:
                trackName = AudioController.MusicName.loading;
                break;
            case 13:
                trackName = AudioController.MusicName.survival;
                break;
            case 14:
                trackName = AudioController.MusicName.news;
                break;
            case 15:
                trackName = AudioController.MusicName.epilogue;
                break;
            default:
                // Any other index leaves trackName as none, which skips playback below.
                Debug.LogError("Music choice outside of dropdown array length");
                break;
        }

        if(trackName != AudioController.MusicName.none) {
            AudioController.I.SwitchMusicTrack(trackName);
        }
    }
}
