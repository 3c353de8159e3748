// Stand-in for Easy Feedback (AeLa.EasyFeedback): a feedback form that raises its events; it has no
// form to fill in and sends nothing anywhere.
using UnityEngine;
using UnityEngine.Events;

namespace AeLa.EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        public UnityEvent OnFormOpened = new UnityEvent();
        public UnityEvent OnFormClosed = new UnityEvent();

        public void Show() { OnFormOpened.Invoke(); }
    }
}
