using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Photon.Chat.Demo
{
    /// <summary>
    /// This small class defines what happens if you select a channel from the list.
    /// It stores which channel it points to and has a method to be called when the Selector Button is used.
    /// </summary>
    public class ChannelSelector : MonoBehaviour, IPointerClickHandler
    {
        public string Channel;

        public void SetChannel(string channel)
        {
            this.Channel = channel;
            // GetComponentInChildren also checks this object itself, and the first Text found
            // becomes the label.
            this.GetComponentInChildren<Text>().text = this.Channel;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The scene is searched on every click, which needs an active ChatGui to be present.
            FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
        }
    }
}
