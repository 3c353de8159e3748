/*
 * Scrolls a list when this item gains UI selection, for example through keyboard or gamepad
 * navigation. Missing references are looked up in the parent hierarchy on the first select. With
 * scrollWithoutRows set, it steps the scrollbar by 0.2 until the item lies within scrollDistance
 * of the scroll rect's position vertically. Otherwise it maps the item's index among its rows or
 * options to a scrollbar value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ItemSelect : MonoBehaviour, ISelectHandler
{
    [SerializeField] private Scrollbar scrollbar;
    [SerializeField] private Dropdown dropdown;
    [SerializeField] private LayoutGroup layoutGroup;

    [SerializeField] private float scrollDistance = 200f;

    [SerializeField] private bool scrollWithoutRows;

    // Set the scrollbar value on select
    // If no scrollbar is active, this doesn't work (the values don't update)
    public void OnSelect(BaseEventData eventData) {

        if(!scrollbar) {
            // Requires a ScrollRect above this item; GetComponentInParent returns null otherwise,
            // and the chained call would then throw.
            scrollbar = GetComponentInParent<ScrollRect>().GetComponentInChildren<Scrollbar>();
        }

        if(!dropdown) {
            dropdown = GetComponentInParent<Dropdown>();
        }

        if(!layoutGroup) {
            layoutGroup = GetComponentInParent<VerticalLayoutGroup>();
        }

        if(scrollWithoutRows && (scrollbar != null) && scrollbar.gameObject.activeInHierarchy) {
            RectTransform scrollRectTransform = GetComponentInParent<ScrollRect>().GetComponent<RectTransform>();
            RectTransform selectedRectTransform = GetComponent<RectTransform>();
            if(scrollRectTransform.position.y - selectedRectTransform.position.y > scrollDistance) {
                // Positions are re-read on each pass because every value change moves the content.
                // The loop ends once the item is in range or the value reaches 0.
                while(scrollRectTransform.position.y - selectedRectTransform.position.y > scrollDistance) {
                    if(scrollbar.value <= 0f) {
                        return;
                    }

                    scrollbar.value -= 0.2f;
                }
            }
            else if(scrollRectTransform.position.y - selectedRectTransform.position.y < -scrollDistance) {
                while(scrollRectTransform.position.y - selectedRectTransform.position.y < -scrollDistance) {
                    if(scrollbar.value >= 1f) {
                        break;
                    }

                    scrollbar.value += 0.2f;
                }
            }

            return;
        }

        // Find index of current selectable item
        int selectableItemCount = 1;
        int currentSelectableItemIndex = 0;
        if(dropdown) {
            selectableItemCount = dropdown.options.Count;
            // For dropdown items, the sibling index stands in as the item's position in the list.
            currentSelectableItemIndex = transform.GetSiblingIndex();
        }
        else if(layoutGroup) {
            if(layoutGroup.transform.childCount > 0) {

                List<RectTransform> possibleItems = new List<RectTransform>();
                for(int i = 0; i < layoutGroup.transform.childCount; i++) {
                    RectTransform newRow = layoutGroup.transform.GetChild(i).GetComponent<RectTransform>();
                    if(!possibleItems.Contains(newRow)) {
                        possibleItems.Add(newRow);
                    }
                }

                for(int i = 0; i < possibleItems.Count; i++) {
                    // A row counts as this item's row if the first ItemSelect found in it is this
                    // component; if none matches, the index stays 0.
                    if(possibleItems[i].GetComponentInChildren<ItemSelect>() == this) {
                        currentSelectableItemIndex = i;
                        break;
                    }

                }
                selectableItemCount = possibleItems.Count - 1;
            }
        }
        else {
            Debug.LogError("Auto-scroll component can't find dropdown or layout group in parent");
            return;
        }

        if((scrollbar != null) && scrollbar.gameObject.activeInHierarchy) {
            // With index 3 and count 5 the value is 1 − 2/4 = 0.5; index 0 gives 1.25, which is
            // clamped to 1.
            scrollbar.value = Mathf.Clamp(1f - (((float)currentSelectableItemIndex-1) / ((float)selectableItemCount-1)), 0f, 1f);
        }
    }
}
