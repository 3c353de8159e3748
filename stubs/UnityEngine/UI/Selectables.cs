// Stand-in for uGUI's controls (Selectable, Button, Toggle, Slider, Scrollbar, Dropdown, InputField):
// values with Unity's clamping and change events; no input device drives them.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();

        private bool m_IsOn;
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        private float m_MinValue, m_MaxValue = 1f, m_Value;

        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        private void Set(float input)
        {
            // Unity's Slider also rounds to whole numbers when wholeNumbers is set; this stub has
            // no such option, so values stay fractional.
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_Value;
        /// <summary>
        /// Setting value raises no event here, since this stub has no onValueChanged; Unity's
        /// Scrollbar invokes its onValueChanged when the clamped value changes.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public List<OptionData> options { get => m_Options; set => m_Options = value ?? new List<OptionData>(); }

        // As in Unity: ignored while there are no options, else clamped to an option index.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber, Password }

        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        private string m_Text = "";
        private ContentType m_ContentType;

        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }

        // Integer fields keep digits and a leading minus sign, as Unity's validation does on assignment.
        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (m_ContentType == ContentType.IntegerNumber)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (char ch in v)
                        if (char.IsDigit(ch) || (ch == '-' && sb.Length == 0)) sb.Append(ch);
                    v = sb.ToString();
                }
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        // Focus only matters to a keyboard, which is absent.
        public void ActivateInputField() { }
        /// <summary>
        /// Does nothing here; in Unity it rebuilds the shown label from the current text at once.
        /// </summary>
        public void ForceLabelUpdate() { }
    }
}
