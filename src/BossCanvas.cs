/*
 * Shows the boss health panel through the Animator's "isVisible" bool at start, and hides it when
 * the parent ShipHealth raises its start-of-death event.
 */
using UnityEngine;

public class BossCanvas : MonoBehaviour
{
	[SerializeField] private bool showHealthPanelOnStart = true;
	[SerializeField] private Animator anim;

	private ShipHealth shipHealth;

	private void OnEnable()
	{
		// The lookup happens on enable so this listener pairs with the removal in OnDisable; with
		// no ShipHealth parent, the panel never hides by itself.
		shipHealth = GetComponentInParent<ShipHealth>();

		if (shipHealth)
			shipHealth.shipStartDeath.AddListener(DisableHealthPanel);
	}

	private void Start()
	{
		if(showHealthPanelOnStart)
			ToggleHealthPanel(true);
	}

	private void DisableHealthPanel()
	{
		ToggleHealthPanel(false);
	}

	public void ToggleHealthPanel(bool visible)
	{
		if (anim)
		{
			anim.SetBool("isVisible", visible);
		}
	}

	private void OnDisable()
	{
		if (shipHealth)
			shipHealth.shipStartDeath.RemoveListener(DisableHealthPanel);
	}
}
