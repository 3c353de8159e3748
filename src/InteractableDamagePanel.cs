/*
 * Shows floating damage numbers using a fixed pool of Text objects that are reused in turn.
 * ShowNumber moves the panel to the screen position of a fixed anchor when one is assigned, or of
 * the hit point otherwise, then writes the rounded value into the next slot and activates it.
 * CheckIfDisplayingNumbers reports whether any slot is still active, and SetDisable switches off
 * an object it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractableDamagePanel : MonoBehaviour
{
    [SerializeField] private Transform healthPanelPosition;
    [SerializeField] private Text[] damageNumbers;

    [Header("Debug")]
    [ReadOnly] public Gun lastGunToDoDamage;
    private int currentIndex;
    
    private Camera cam;

    private void OnEnable()
    {
        cam = Camera.main;
    }

    public void ShowNumber(float number, Vector3 worldSpacePosition, Gun projectilesGun = null)
    {
        if (projectilesGun)
        {
            lastGunToDoDamage = projectilesGun;
        }

        if (healthPanelPosition)
        {
            transform.position = RectTransformUtility.WorldToScreenPoint(cam, healthPanelPosition.position);  
        }
        else
        {
            transform.position = RectTransformUtility.WorldToScreenPoint(cam, worldSpacePosition);  
        }
        
        // Rounds to two decimals. For example, 12.3456 becomes 1234.56, then 1235, then 12.35.
        float roundedNumber = Mathf.Round(number * 100f) / 100f;
        
        damageNumbers[currentIndex].text = roundedNumber.ToString();
        damageNumbers[currentIndex].gameObject.SetActive(true);

        // Wraps around the pool. With 3 slots the index runs 0, 1, 2, 0, so the oldest slot is
        // overwritten even if it is still showing.
        if (currentIndex < damageNumbers.Length - 1)
        {
            currentIndex ++;
        }
        else
        {
            currentIndex = 0;
        }
    }

    public bool CheckIfDisplayingNumbers()
    {
        for (int i = 0; i < damageNumbers.Length; i++)
        {
            if (damageNumbers[i].gameObject.activeInHierarchy)
            {
                return true;
            }
        }

        return false;
    }

    public void SetDisable(GameObject go)
    {
        go.SetActive(false);
    }


}
