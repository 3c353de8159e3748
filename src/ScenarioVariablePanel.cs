/*
 * One slider row for a scenario multiplier. SetValue stores the number and shows it rounded, as a
 * percentage when isPercent is set. SetSlider moves the slider to the stored value, but only when
 * that value is within the slider's range. SliderChanged stores the slider's value and, when the
 * current scenario is custom, asks the parent ScenarioPanel to copy every row back into the
 * scenario.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioVariablePanel : MonoBehaviour
{
    [SerializeField] private Slider slider;

    [SerializeField] private bool isPercent = true;
    
    [SerializeField] private TMP_Text numberText;
    
    //properties
    [Header("Debug")]
    [SerializeField] private float _value;

    private ScenarioPanel _scenarioPanel;

    private ScenarioPanel scenarioPanel
    {
        get
        {
            if (_scenarioPanel == null)
            {
                // The parent ScenarioPanel is found once and then cached.
                _scenarioPanel = GetComponentInParent<ScenarioPanel>();
            }

            return _scenarioPanel;
        }
    }

    public float value
    {
        get
        {
            return _value;
        }
    }
    
    //public functions
    public void SetValue(float toValue)
    {
        _value = toValue;

        float numberToDisplay = Mathf.Round(toValue);

        if (isPercent)
        {
            // For example, 1.25 displays as "125%". Without isPercent, 2.4 displays as "2".
            numberToDisplay = Mathf.Round(toValue * 100.0f);
        }

        string toString = numberToDisplay.ToString();

        if (isPercent)
        {
            toString += "%";
        }

        numberText.text = toString;
    }

    public void SetSlider(float toValue)
    {
        // An out-of-range value leaves the slider where it is. The slider takes the stored value,
        // so SetValue must run first.
        if (slider.maxValue >= toValue && 
            slider.minValue <= toValue)
        {
            slider.value = value;
        }
    }

    public void SliderChanged()
    {
        float sliderValue = slider.value;
        
        SetValue(sliderValue);

        if (scenarioPanel && ScenarioController.I.currentScenario.isCustomScenario)
        {
            scenarioPanel.SetScenarioModifiers();
        }
    }
}
