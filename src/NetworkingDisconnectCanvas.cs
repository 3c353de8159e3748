using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Modal notice shown when this client loses connection; the game is paused for as long as it is
/// active.
/// </summary>
public class NetworkingDisconnectCanvas : MonoBehaviour
{
    public Text reasonText;

    [SerializeField] GameObject hasAutosaveResumeText;
    [SerializeField] GameObject noAutoSaveResumeText;
    [SerializeField] GameObject hostDisconnectedText;

    private void OnEnable()
    {
        Time.timeScale = 0f;
    }

    public void ToggleDisconnectCanvas(bool on, string reason)
    {
        if (on)
        {
            // reset all auto save related messages, then figure out which one to show
            hostDisconnectedText.SetActive(false);
            hasAutosaveResumeText.SetActive(false);
            noAutoSaveResumeText.SetActive(false);

            // Having no GameController is taken to mean this client is not the host.
            if (GameController.I == null)
            {
                //we are not host
                hostDisconnectedText.SetActive(true);
            }
            else if (SaveController.I && SaveController.I.CheckIfHasAutosaveData())
            {
                //we are host and have an autosave to load
                hasAutosaveResumeText.SetActive(true);
            }
            else
            {
                // we are host but don't have an autosave
                noAutoSaveResumeText.SetActive(true);
            }

            reasonText.text = reason;
            this.gameObject.SetActive(true);
        }
        else { if(this.gameObject) { this.gameObject.SetActive(false); } }
    }

    public void MainMenu()
    {
        if (GameController.I != null)
        {
            GameController.I.RestartGameFromMainMenu();
        }
        else
        {
            NetworkingController.I.sceneController.StartSceneTransition(false, "MainMenu", false);
        }

        // Hiding the canvas runs OnDisable, which sets timeScale back to 1.
        this.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        Time.timeScale = 1f;
    }
}
