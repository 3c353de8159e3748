// Stand-in for TextMesh Pro (TMP_Text and its UI component): text and colour state; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value; }
        public bool enableAutoSizing { get; set; }
        // Nothing is laid out here, so there is no mesh to update.
        public void ForceMeshUpdate() { }
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
