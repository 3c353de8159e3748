using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Photon.Chat.Demo
{
    /// <summary>
    /// Simple helper script to show in the UI if the PhotonServerSettings already contains an AppID or not.
    /// </summary>
    [ExecuteInEditMode]
    public class ChatAppIdCheckerUI : MonoBehaviour
    {
        public Text Description;

        /// <summary>
        /// ExecuteInEditMode makes this run in the editor too, so the warning appears before play.
        /// The text is rewritten every frame.
        /// </summary>
        public void Update()
        {
            // A null or empty Chat AppId shows the warning. Any other value clears the text, and a
            // missing Description is skipped either way.
            if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
            {
                if (this.Description != null)
                {
                    this.Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
                }
            }
            else if (this.Description != null)
            {
                this.Description.text = string.Empty;
            }
        }
    }
}
