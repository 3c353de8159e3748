/*
 * Keeps the selected item of a ScrollRect in view. Whenever the EventSystem selects a new direct
 * child of the content, it moves the content so the child's span lies between the scroll offset
 * and that offset plus the viewport height.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectPosition : MonoBehaviour {

    private RectTransform scrollRectTransform;
    private RectTransform contentPanel;
    private RectTransform selectedRectTransform;
    private GameObject lastSelected;

    private Canvas canvas;

    void OnEnable() {
        canvas = GetComponentInParent<Canvas>();
        scrollRectTransform = GetComponent<RectTransform>();
        contentPanel = GetComponent<ScrollRect>().content;
    }

    void Update() {

        GameObject selected = EventSystem.current.currentSelectedGameObject;
        // The lastSelected check makes the content move only once per new selection, so free
        // scrolling afterwards is not overridden.
        if((selected == null) || (selected.transform.parent != contentPanel.transform) || (selected == lastSelected)) { return; }

        selectedRectTransform = selected.GetComponent<RectTransform>();

        // For an item at y = −250 with height 50 in a 200-high view at offset 0, upperLimit is 300
        // > 200, so the content moves to 300 − 200 = 100.
        float upperLimit = Mathf.Abs(selectedRectTransform.anchoredPosition.y) + (selectedRectTransform.rect.height);

        float viewBottomY = contentPanel.anchoredPosition.y;
        float viewTopY = contentPanel.anchoredPosition.y + scrollRectTransform.rect.height;
        if(upperLimit > viewTopY) {
            float newY = upperLimit - scrollRectTransform.rect.height;
            contentPanel.anchoredPosition = new Vector2(contentPanel.anchoredPosition.x, newY);
        }
        else if(Mathf.Abs(selectedRectTransform.anchoredPosition.y) < viewBottomY) {
            contentPanel.anchoredPosition = new Vector2(contentPanel.anchoredPosition.x, Mathf.Abs(selectedRectTransform.anchoredPosition.y));
        }

        lastSelected = selected;
    }
}
