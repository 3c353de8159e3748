// Stand-in for uGUI's graphics (Graphic, Text, Image): colour, text and fill state; nothing is drawn.
using System;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
        private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private int m_FontSize = 14;
        private TextGenerator m_Generator;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public bool resizeTextForBestFit { get; set; }

        // Laid out on access: with no font to measure, the text fits at its own size, reported in
        // canvas-scaled pixels as Unity's generator does.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_Generator == null) m_Generator = new TextGenerator();
                Canvas canvas = GetComponentInParent<Canvas>();
                float scale = canvas != null ? canvas.scaleFactor : 1f;
                m_Generator.fontSizeUsedForBestFit = Mathf.Max(1, Mathf.RoundToInt(m_FontSize * scale));
                return m_Generator;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;
        private float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
    }
}
