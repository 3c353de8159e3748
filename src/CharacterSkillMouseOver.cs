/*
 * Shows a skill tooltip when the pointer enters and hides it after tipDuration seconds unless the
 * pointer enters again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterSkillMouseOver : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private GameObject tooltipPanel = default;

    [SerializeField]
    private float tipDuration = 1.5f;
    private float tipTimer;

    private void Update()
    {
        if(tooltipPanel.gameObject.activeInHierarchy)
        {
            // The countdown only runs while the tooltip is visible and is floored at zero.
            tipTimer = Mathf.Clamp(tipTimer - Time.deltaTime, 0, float.PositiveInfinity);

            if (tipTimer <= 0)
                tooltipPanel.gameObject.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!tooltipPanel.gameObject.activeInHierarchy)
            tooltipPanel.gameObject.SetActive(true);

        // Each pointer entry restarts the full countdown, even when the tooltip is already shown.
        tipTimer = tipDuration;
    }
}
