/*
 * Drives the scenario selection screen. A toggle change calls UpdateScenarioPanel, which shows the
 * default scenario, one of the first four listed scenarios, or the custom sub-panel loaded from
 * the save. SetScenarioPanel pushes each multiplier into its ScenarioVariablePanel, sets the name
 * text and the skin dropdown, and finally makes that scenario current in ScenarioController.
 * Slider changes come back through ScenarioVariablePanel.SliderChanged into SetScenarioModifiers.
 * That method writes the slider values into the current scenario, but only when the scenario is
 * custom. Closing the sub-panel or going back saves the current scenario.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioPanel : MonoBehaviour
{
    [SerializeField] private LocalizedText scenarioButtonText;

    [SerializeField] private ShipSkinDropdown skinDropdown;

    [SerializeField] private GameObject customScenarioPanel;

    [Header("Scenario Toggles")]
    [SerializeField] private Toggle defaultScenarioToggle;
    
    [SerializeField] private Toggle scenario1Toggle;
    
    [SerializeField] private Toggle scenario2Toggle;
    
    [SerializeField] private Toggle scenario3Toggle;
    
    [SerializeField] private Toggle scenario4Toggle;
    
    [SerializeField] private Toggle customScenarioToggle;

    [Header("Scenario Variables")]
    [SerializeField] private ScenarioVariablePanel healthVariable;

    [SerializeField] private ScenarioVariablePanel oxygenVariable;

    [SerializeField] private ScenarioVariablePanel damageVariable;
    
    [SerializeField] private ScenarioVariablePanel overheatVariable;
    
    [SerializeField] private ScenarioVariablePanel ammoVariable;

    [SerializeField] private ScenarioVariablePanel enemyHealthVariable;

    [SerializeField] private ScenarioVariablePanel enemyCrewVariable;

    [SerializeField] private ScenarioVariablePanel enemyMoveVariable;

    [SerializeField] private ScenarioVariablePanel mapVariable;

    [SerializeField] private ScenarioVariablePanel playerXPVariable;

    [SerializeField] private ScenarioVariablePanel permanentDamageVariable;
    
    [SerializeField] private ScenarioVariablePanel repairableDurationVariable;

    [SerializeField] private ScenarioVariablePanel hullBreachHealthVariable;

    [SerializeField] private ScenarioVariablePanel vulnerabilityVariable;

    //private functions
    private void OnEnable()
    {
        // Reading currentScenario here may first sync it from the Photon room, so the panel opens
        // on the room's scenario.
        SetScenarioPanel(ScenarioController.I.currentScenario);
    }

    private void SetScenarioPanel(Scenario toScenario)
    {
        //default
        if (toScenario == null)
        {
            toScenario = ScenarioController.I.defaultScenario;
        }

        // SetValue must come before SetSlider in every pair, because SetSlider moves the slider to
        // the row's stored value rather than to its argument.
        healthVariable.SetValue(toScenario.shipHealth);
        healthVariable.SetSlider(toScenario.shipHealth);

        oxygenVariable.SetValue(toScenario.oxygenDrain);
        oxygenVariable.SetSlider(toScenario.oxygenDrain);

        damageVariable.SetValue(toScenario.playerDamage);
        damageVariable.SetSlider(toScenario.playerDamage);

        overheatVariable.SetValue(toScenario.overheat);
        overheatVariable.SetSlider(toScenario.overheat);

        ammoVariable.SetValue(toScenario.ammoRespawn);
        ammoVariable.SetSlider(toScenario.ammoRespawn);

        enemyHealthVariable.SetValue(toScenario.enemyHealth);
        enemyHealthVariable.SetSlider(toScenario.enemyHealth);

        enemyCrewVariable.SetValue(toScenario.enemyCrew);
        enemyCrewVariable.SetSlider(toScenario.enemyCrew);

        enemyMoveVariable.SetValue(toScenario.enemyMoveSpeed);
        enemyMoveVariable.SetSlider(toScenario.enemyMoveSpeed);

        mapVariable.SetValue(toScenario.mapSize);
        mapVariable.SetSlider(toScenario.mapSize);

        playerXPVariable.SetValue(toScenario.playerXP);
        playerXPVariable.SetSlider(toScenario.playerXP);

        // The int field widens implicitly to the float parameters. For example, 2 shows as "2" or
        // "200%", depending on the row's isPercent setting.
        permanentDamageVariable.SetValue(toScenario.permanentDamage);
        permanentDamageVariable.SetSlider(toScenario.permanentDamage);

        repairableDurationVariable.SetValue(toScenario.repairableDuration);
        repairableDurationVariable.SetSlider(toScenario.repairableDuration);

        hullBreachHealthVariable.SetValue(toScenario.hullBreachHealth);
        hullBreachHealthVariable.SetSlider(toScenario.hullBreachHealth);
        
        vulnerabilityVariable.SetValue(toScenario.vulnerabilityDamage);
        vulnerabilityVariable.SetSlider(toScenario.vulnerabilityDamage);

        if (scenarioButtonText)
        {
            scenarioButtonText.key = toScenario.nameKey;
            
            scenarioButtonText.UpdateLocalizedText();
        }
        
        // The skin dropdown is updated even when the scenario's skin is null.
        skinDropdown.SetDropdownToSkin(toScenario.skin);
        
        // The scenario becomes current only after every control shows it. This call also applies
        // its skin to the player ship.
        ScenarioController.I.SetScenario(toScenario);
    }

    //public functions
    public void UpdateScenarioPanel(bool toggleIsOn)
    {
        // In a toggle group, the toggle being switched off also fires with false. Ignoring that
        // call handles each selection once.
        if (toggleIsOn == false)
        {
            return;
        }
        
        // The first toggle that is on wins. The list entries are indexed directly, so
        // ScenarioController.scenarios needs at least four entries.
        if (defaultScenarioToggle.isOn)
        {
            SetScenarioPanel(ScenarioController.I.defaultScenario);
        }

        else if (scenario1Toggle.isOn)
        {
            SetScenarioPanel(ScenarioController.I.scenarios[0]);
        }
        
        else if (scenario2Toggle.isOn)
        {
            SetScenarioPanel(ScenarioController.I.scenarios[1]);
        }
        
        else if (scenario3Toggle.isOn)
        {
            SetScenarioPanel(ScenarioController.I.scenarios[2]);
        }
        
        else if (scenario4Toggle.isOn)
        {
            SetScenarioPanel(ScenarioController.I.scenarios[3]);
        }
        
        else if (customScenarioToggle.isOn)
        {
            OpenCustomScenarioPanel();
        }
        
        else
        {
            Debug.LogError("Trying to update scenario panel from toggles but none on");
        }
        
    }
    //customScenario

    //when updating any modifier numbers
    public void SetScenarioModifiers()
    {
        // Fixed scenario assets are never edited. Only scenarios flagged isCustomScenario receive
        // slider values.
        if (ScenarioController.I.currentScenario == null ||
            !ScenarioController.I.currentScenario.isCustomScenario)
        {
            Debug.LogError("Trying to adjust modifiers for fixed scenario: " + ScenarioController.I.currentScenario);
            return;
        }

        // Only the fields that have a slider row are written. enemyDamage, bombDuration and
        // bombDamage keep the values they had.
        ScenarioController.I.currentScenario.shipHealth = healthVariable.value;

        ScenarioController.I.currentScenario.oxygenDrain = oxygenVariable.value;

        ScenarioController.I.currentScenario.playerDamage = damageVariable.value;
        
        ScenarioController.I.currentScenario.overheat = overheatVariable.value;
        
        ScenarioController.I.currentScenario.ammoRespawn = ammoVariable.value;

        ScenarioController.I.currentScenario.enemyHealth = enemyHealthVariable.value;

        ScenarioController.I.currentScenario.enemyCrew = enemyCrewVariable.value;

        ScenarioController.I.currentScenario.enemyMoveSpeed = enemyMoveVariable.value;

        ScenarioController.I.currentScenario.mapSize = mapVariable.value;

        ScenarioController.I.currentScenario.playerXP = playerXPVariable.value;

        // The slider value is rounded to the nearest whole number, so 1.6 stores 2 and 0.4 stores
        // 0.
        ScenarioController.I.currentScenario.permanentDamage = Mathf.RoundToInt(permanentDamageVariable.value);

        ScenarioController.I.currentScenario.repairableDuration = repairableDurationVariable.value;

        ScenarioController.I.currentScenario.hullBreachHealth = hullBreachHealthVariable.value;
        
        ScenarioController.I.currentScenario.vulnerabilityDamage = vulnerabilityVariable.value;
    }

    private void OpenCustomScenarioPanel()
    {
        // A loaded scenario that isn't flagged custom is replaced by a fresh instance with every
        // multiplier at 1.0.
        Scenario customScenario = SaveController.I.LoadScenario("");
        
        //default load error condition
        if (!customScenario.isCustomScenario)
        {
            customScenario = ScriptableObject.CreateInstance<Scenario>();
        }

        SetScenarioPanel(customScenario);
        
        customScenarioPanel.SetActive(true);
    }

    public void CloseCustomScenarioPanel()
    {
        // Saves whatever scenario is current, which is the edited custom one after
        // OpenCustomScenarioPanel.
        SaveController.I.SaveScenario(ScenarioController.I.currentScenario);
        
        customScenarioPanel.SetActive(false);
    }

    public void ResetCustomScenarioPanel()
    {
        // The fresh instance has every default, including isCustomScenario = true, so its sliders
        // stay editable. It also becomes current, replacing the edited one until it is saved on
        // close.
        Scenario newScenario = ScriptableObject.CreateInstance<Scenario>();
        
        SetScenarioPanel(newScenario);
    }

    public void Back()
    {
        // With the custom sub-panel open, Back only closes it (which saves). Otherwise it saves
        // and hides the whole panel.
        if (customScenarioPanel.activeInHierarchy)
        {
            CloseCustomScenarioPanel();
        }

        else
        {
            SaveController.I.SaveScenario(ScenarioController.I.currentScenario);
            
            gameObject.SetActive(false);
        }
    }
}
