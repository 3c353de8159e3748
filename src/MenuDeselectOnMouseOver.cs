/*
 * Clears the EventSystem's current selection whenever the pointer enters this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuDeselectOnMouseOver : MonoBehaviour , IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData) {

        if(EventSystem.current != null && EventSystem.current != this.gameObject) {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
