/*
 * Pauses and resumes the game clock around a feedback form on the same GameObject. It subscribes
 * to the form's open and close events while enabled and unsubscribes when disabled. The clock is
 * changed only offline and only when the game's own pause is off, so a form opened over the pause
 * menu leaves time stopped when it closes.
 */
using UnityEngine;
using AeLa.EasyFeedback;

public class FeedbackGamePauser : MonoBehaviour
{
    FeedbackForm feedbackForm;

    void OnEnable()
    {
        feedbackForm = GetComponent<FeedbackForm>();
        if(feedbackForm!=null)
        {
            feedbackForm.OnFormOpened.AddListener(PauseGame);
            feedbackForm.OnFormClosed.AddListener(UnpauseGame);
        }
    }

    void PauseGame()
    {
        if(NetworkingController.I.isConnected==true)
        {
            return;
        }
        if(GameController.I.isPaused==false)
        {
            Time.timeScale = 0;
        }
    }

    void UnpauseGame()
    {
        if(NetworkingController.I.isConnected==true)
        {
            return;
        }
        if(GameController.I.isPaused==false)
        {
            Time.timeScale = 1f;
        }
    }

    void OnDisable()
    {
        if(feedbackForm!=null)
        {
            feedbackForm.OnFormOpened.RemoveListener(PauseGame);
            feedbackForm.OnFormClosed.RemoveListener(UnpauseGame);
        }
    }
}
