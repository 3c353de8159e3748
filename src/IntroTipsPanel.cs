using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class IntroTipsPanel : MonoBehaviour
{
    [Header("Tips")]
    [SerializeField]
    private GameObject repairablePanel;
    [SerializeField]
    private GameObject permanentHealthPanel;
    [SerializeField]
    private GameObject sprintPanel;
    [SerializeField]
    private GameObject reloadingPanel;
    [SerializeField]
    private GameObject shootingPanel;
    [SerializeField]
    private GameObject cracksPanel;
    [SerializeField]
    private GameObject navigationPanel;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private Tip currentTip;

    private Animator anim;
    private IEnumerator showPanelCo;

    public enum Tip { none, repairableDamage, permanentDamage, sprinting, reloading, shooting, cracks, navigation };

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void ToggleTipPanel(bool on, Tip activeTip)
    {
        if (!on)
        {
            if (showPanelCo != null) StopCoroutine(showPanelCo);
            showPanelCo = null;
            anim.SetBool("isVisible", false);
        }
        else
        {
            if (currentTip == activeTip)
            {
                if (anim.GetBool("isVisible") || showPanelCo != null)
                {
                    return;
                }
            }

            anim.SetBool("isVisible", false);
            currentTip = activeTip;

            if (showPanelCo != null) StopCoroutine(showPanelCo);
            showPanelCo = EnablePanel();
            StartCoroutine(showPanelCo);
        }
    }

    private IEnumerator EnablePanel()
    {
        yield return new WaitForSeconds(1);
        anim.SetBool("isVisible", true);
        showPanelCo = null;
        yield return null;
    }

    public void UpdateTip()
    {
        repairablePanel.SetActive(false);
        permanentHealthPanel.SetActive(false);
        sprintPanel.SetActive(false);
        reloadingPanel.SetActive(false);
        shootingPanel.SetActive(false);
        cracksPanel.SetActive(false);
        navigationPanel.SetActive(false);

        if (currentTip == Tip.repairableDamage)
        {
            repairablePanel.SetActive(true);
        }
        else if (currentTip == Tip.permanentDamage)
        {
            permanentHealthPanel.SetActive(true);
        }
        else if (currentTip == Tip.sprinting)
        {
            sprintPanel.SetActive(true);
        }
        else if (currentTip == Tip.reloading)
        {
            reloadingPanel.SetActive(true);
        }
        else if (currentTip == Tip.shooting)
        {
            shootingPanel.SetActive(true);
        }
        else if (currentTip == Tip.cracks)
        {
            cracksPanel.SetActive(true);
        }
        else if (currentTip == Tip.navigation)
        {
            navigationPanel.SetActive(true);
        }
        else
        {
            Debug.LogError("Requested tip not recognized");
        }
    }
}
