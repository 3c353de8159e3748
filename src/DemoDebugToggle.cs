/*
 * Debug controls for the demo: the toggle's state is copied into DemoController on Start and on
 * each ToggleDemoMode call, and CompletePrologue marks the prologue achievement complete.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoDebugToggle : MonoBehaviour
{
	[SerializeField] private Toggle toggle = default;

	private void Start()
	{
		ToggleDemoMode();
	}

	public void ToggleDemoMode()
	{
		DemoController.I.demoModeEnabled = toggle.isOn;
	}

	public void CompletePrologue()
	{
		// Sets the achievement's value to exactly the amount its completion requires.
		AchievementController.I.list.demoPrologueComplete.SetCurrentValue(AchievementController.I.list.demoPrologueComplete.valueRequiredForCompletion, loadFromFile: true);
	}
}
